using Confluent.Kafka.Common;
using Confluent.Kafka.Internal;
using Confluent.Kafka.Internal.Interop;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Confluent.Kafka.Admin;

/// <summary>
/// The result of the <see cref="IAdminClient.DescribeConsumerGroups"/> operation.
/// Used when building a Consumer Group, not applicable for Classic ones.
/// </summary>
public sealed class DescribeConsumerGroupsResult
{
    /// <summary>
    /// Always keyed by ordinal name comparison. The public constructor copies into an ordinal map,
    /// and OfClient builds one.
    /// </summary>
    private readonly IReadOnlyDictionary<string, KafkaFuture<ConsumerGroupDescription>> _futures;

    // Keeps the native result alive while this instance is reachable.
    private readonly SafeAdminResultHandle _native;

    /// <summary>
    /// Creates a new <see cref="DescribeConsumerGroupsResult"/>.
    /// </summary>
    /// <param name="futures">A map from group name to futures which can be used to check the status of individual group description.</param>
    public DescribeConsumerGroupsResult(IReadOnlyDictionary<string, KafkaFuture<ConsumerGroupDescription>> futures)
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
    private DescribeConsumerGroupsResult(
        IReadOnlyDictionary<string, KafkaFuture<ConsumerGroupDescription>> futures, SafeAdminResultHandle native)
    {
        _futures = futures;
        _native = native;
    }

    internal SafeAdminResultHandle Native => _native;

    /// <summary>
    /// Return a map from group names to futures which can be used to obtain the description of each group.
    /// </summary>
    public IReadOnlyDictionary<string, KafkaFuture<ConsumerGroupDescription>> DescribedGroups() => _futures;

    /// <summary>
    /// Return a future which yields a map of the group names to the description of the group.
    /// Will throw if any of the individual <see cref="KafkaFuture"/>s failed.
    /// </summary>
    public KafkaFuture<IReadOnlyDictionary<string, ConsumerGroupDescription>> All()
    {
        // Reads the field once, so the array and the continuation use the same map.
        var fs = _futures;
        // Filled in the map's enumeration order; an empty map gives an empty array.
        var all = new KafkaFuture<ConsumerGroupDescription>[fs.Count];
        int i = 0;
        foreach (var future in fs.Values)
        {
            all[i++] = future;
        }
        return KafkaFuture.AllOf(all).ThenApply<IReadOnlyDictionary<string, ConsumerGroupDescription>>(() =>
        {
            var result = new Dictionary<string, ConsumerGroupDescription>(fs.Count, StringComparer.Ordinal);
            foreach (var kv in fs)
            {
                // Each stored future must also implement
                // IKafkaFutureImpl<ConsumerGroupDescription>, otherwise the cast throws.
                result.Add(kv.Key, ((IKafkaFutureImpl<ConsumerGroupDescription>) kv.Value).GetNowUnwrapped(null));
            }
            return result;
        });
    }

    internal static DescribeConsumerGroupsResult OfClient((
        IReadOnlyDictionary<string, IKafkaFutureImpl<ConsumerGroupDescription>> futures,
        SafeAdminResultHandle native) native)
    {
        // Wraps every native future once, keyed ordinally to match the public constructor.
        var futures = new Dictionary<string, KafkaFuture<ConsumerGroupDescription>>(
            native.futures.Count, StringComparer.Ordinal);
        foreach (var kv in native.futures)
        {
            futures.Add(kv.Key, SyncAdminFutures.Of(kv.Value));
        }
        return new DescribeConsumerGroupsResult(futures, native.native);
    }
}
