using Confluent.Kafka.Common;
using Confluent.Kafka.Internal;
using Confluent.Kafka.Internal.Interop;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Confluent.Kafka.Admin;

/// <summary>
/// The result of the <see cref="IAdminClient.DescribeClassicGroups"/> operation.
/// </summary>
public sealed class DescribeClassicGroupsResult
{
    /// <summary>
    /// Always keyed by ordinal name comparison. The public constructor copies into an ordinal map,
    /// and OfClient builds one.
    /// </summary>
    private readonly IReadOnlyDictionary<string, KafkaFuture<ClassicGroupDescription>> _futures;

    // Keeps the native result alive while this instance is reachable.
    private readonly SafeAdminResultHandle _native;

    /// <summary>
    /// Creates a new <see cref="DescribeClassicGroupsResult"/>.
    /// </summary>
    /// <param name="futures">A map from group name to futures which can be used to check the status of individual group description.</param>
    public DescribeClassicGroupsResult(IReadOnlyDictionary<string, KafkaFuture<ClassicGroupDescription>> futures)
        => _futures = futures is null
            ? throw new ArgumentNullException(nameof(futures))
            : futures.ToDictionary(kv => kv.Key, kv => kv.Value, StringComparer.Ordinal);

    /// <summary>
    /// Stores the map as given, without copying; only OfClient calls this.
    /// </summary>
    private DescribeClassicGroupsResult(
        IReadOnlyDictionary<string, KafkaFuture<ClassicGroupDescription>> futures, SafeAdminResultHandle native)
    {
        _futures = futures;
        _native = native;
    }

    internal SafeAdminResultHandle Native => _native;

    /// <summary>
    /// Return a map from group names to futures which can be used to obtain the description of each group.
    /// </summary>
    public IReadOnlyDictionary<string, KafkaFuture<ClassicGroupDescription>> DescribedGroups() => _futures;

    /// <summary>
    /// Return a future which yields a map of the group names to the description of the group.
    /// </summary>
    public KafkaFuture<IReadOnlyDictionary<string, ClassicGroupDescription>> All()
    {
        // Reads the field once, so the array and the continuation use the same map.
        var fs = _futures;
        // Filled in the map's enumeration order; an empty map gives an empty array.
        var all = new KafkaFuture<ClassicGroupDescription>[fs.Count];
        int i = 0;
        foreach (var future in fs.Values)
        {
            all[i++] = future;
        }
        return KafkaFuture.AllOf(all).ThenApply<IReadOnlyDictionary<string, ClassicGroupDescription>>(() =>
        {
            var result = new Dictionary<string, ClassicGroupDescription>(fs.Count, StringComparer.Ordinal);
            foreach (var kv in fs)
            {
                // Each stored future must also implement
                // IKafkaFutureImpl<ClassicGroupDescription>, otherwise the cast throws.
                result.Add(kv.Key, ((IKafkaFutureImpl<ClassicGroupDescription>) kv.Value).GetNowUnwrapped(null));
            }
            return result;
        });
    }

    internal static DescribeClassicGroupsResult OfClient((
        IReadOnlyDictionary<string, IKafkaFutureImpl<ClassicGroupDescription>> futures,
        SafeAdminResultHandle native) native)
    {
        // Wraps every native future once, keyed ordinally to match the public constructor.
        var futures = new Dictionary<string, KafkaFuture<ClassicGroupDescription>>(
            native.futures.Count, StringComparer.Ordinal);
        foreach (var kv in native.futures)
        {
            futures.Add(kv.Key, SyncAdminFutures.Of(kv.Value));
        }
        return new DescribeClassicGroupsResult(futures, native.native);
    }
}
