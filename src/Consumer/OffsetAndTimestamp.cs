using System.Globalization;

namespace Confluent.Kafka.Consumer
{
    /// <summary>
    ///     The timestamp of a record, the offset of that record, and the leader epoch, if available.
    /// </summary>
    public sealed class OffsetAndTimestamp
    {
        private readonly long _offset;
        private readonly long _timestamp;
        private readonly int? _leaderEpoch;

        /// <param name="offset">
        ///     The offset of the record.
        /// </param>
        /// <param name="timestamp">
        ///     The timestamp of the record.
        /// </param>
        public OffsetAndTimestamp(long offset, long timestamp) : this(offset, timestamp, null)
        {
        }

        /// <param name="offset">
        ///     The offset of the record.
        /// </param>
        /// <param name="timestamp">
        ///     The timestamp of the record.
        /// </param>
        /// <param name="leaderEpoch">
        ///     The leader epoch, if available, null otherwise.
        /// </param>
        public OffsetAndTimestamp(long offset, long timestamp, int? leaderEpoch)
        {
            // Zero is allowed for both offset and timestamp; only negatives throw.
            if (offset < 0)
            {
                throw new IllegalArgumentException("Invalid negative offset");
            }
            if (timestamp < 0)
            {
                throw new IllegalArgumentException("Invalid negative timestamp");
            }
            _offset = offset;
            _timestamp = timestamp;
            // Unlike OffsetAndMetadata, a negative leader epoch is stored as given rather than
            // turned into null.
            _leaderEpoch = leaderEpoch;
        }


        /// <summary>
        ///     Returns the offset of the record.
        /// </summary>
        public long Offset() => _offset;

        /// <summary>
        ///     Returns the timestamp of the record.
        /// </summary>
        public long Timestamp() => _timestamp;

        /// <summary>
        ///     Returns the leader epoch corresponding to the record (may be empty).
        /// </summary>
        public int? LeaderEpoch() => _leaderEpoch;


        public override bool Equals(object obj)
        {
            // && binds tighter than ||, so the fields are compared only when obj is not this same
            // instance.
            return ReferenceEquals(this, obj) ||
                   obj is OffsetAndTimestamp other &&
                   _timestamp == other._timestamp &&
                   _offset == other._offset &&
                   _leaderEpoch == other._leaderEpoch;
        }

        public override int GetHashCode()
        {
            // Seed 1 * 31 = 31. For timestamp 1000, offset 7 and no epoch: ((31 + 1000) * 31 + 7)
            // * 31 + 0 = 991008.
            return (((unchecked(1 * 31) + _timestamp.GetHashCode()) * 31
                + _offset.GetHashCode()) * 31)
                + (_leaderEpoch.HasValue ? _leaderEpoch.Value.GetHashCode() : 0);
        }

        public override string ToString()
        {
            // An absent epoch prints as "null", matching the OffsetAndMetadata text form.
            return string.Format(CultureInfo.InvariantCulture,
                "OffsetAndTimestamp{{offset={0}, timestamp={1}, leaderEpoch={2}}}",
                _offset, _timestamp,
                _leaderEpoch is null ? "null" : _leaderEpoch.Value.ToString(CultureInfo.InvariantCulture));
        }
    }
}
