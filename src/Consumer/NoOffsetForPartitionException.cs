using System;
using System.Collections.Generic;
using Confluent.Kafka.Common;
using Confluent.Kafka.Common.Errors;
using Confluent.Kafka.Internal;

namespace Confluent.Kafka.Consumer
{
    /// <summary>
    ///     Thrown when no current position is defined for an assigned partition with no committed offset.
    /// </summary>
    public class NoOffsetForPartitionException : InvalidOffsetException
    {
        /// <summary>
        /// Either a one-element array or a HashSet copy. The collection constructor never keeps the
        /// caller's own instance.
        /// </summary>
        private readonly IReadOnlyCollection<TopicPartition> _partitions;


        /// <summary>
        ///     Constructs a NoOffsetForPartitionException with the specified partition
        /// </summary>
        /// <param name="partition">
        ///     The TopicPartition for which no offset is defined
        /// </param>
        public NoOffsetForPartitionException(TopicPartition partition)
            : base("Undefined offset with no reset policy for partition: " + JavaText.ValueOf(partition))
        {
            // The single-partition form keeps exactly one entry.
            _partitions = new TopicPartition[] { partition };
        }

        /// <summary>
        ///     Constructs a NoOffsetForPartitionException with the specified partitions
        /// </summary>
        /// <param name="partitions">
        ///     The TopicPartitions for which no offset is defined
        /// </param>
        public NoOffsetForPartitionException(IReadOnlyCollection<TopicPartition> partitions)
            : base("Undefined offset with no reset policy for partitions: " + JavaText.ValueOf(partitions))
        {
            // Copying first means duplicates in the input count once. Later changes to the
            // caller's collection do not show through Partitions().
            HashSet<TopicPartition> copy = new HashSet<TopicPartition>(
                partitions ?? throw new ArgumentNullException("partitions"));
            // HashSet accepts a null element, so the check has to run on the copy. A null anywhere
            // in the input fails construction.
            if (copy.Contains(null))
            {
                throw new ArgumentNullException("partitions", "partitions must not contain null");
            }
            _partitions = copy;
        }

        /// <summary>
        /// Used when the error is built from a CoreError. The collection is kept as given, with no
        /// copy and no null check.
        /// </summary>
        internal NoOffsetForPartitionException(CoreError error, string message, Exception innerException,
                IReadOnlyCollection<TopicPartition> partitions) : base(error, message, innerException)
        {
            _partitions = partitions;
        }


        /// <summary>
        ///     Returns all partitions for which no offset is defined.
        /// </summary>
        public override IReadOnlyCollection<TopicPartition> Partitions() => _partitions;


        /// <summary>
        /// Distinct from the -20, -22 and -23 used by the sibling exceptions.
        /// </summary>
        internal override int FfiId { get { return -21; } }
    }
}
