using System.Collections.Generic;
using Confluent.Kafka.Common;
using Confluent.Kafka.Common.Errors;

namespace Confluent.Kafka.Admin
{
    /// <summary>
    /// A broker's log directory: its error (null when none), the replicas in it, its size and
    /// whether it is cordoned.
    /// </summary>
    public sealed class LogDirDescription
    {
        private readonly ApiException? _error;
        private readonly IReadOnlyDictionary<TopicPartition, ReplicaInfo> _replicaInfos;
        private readonly long _totalBytes;
        private readonly long _usableBytes;
        private readonly bool _isCordoned;

        /// <summary>
        /// Creates a description.
        /// </summary>
        /// <param name="apiException">The directory's error, or null when it has none.</param>
        /// <param name="replicaInfos">The replicas in the directory, by partition.</param>
        /// <param name="totalBytes">The directory's total size in bytes.</param>
        /// <param name="usableBytes">The directory's usable size in bytes.</param>
        /// <param name="isCordoned">Whether the directory is cordoned (takes no new replicas).</param>
        public LogDirDescription(ApiException? apiException, IReadOnlyDictionary<TopicPartition, ReplicaInfo> replicaInfos,
            long totalBytes, long usableBytes, bool isCordoned)
        {
            _error = apiException;
            _replicaInfos = replicaInfos;
            _totalBytes = totalBytes;
            _usableBytes = usableBytes;
            _isCordoned = isCordoned;
        }

        /// <summary>
        /// Returns the directory's error, or null when it has none.
        /// </summary>
        public ApiException? Error() => _error;

        /// <summary>
        /// Returns the replicas in the directory, by partition.
        /// </summary>
        public IReadOnlyDictionary<TopicPartition, ReplicaInfo> ReplicaInfos() => _replicaInfos;

        /// <summary>
        /// Returns the directory's total size in bytes.
        /// </summary>
        public long TotalBytes() => _totalBytes;

        /// <summary>
        /// Returns the directory's usable size in bytes.
        /// </summary>
        public long UsableBytes() => _usableBytes;

        /// <summary>
        /// Returns whether the directory is cordoned.
        /// </summary>
        public bool IsCordoned() => _isCordoned;
    }
}
