using System;
using System.Globalization;

namespace Confluent.Kafka.Consumer
{
    /// <summary>
    ///     The offset with the matching leader epoch, and associated metadata, to commit
    ///     and committed offsets.
    /// </summary>
    public sealed class OffsetAndMetadata : IEquatable<OffsetAndMetadata>
    {
        private readonly long _offset;
        private readonly string _metadata;
        private readonly int? _leaderEpoch;


        /// <param name="offset">
        ///     The offset to be committed.
        /// </param>
        /// <param name="leaderEpoch">
        ///     The leader epoch of the record, if available; a leader epoch smaller than
        ///     0 (<c>-1</c>, unset) is normalized to <c>null</c>.
        /// </param>
        /// <param name="metadata">
        ///     Non-null metadata associated with the committed offset, <c>null</c> if absent.
        /// </param>
        public OffsetAndMetadata(long offset, int? leaderEpoch, string metadata)
        {
            // Zero is a valid offset; only negative values are rejected.
            if (offset < 0)
            {
                throw new IllegalArgumentException("Invalid negative offset");
            }
            _offset = offset;
            // Null metadata is stored as empty. Metadata() therefore never returns null, and
            // passing null or "" yields equal objects.
            _metadata = metadata ?? string.Empty;
            // Any negative epoch becomes null, not just -1. For example, -5 gives null while 0
            // stays 0, so Equals treats a negative epoch and no epoch alike.
            _leaderEpoch = (leaderEpoch is int epoch && epoch < 0) ? null : leaderEpoch;
        }

        /// <param name="offset">
        ///     The offset to be committed.
        /// </param>
        /// <param name="metadata">
        ///     Non-null metadata associated with the committed offset, <c>null</c> if absent.
        /// </param>
        public OffsetAndMetadata(long offset, string metadata) : this(offset, null, metadata)
        {
        }

        /// <param name="offset">
        ///     The offset to be committed.
        /// </param>
        public OffsetAndMetadata(long offset) : this(offset, string.Empty)
        {
        }


        /// <summary>
        ///     Returns the offset of the record being promised to be processed or 'next''.
        /// </summary>
        public long Offset() => _offset;

        /// <summary>
        ///     Returns any associated metadata the client wants to keep.
        /// </summary>
        public string Metadata() => _metadata;

        /// <summary>
        ///     Returns the leader epoch of the record, if available.
        /// </summary>
        public int? LeaderEpoch() => _leaderEpoch;


        public bool Equals(OffsetAndMetadata other)
        {
            // Metadata is compared ordinally (case-sensitive). Epochs are compared as int?, so
            // null equals only null.
            return other is not null
                && Offset() == other.Offset()
                && string.Equals(Metadata(), other.Metadata(), StringComparison.Ordinal)
                && LeaderEpoch() == other.LeaderEpoch();
        }

        public override bool Equals(object obj) => Equals(obj as OffsetAndMetadata);

        public override int GetHashCode()
        {
            // Hashes the same three fields that Equals compares, so equal objects hash equal. A
            // missing epoch contributes 0.
            return ((Offset().GetHashCode() * 31 + StringComparer.Ordinal.GetHashCode(Metadata())) * 31)
                + (LeaderEpoch() is int epoch ? epoch.GetHashCode() : 0);
        }

        public override string ToString()
        {
            // Doubled braces are literal braces in string.Format. An absent epoch prints as
            // "null".
            return string.Format(CultureInfo.InvariantCulture,
                "OffsetAndMetadata{{offset={0}, leaderEpoch={1}, metadata='{2}'}}",
                _offset, _leaderEpoch is int epoch ? epoch.ToString(CultureInfo.InvariantCulture) : "null",
                _metadata);
        }
    }
}
