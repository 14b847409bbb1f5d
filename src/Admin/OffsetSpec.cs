namespace Confluent.Kafka.Admin
{
    /// <summary>
    /// Which offset of a partition to look up. Made through the static methods; each kind is a
    /// nested class.
    /// </summary>
    public abstract class OffsetSpec
    {
        private OffsetSpec()
        {
        }

        /// <summary>
        /// The offset after the last record (the end of the log).
        /// </summary>
        public static OffsetSpec Latest() => new LatestSpec();

        /// <summary>
        /// The offset of the first record.
        /// </summary>
        public static OffsetSpec Earliest() => new EarliestSpec();

        /// <summary>
        /// The offset of the record with the highest timestamp.
        /// </summary>
        public static OffsetSpec MaxTimestamp() => new MaxTimestampSpec();

        /// <summary>
        /// The offset of the first record in local storage (not in tiered storage).
        /// </summary>
        public static OffsetSpec EarliestLocal() => new EarliestLocalSpec();

        /// <summary>
        /// The offset after the last record copied to tiered storage.
        /// </summary>
        public static OffsetSpec LatestTiered() => new LatestTieredSpec();

        /// <summary>
        /// The offset of the first record not yet copied to tiered storage.
        /// </summary>
        public static OffsetSpec EarliestPendingUpload() => new EarliestPendingUploadSpec();

        /// <summary>
        /// The offset of the first record with a timestamp at or after <paramref name="timestamp"/>
        /// (milliseconds since the epoch).
        /// </summary>
        public static OffsetSpec ForTimestamp(long timestamp) => new TimestampSpec(timestamp);

        /// <summary>See <see cref="OffsetSpec.Latest"/>.</summary>
        public sealed class LatestSpec : OffsetSpec
        {
            internal LatestSpec()
            {
            }
        }

        /// <summary>See <see cref="OffsetSpec.Earliest"/>.</summary>
        public sealed class EarliestSpec : OffsetSpec
        {
            internal EarliestSpec()
            {
            }
        }

        /// <summary>See <see cref="OffsetSpec.MaxTimestamp"/>.</summary>
        public sealed class MaxTimestampSpec : OffsetSpec
        {
            internal MaxTimestampSpec()
            {
            }
        }

        /// <summary>See <see cref="OffsetSpec.EarliestLocal"/>.</summary>
        public sealed class EarliestLocalSpec : OffsetSpec
        {
            internal EarliestLocalSpec()
            {
            }
        }

        /// <summary>See <see cref="OffsetSpec.LatestTiered"/>.</summary>
        public sealed class LatestTieredSpec : OffsetSpec
        {
            internal LatestTieredSpec()
            {
            }
        }

        /// <summary>See <see cref="OffsetSpec.EarliestPendingUpload"/>.</summary>
        public sealed class EarliestPendingUploadSpec : OffsetSpec
        {
            internal EarliestPendingUploadSpec()
            {
            }
        }

        /// <summary>See <see cref="OffsetSpec.ForTimestamp"/>.</summary>
        public sealed class TimestampSpec : OffsetSpec
        {
            internal TimestampSpec(long timestamp)
            {
                Timestamp = timestamp;
            }

            /// <summary>
            /// The timestamp to look up, in milliseconds since the epoch.
            /// </summary>
            public long Timestamp { get; }
        }
    }
}
