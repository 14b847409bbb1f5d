using System.Collections.Generic;
using Confluent.Kafka.Common;
using Confluent.Kafka.Internal;
using Confluent.Kafka.Internal.Interop;

namespace Confluent.Kafka.Admin;

/// <summary>
/// The result of the replica log directory description operation: one future per replica.
/// </summary>
public sealed class DescribeReplicaLogDirsResult
{
    private readonly IReadOnlyDictionary<TopicPartitionReplica, KafkaFuture<ReplicaLogDirInfo>> _values;

    // Keeps the native result alive while this instance is reachable.
    private readonly SafeAdminResultHandle _native;

    private DescribeReplicaLogDirsResult(
        IReadOnlyDictionary<TopicPartitionReplica, KafkaFuture<ReplicaLogDirInfo>> values,
        SafeAdminResultHandle native)
    {
        _values = values;
        _native = native;
    }

    /// <summary>
    /// Return a map from replica to a future which yields the log directories of that replica.
    /// </summary>
    public IReadOnlyDictionary<TopicPartitionReplica, KafkaFuture<ReplicaLogDirInfo>> Values() => _values;

    /// <summary>
    /// Return a future which yields the log directories of every replica. It fails if the
    /// description of any replica failed.
    /// </summary>
    public KafkaFuture<IReadOnlyDictionary<TopicPartitionReplica, ReplicaLogDirInfo>> All()
        => SyncAdminFutures.GatherAll(_values, EqualityComparer<TopicPartitionReplica>.Default);

    internal static DescribeReplicaLogDirsResult OfClient((
        IReadOnlyDictionary<TopicPartitionReplica, IKafkaFutureImpl<ReplicaLogDirInfo>> futures,
        SafeAdminResultHandle native) native)
        => new(SyncAdminFutures.OfEach(native.futures), native.native);

    /// <summary>
    /// Where a replica's log is, and where it is being moved to, if anywhere.
    /// </summary>
    public sealed class ReplicaLogDirInfo
    {
        private readonly string _currentReplicaLogDir;
        private readonly long _currentReplicaOffsetLag;
        private readonly string _futureReplicaLogDir;
        private readonly long _futureReplicaOffsetLag;

        /// <param name="currentReplicaLogDir">The directory the replica's log is in, or null if unknown.</param>
        /// <param name="currentReplicaOffsetLag">The offset lag of the replica in its current directory.</param>
        /// <param name="futureReplicaLogDir">The directory the replica's log is being moved to, or null if none.</param>
        /// <param name="futureReplicaOffsetLag">The offset lag of the replica in the directory it is being moved to.</param>
        internal ReplicaLogDirInfo(string currentReplicaLogDir, long currentReplicaOffsetLag, string futureReplicaLogDir, long futureReplicaOffsetLag)
        {
            _currentReplicaLogDir = currentReplicaLogDir;
            _currentReplicaOffsetLag = currentReplicaOffsetLag;
            _futureReplicaLogDir = futureReplicaLogDir;
            _futureReplicaOffsetLag = futureReplicaOffsetLag;
        }

        /// <returns>The directory the replica's log is in, or null if unknown.</returns>
        public string CurrentReplicaLogDir() => _currentReplicaLogDir;

        /// <returns>The offset lag of the replica in its current directory.</returns>
        public long CurrentReplicaOffsetLag() => _currentReplicaOffsetLag;

        /// <returns>The directory the replica's log is being moved to, or null if none.</returns>
        public string FutureReplicaLogDir() => _futureReplicaLogDir;

        /// <returns>The offset lag of the replica in the directory it is being moved to.</returns>
        public long FutureReplicaOffsetLag() => _futureReplicaOffsetLag;
    }
}
