using System.Collections.Generic;
using Confluent.Kafka.Common;
using Confluent.Kafka.Internal;
using Confluent.Kafka.Internal.Interop;

namespace Confluent.Kafka.Admin;

/// <summary>
/// The async result of the replica log directory description operation: one future per replica.
/// </summary>
public sealed class AsyncDescribeReplicaLogDirsResult
{
    private readonly IReadOnlyDictionary<TopicPartitionReplica, AsyncKafkaFuture<DescribeReplicaLogDirsResult.ReplicaLogDirInfo>> _values;

    // Keeps the native result alive while this instance is reachable.
    private readonly SafeAdminResultHandle _native;

    private AsyncDescribeReplicaLogDirsResult(
        IReadOnlyDictionary<TopicPartitionReplica, AsyncKafkaFuture<DescribeReplicaLogDirsResult.ReplicaLogDirInfo>> values,
        SafeAdminResultHandle native)
    {
        _values = values;
        _native = native;
    }

    /// <summary>
    /// Return a map from replica to a future which yields the log directories of that replica.
    /// </summary>
    public IReadOnlyDictionary<TopicPartitionReplica, AsyncKafkaFuture<DescribeReplicaLogDirsResult.ReplicaLogDirInfo>> Values() => _values;

    /// <summary>
    /// Return a future which yields the log directories of every replica. It fails if the
    /// description of any replica failed.
    /// </summary>
    public AsyncKafkaFuture<IReadOnlyDictionary<TopicPartitionReplica, DescribeReplicaLogDirsResult.ReplicaLogDirInfo>> All()
        => AsyncAdminFutures.GatherAll(_values, EqualityComparer<TopicPartitionReplica>.Default);

    internal static AsyncDescribeReplicaLogDirsResult OfClient((
        IReadOnlyDictionary<TopicPartitionReplica, IKafkaFutureImpl<DescribeReplicaLogDirsResult.ReplicaLogDirInfo>> futures,
        SafeAdminResultHandle native) native)
        => new(AsyncAdminFutures.OfEach(native.futures), native.native);
}
