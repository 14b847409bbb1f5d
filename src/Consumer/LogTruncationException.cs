using System;
using System.Collections.Generic;
using Confluent.Kafka.Common;
using Confluent.Kafka.Internal;

namespace Confluent.Kafka.Consumer
{
    /// <summary>
    ///     Thrown when log truncation is detected, carrying the divergent offsets of the
    ///     truncated partitions.
    /// </summary>
    public class LogTruncationException : OffsetOutOfRangeException
    {
        /// <summary>
        /// For each truncated partition, the offset and leader epoch where the logs diverge, keyed
        /// the same way as the inherited out-of-range fetch offsets.
        /// </summary>
        private readonly IReadOnlyDictionary<TopicPartition, OffsetAndMetadata> _divergentOffsets;


        /// <summary>
        ///     Constructs a LogTruncationException
        /// </summary>
        /// <param name="fetchOffsets">
        ///     A dictionary of fetch offsets the truncation was detected at; never <c>null</c> and doesn't
        ///     contain null keys or values.
        /// </param>
        /// <param name="divergentOffsets">
        ///     A dictionary of divergent offsets and leader epochs; never <c>null</c> and doesn't contain null
        ///     keys or values.
        /// </param>
        public LogTruncationException(IReadOnlyDictionary<TopicPartition, long> fetchOffsets,
                IReadOnlyDictionary<TopicPartition, OffsetAndMetadata> divergentOffsets)
                : this("Truncated partitions detected with divergent offsets " + JavaText.ValueOf(divergentOffsets),
                        fetchOffsets, divergentOffsets)
        {
        }

        /// <summary>
        ///     Constructs a LogTruncationException
        /// </summary>
        /// <param name="message">
        ///     A non-null detailed exception message.
        /// </param>
        /// <param name="fetchOffsets">
        ///     A dictionary of fetch offsets the truncation was detected at; never <c>null</c> and doesn't
        ///     contain null keys or values.
        /// </param>
        /// <param name="divergentOffsets">
        ///     A dictionary of divergent offsets and leader epochs; never <c>null</c> and doesn't contain null
        ///     keys or values.
        /// </param>
        public LogTruncationException(string message, IReadOnlyDictionary<TopicPartition, long> fetchOffsets,
                IReadOnlyDictionary<TopicPartition, OffsetAndMetadata> divergentOffsets) : base(message, fetchOffsets)
        {
            // A null dictionary fails here with ArgumentNullException instead of surfacing later
            // as a null from DivergentOffsets().
            _divergentOffsets = divergentOffsets ?? throw new ArgumentNullException("divergentOffsets");
        }

        /// <summary>
        /// Used when the error is built from a CoreError. This path stores the dictionary exactly
        /// as given, with no null check.
        /// </summary>
        internal LogTruncationException(CoreError error, string message, Exception innerException,
                IReadOnlyDictionary<TopicPartition, long> offsetOutOfRangePartitions,
                IReadOnlyDictionary<TopicPartition, OffsetAndMetadata> divergentOffsets)
                : base(error, message, innerException, offsetOutOfRangePartitions)
        {
            // No copy is made, so the exception shares the caller's dictionary instance.
            _divergentOffsets = divergentOffsets;
        }


        /// <summary>
        ///     Gets the divergent offsets where the fetch offsets were truncated.
        /// </summary>
        public IReadOnlyDictionary<TopicPartition, OffsetAndMetadata> DivergentOffsets()
        {
            // Returns the stored instance itself, not a snapshot.
            return _divergentOffsets;
        }


        /// <summary>
        /// Each exception type in this set returns its own fixed value: -20 here, and -21, -22 and
        /// -23 in its siblings. No two share a value.
        /// </summary>
        internal override int FfiId { get { return -20; } }
    }
}
