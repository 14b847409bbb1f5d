using System;
using System.Collections.Generic;
using System.Globalization;
using Confluent.Kafka.Common;
using Confluent.Kafka.Internal;
using Confluent.Kafka.Internal.Interop;

namespace Confluent.Kafka.Admin;

/// <summary>
/// The async result of the producer description operation: one future per partition.
/// </summary>
public sealed class AsyncDescribeProducersResult
{
    private readonly IReadOnlyDictionary<TopicPartition, AsyncKafkaFuture<DescribeProducersResult.PartitionProducerState>> _futures;

    // Keeps the native result alive while this instance is reachable.
    private readonly SafeAdminResultHandle _native;

    private AsyncDescribeProducersResult(
        IReadOnlyDictionary<TopicPartition, AsyncKafkaFuture<DescribeProducersResult.PartitionProducerState>> futures,
        SafeAdminResultHandle native)
    {
        _futures = futures;
        _native = native;
    }

    /// <summary>
    /// Return the future which yields the active producers of the given partition.
    /// </summary>
    /// <exception cref="IllegalArgumentException">If the partition was not part of the request.</exception>
    public AsyncKafkaFuture<DescribeProducersResult.PartitionProducerState> PartitionResult(TopicPartition partition)
    {
        // A null partition and a missing key give the same error.
        if (partition == null || !_futures.TryGetValue(partition, out var future))
        {
            throw new IllegalArgumentException(string.Format(CultureInfo.InvariantCulture, "Topic partition {0} was not included in the request", JavaText.ValueOf(partition)));
        }
        return future;
    }

    /// <summary>
    /// Return a future which yields the active producers of every partition. It fails if the
    /// description of any partition failed.
    /// </summary>
    public AsyncKafkaFuture<IReadOnlyDictionary<TopicPartition, DescribeProducersResult.PartitionProducerState>> All()
        => AsyncAdminFutures.GatherAll(_futures, EqualityComparer<TopicPartition>.Default);

    internal static AsyncDescribeProducersResult OfClient((
        IReadOnlyDictionary<TopicPartition, IKafkaFutureImpl<DescribeProducersResult.PartitionProducerState>> futures,
        SafeAdminResultHandle native) native)
        => new(AsyncAdminFutures.OfEach(native.futures), native.native);
}
