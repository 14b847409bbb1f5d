using System;
using System.Collections.Generic;
using Confluent.Kafka.Common;
using Confluent.Kafka.Internal;

namespace Confluent.Kafka.Consumer
{
    /// <summary>
    ///     Thrown when the consumer seeks to a fetch offset that is outside of the current
    ///     log range of the broker.
    /// </summary>
    public class OffsetOutOfRangeException : InvalidOffsetException
    {
        /// <summary>
        /// The fetch offset that was out of range, for each affected partition.
        /// </summary>
        private readonly IReadOnlyDictionary<TopicPartition, long> _offsetOutOfRangePartitions;


        /// <summary>
        ///     Constructs an OffsetOutOfRangeException
        /// </summary>
        /// <param name="offsetOutOfRangePartitions">
        ///     A dictionary of partition-offset mappings; never <c>null</c> and doesn't contain
        ///     null keys or values.
        /// </param>
        public OffsetOutOfRangeException(IReadOnlyDictionary<TopicPartition, long> offsetOutOfRangePartitions)
            : this("Offsets out of range with no configured reset policy for partitions: " + JavaText.ValueOf(offsetOutOfRangePartitions),
                offsetOutOfRangePartitions)
        {
        }

        /// <summary>
        ///     Constructs an OffsetOutOfRangeException
        /// </summary>
        /// <param name="message">
        ///     A non-null detailed exception message.
        /// </param>
        /// <param name="offsetOutOfRangePartitions">
        ///     A dictionary of partition-offset mappings; never <c>null</c> and doesn't contain
        ///     null keys or values.
        /// </param>
        public OffsetOutOfRangeException(string message, IReadOnlyDictionary<TopicPartition, long> offsetOutOfRangePartitions)
            : base(message)
        {
            // Stored as given, with no null check and no copy.
            _offsetOutOfRangePartitions = offsetOutOfRangePartitions;
        }

        internal OffsetOutOfRangeException(CoreError error, string message, Exception innerException,
                IReadOnlyDictionary<TopicPartition, long> offsetOutOfRangePartitions)
                : base(error, message, innerException)
        {
            // The CoreError path likewise keeps the caller's dictionary instance.
            _offsetOutOfRangePartitions = offsetOutOfRangePartitions;
        }


        /// <summary>
        ///     Gets the fetch offsets that are out of range, along with their respective partitions.
        /// </summary>
        public IReadOnlyDictionary<TopicPartition, long> OffsetOutOfRangePartitions()
        {
            // Returns the shared instance. Partitions() below is a key view over this same
            // dictionary.
            return _offsetOutOfRangePartitions;
        }

        /// <summary>
        ///     Returns the partitions of all out-of-range fetch offsets.
        /// </summary>
        public override IReadOnlyCollection<TopicPartition> Partitions()
            => new KeySetView<TopicPartition, long>(_offsetOutOfRangePartitions);


        /// <summary>
        /// Distinct from the -20, -21 and -23 used by the related exceptions.
        /// </summary>
        internal override int FfiId { get { return -22; } }
    }
}
