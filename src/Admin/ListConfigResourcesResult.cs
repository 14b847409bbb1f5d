/*
 * Wraps the future of a config-resource listing together with an optional native result handle.
 * OfClient, the factory the admin client uses, adapts the native future with SyncAdminFutures.Of
 * and keeps the handle. All returns a future derived from the stored one through an identity
 * mapping.
 */
using System.Collections.Generic;
using Confluent.Kafka.Common;
using Confluent.Kafka.Common.Config;
using Confluent.Kafka.Internal;
using Confluent.Kafka.Internal.Interop;

namespace Confluent.Kafka.Admin;

public sealed class ListConfigResourcesResult
{
    private readonly KafkaFuture<IReadOnlyCollection<ConfigResource>> _future;
    /// <summary>
    /// Stays null when the internal one-argument constructor is used, so Native may return null.
    /// </summary>
    private readonly SafeAdminResultHandle? _native;

    internal ListConfigResourcesResult(KafkaFuture<IReadOnlyCollection<ConfigResource>> future)
    {
        _future = future;
    }

    private ListConfigResourcesResult(KafkaFuture<IReadOnlyCollection<ConfigResource>> future, SafeAdminResultHandle native)
    {
        _future = future;
        _native = native;
    }

    internal SafeAdminResultHandle? Native => _native;

    public KafkaFuture<IReadOnlyCollection<ConfigResource>> All()
        => _future.ThenApply<IReadOnlyCollection<ConfigResource>>(resources => resources);

    internal static ListConfigResourcesResult OfClient((IKafkaFutureImpl<IReadOnlyCollection<ConfigResource>> Future, SafeAdminResultHandle Native) native)
        => new(SyncAdminFutures.Of(native.Future), native.Native);
}
