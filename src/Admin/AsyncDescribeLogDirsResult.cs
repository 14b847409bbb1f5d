using System.Collections.Generic;
using Confluent.Kafka.Common;
using Confluent.Kafka.Internal;
using Confluent.Kafka.Internal.Interop;

namespace Confluent.Kafka.Admin;

/// <summary>
/// The async result of the log directory description operation: one future per broker.
/// </summary>
public sealed class AsyncDescribeLogDirsResult
{
    private readonly IReadOnlyDictionary<int, AsyncKafkaFuture<IReadOnlyDictionary<string, LogDirDescription>>> _descriptions;

    // Keeps the native result alive while this instance is reachable.
    private readonly SafeAdminResultHandle _native;

    private AsyncDescribeLogDirsResult(
        IReadOnlyDictionary<int, AsyncKafkaFuture<IReadOnlyDictionary<string, LogDirDescription>>> descriptions,
        SafeAdminResultHandle native)
    {
        _descriptions = descriptions;
        _native = native;
    }

    /// <summary>
    /// Return a map from broker id to a future which yields that broker's log directories, keyed
    /// by directory path.
    /// </summary>
    public IReadOnlyDictionary<int, AsyncKafkaFuture<IReadOnlyDictionary<string, LogDirDescription>>> Descriptions() => _descriptions;

    /// <summary>
    /// Return a future which yields every broker's log directories, keyed by broker id. It fails
    /// if the description of any broker failed.
    /// </summary>
    public AsyncKafkaFuture<IReadOnlyDictionary<int, IReadOnlyDictionary<string, LogDirDescription>>> All()
        => AsyncAdminFutures.GatherAll(_descriptions, EqualityComparer<int>.Default);

    internal static AsyncDescribeLogDirsResult OfClient((
        IReadOnlyDictionary<int, IKafkaFutureImpl<IReadOnlyDictionary<string, LogDirDescription>>> futures,
        SafeAdminResultHandle native) native)
        => new(AsyncAdminFutures.OfEach(native.futures), native.native);
}
