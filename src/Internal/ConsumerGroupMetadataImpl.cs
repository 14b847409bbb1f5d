/*
 * Holds a consumer group member's identifiers next to a handle to the matching native object. The
 * identifiers are exposed read-only, used for comparison and hashing, and printed for diagnostics.
 */
using System;
using System.Globalization;
using Confluent.Kafka.Consumer;
using Confluent.Kafka.Internal.Interop;

namespace Confluent.Kafka.Internal
{
    // A consumer's group metadata, with the handle of its native peer.
    internal sealed class ConsumerGroupMetadataImpl : IConsumerGroupMetadata
    {
        private readonly string _groupId;
        private readonly int _generationId;
        private readonly string _memberId;
        private readonly string? _groupInstanceId;

        internal ConsumerGroupMetadataImpl(string groupId, int generationId, string memberId, string? groupInstanceId, SafeConsumerGroupMetadataHandle handle)
        {
            Handle = handle;
            _groupId = groupId;
            _generationId = generationId;
            _memberId = memberId;
            _groupInstanceId = groupInstanceId;
        }
        internal SafeConsumerGroupMetadataHandle Handle { get; }

        public string GroupId() => _groupId;
        public int GenerationId() => _generationId;
        public string MemberId() => _memberId;
        public string? GroupInstanceId() => _groupInstanceId;

        // Compares the identifiers only; the native peer takes no part.
        public override bool Equals(object? obj)
        {
            if (this == obj) return true;
            if (obj is not ConsumerGroupMetadataImpl that) return false;
            return _generationId == that._generationId
                && string.Equals(_groupId, that._groupId, StringComparison.Ordinal)
                && string.Equals(_memberId, that._memberId, StringComparison.Ordinal)
                && string.Equals(_groupInstanceId, that._groupInstanceId, StringComparison.Ordinal);
        }

        /// <summary>
        /// Combines the same four fields as Equals, starting from 1 and multiplying by 31 at each
        /// step with wraparound, so equal objects hash equally; a null string adds 0.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                var hash = 1;
                hash = hash * 31 + (_groupId == null ? 0 : StringComparer.Ordinal.GetHashCode(_groupId));
                hash = hash * 31 + _generationId;
                hash = hash * 31 + (_memberId == null ? 0 : StringComparer.Ordinal.GetHashCode(_memberId));
                hash = hash * 31 + (_groupInstanceId == null ? 0 : StringComparer.Ordinal.GetHashCode(_groupInstanceId));
                return hash;
            }
        }

        /// <summary>
        /// Invariant culture keeps the generation number free of locale formatting; a missing group
        /// instance id prints as empty.
        /// </summary>
        public override string ToString()
            => string.Format(
                CultureInfo.InvariantCulture,
                "GroupMetadata(groupId = {0}, generationId = {1}, memberId = {2}, groupInstanceId = {3})",
                _groupId, _generationId, _memberId, _groupInstanceId ?? string.Empty);
    }
}
