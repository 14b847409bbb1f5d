using System;
using System.Collections.Generic;
using System.Globalization;
using Confluent.Kafka.Common;
using Confluent.Kafka.Internal;
using Confluent.Kafka.Internal.Interop;

namespace Confluent.Kafka.Admin;

/// <summary>
/// The result of the producer description operation: one future per partition.
/// </summary>
public sealed class DescribeProducersResult
{
    private readonly IReadOnlyDictionary<TopicPartition, KafkaFuture<PartitionProducerState>> _futures;

    // Keeps the native result alive while this instance is reachable.
    private readonly SafeAdminResultHandle _native;

    private DescribeProducersResult(
        IReadOnlyDictionary<TopicPartition, KafkaFuture<PartitionProducerState>> futures,
        SafeAdminResultHandle native)
    {
        _futures = futures;
        _native = native;
    }

    /// <summary>
    /// Return the future which yields the active producers of the given partition.
    /// </summary>
    /// <exception cref="IllegalArgumentException">If the partition was not part of the request.</exception>
    public KafkaFuture<PartitionProducerState> PartitionResult(TopicPartition partition)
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
    public KafkaFuture<IReadOnlyDictionary<TopicPartition, PartitionProducerState>> All()
        => SyncAdminFutures.GatherAll(_futures, EqualityComparer<TopicPartition>.Default);

    internal static DescribeProducersResult OfClient((
        IReadOnlyDictionary<TopicPartition, IKafkaFutureImpl<PartitionProducerState>> futures,
        SafeAdminResultHandle native) native)
        => new(SyncAdminFutures.OfEach(native.futures), native.native);

    /// <summary>
    /// The producers active on one partition.
    /// </summary>
    public sealed class PartitionProducerState
    {
        private readonly IReadOnlyList<ProducerState> _activeProducers;

        /// <param name="activeProducers">The producers active on the partition; stored as given.</param>
        internal PartitionProducerState(IReadOnlyList<ProducerState> activeProducers)
        {
            _activeProducers = activeProducers;
        }

        /// <returns>The producers active on the partition.</returns>
        public IReadOnlyList<ProducerState> ActiveProducers() => _activeProducers;
    }
}
