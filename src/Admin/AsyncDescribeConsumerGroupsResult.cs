using Confluent.Kafka.Common;
using Confluent.Kafka.Internal;
using Confluent.Kafka.Internal.Interop;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Confluent.Kafka.Admin;

/// <summary>
/// The async result of the DescribeConsumerGroups operation.
/// Used when building a Consumer Group, not applicable for Classic ones.
/// </summary>
public sealed class AsyncDescribeConsumerGroupsResult
{
    /// <summary>
    /// Always keyed by ordinal name comparison. The public constructor copies into an ordinal map,
    /// and OfClient builds one.
    /// </summary>
    private readonly IReadOnlyDictionary<string, AsyncKafkaFuture<ConsumerGroupDescription>> _futures;

    // Keeps the native result alive while this instance is reachable.
    private readonly SafeAdminResultHandle _native;

    /// <summary>
    /// Creates a new <see cref="AsyncDescribeConsumerGroupsResult"/>.
    /// </summary>
    /// <param name="futures">A map from group name to futures which can be used to check the status of individual group description.</param>
    public AsyncDescribeConsumerGroupsResult(IReadOnlyDictionary<string, AsyncKafkaFuture<ConsumerGroupDescription>> futures)
    {
        if (futures == null)
        {
            throw new ArgumentNullException(nameof(futures));
        }
        // Copies the map, so later changes to the caller's dictionary do not affect this result.
        _futures = futures.ToDictionary(k => k.Key, v => v.Value, StringComparer.Ordinal);
    }

    /// <summary>
    /// Stores the map as given, without copying; only OfClient calls this.
    /// </summary>
    private AsyncDescribeConsumerGroupsResult(
        IReadOnlyDictionary<string, AsyncKafkaFuture<ConsumerGroupDescription>> futures, SafeAdminResultHandle native)
    {
        _futures = futures;
        _native = native;
    }

    /// <summary>
    /// Return a map from group names to futures which can be used to obtain the description of each group.
    /// </summary>
    public IReadOnlyDictionary<string, AsyncKafkaFuture<ConsumerGroupDescription>> DescribedGroups() => _futures;

    /// <summary>
    /// Return a future which yields a map of the group names to the description of the group.
    /// Will throw if any of the individual <see cref="AsyncKafkaFuture"/>s failed.
    /// </summary>
    public AsyncKafkaFuture<IReadOnlyDictionary<string, ConsumerGroupDescription>> All()
        => AsyncAdminFutures.GatherAll(_futures, StringComparer.Ordinal);

    internal static AsyncDescribeConsumerGroupsResult OfClient((
        IReadOnlyDictionary<string, IKafkaFutureImpl<ConsumerGroupDescription>> futures,
        SafeAdminResultHandle native) native)
    {
        // Wraps every native future once, keyed ordinally to match the public constructor.
        return new AsyncDescribeConsumerGroupsResult(AsyncAdminFutures.OfEach(native.futures, StringComparer.Ordinal), native.native);
    }
}
