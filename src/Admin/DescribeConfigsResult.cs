using Confluent.Kafka.Common;
using Confluent.Kafka.Common.Config;
using Confluent.Kafka.Internal;
using Confluent.Kafka.Internal.Interop;
using System.Collections.Generic;

namespace Confluent.Kafka.Admin;

/// <summary>
/// The result of the IAdminClient describeConfigs call.
/// The API of this class is evolving, see <see cref="Admin.IAdminClient"/> for details.
/// </summary>
public sealed class DescribeConfigsResult
{
    private readonly IReadOnlyDictionary<ConfigResource, KafkaFuture<Config>> _values;
    /// <summary>
    /// Passed to the gather in All(), so the combined map compares keys the same way as the source.
    /// </summary>
    private readonly IEqualityComparer<ConfigResource> _comparer;

    // Set only when this result was created from native futures; otherwise null.
    private readonly IReadOnlyDictionary<ConfigResource, IKafkaFutureImpl<Config>> _nativeValues;

    // Keeps the native result alive while this instance is reachable.
    private readonly SafeAdminResultHandle _native;

    /// <summary>
    /// No null checks. Without native values, All() gathers the wrapped futures using this
    /// comparer.
    /// </summary>
    internal DescribeConfigsResult(
        IReadOnlyDictionary<ConfigResource, KafkaFuture<Config>> values,
        IEqualityComparer<ConfigResource> comparer)
    {
        _values = values;
        _comparer = comparer;
    }

    private DescribeConfigsResult(
        IReadOnlyDictionary<ConfigResource, IKafkaFutureImpl<Config>> nativeValues, SafeAdminResultHandle native)
    {
        // The native path always uses ConfigResource's own equality, whatever comparer the source
        // map uses.
        var comparer = EqualityComparer<ConfigResource>.Default;
        var values = new Dictionary<ConfigResource, KafkaFuture<Config>>(nativeValues.Count, comparer);
        foreach (var kv in nativeValues)
        {
            values.Add(kv.Key, SyncAdminFutures.Of(kv.Value));
        }
        _values = values;
        _comparer = comparer;
        // Kept so All() can gather the native futures directly rather than their wrappers.
        _nativeValues = nativeValues;
        _native = native;
    }

    internal SafeAdminResultHandle Native => _native;

    /// <summary>
    /// Return a map from resources to futures which can be used to check the status of
    /// the configuration for each resource.
    /// </summary>
    public IReadOnlyDictionary<ConfigResource, KafkaFuture<Config>> Values() => _values;

    /// <summary>
    /// Return a future which yields all Config objects, if all the describes succeed.
    /// </summary>
    public KafkaFuture<IReadOnlyDictionary<ConfigResource, Config>> All()
    {
        // The two branches match the two constructors; only the native one wraps the gathered
        // result.
        return _nativeValues == null
            ? SyncAdminFutures.GatherAll(_values, _comparer)
            : SyncAdminFutures.Of(FutureState.GatherAll<ConfigResource, Config>(
                new KafkaFutureImpl<object>(true, null), _nativeValues, _comparer));
    }

    internal static DescribeConfigsResult OfClient((
        IReadOnlyDictionary<ConfigResource, IKafkaFutureImpl<Config>> futures,
        SafeAdminResultHandle native) native)
        => new(native.futures, native.native);
}
