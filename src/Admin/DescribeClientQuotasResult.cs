using Confluent.Kafka.Common;
using Confluent.Kafka.Common.Quota;
using Confluent.Kafka.Internal;
using Confluent.Kafka.Internal.Interop;
using System;
using System.Collections.Generic;

namespace Confluent.Kafka.Admin;

/// <summary>
/// The result of the describeClientQuotas call.
/// The API of this class is evolving, see <see cref="Admin.IAdminClient"/> for details.
/// </summary>
public sealed class DescribeClientQuotasResult
{
    /// <summary>
    /// Both constructors store a ready KafkaFuture, so Entities() returns the same instance on
    /// every call.
    /// </summary>
    private readonly KafkaFuture<IReadOnlyDictionary<ClientQuotaEntity, IReadOnlyDictionary<string, double>>> _future;

    // Keeps the native result alive while this instance is reachable.
    private readonly SafeAdminResultHandle _native;

    /// <summary>
    /// Creates a result from an existing future.
    /// </summary>
    /// <param name="entities">
    /// A future containing a mapping from quota entity to a mapping from quota name to its value.
    /// </param>
    public DescribeClientQuotasResult(
        KafkaFuture<IReadOnlyDictionary<ClientQuotaEntity, IReadOnlyDictionary<string, double>>> entities)
        => _future = entities ?? throw new ArgumentNullException(nameof(entities));

    /// <summary>
    /// Private, so only OfClient builds results that hold a native handle.
    /// </summary>
    private DescribeClientQuotasResult(
        IKafkaFutureImpl<IReadOnlyDictionary<ClientQuotaEntity, IReadOnlyDictionary<string, double>>> entities,
        SafeAdminResultHandle native)
    {
        // Wrapped once here, unlike the public constructor, which takes an existing future and
        // rejects null.
        _future = SyncAdminFutures.Of(entities);
        _native = native;
    }

    internal SafeAdminResultHandle Native => _native;

    /// <summary>
    /// Gets a future containing the mapping from quota entities to a mapping
    /// from quota name to quota value.
    /// </summary>
    public KafkaFuture<IReadOnlyDictionary<ClientQuotaEntity, IReadOnlyDictionary<string, double>>> Entities()
        => _future;

    internal static DescribeClientQuotasResult OfClient((
        IKafkaFutureImpl<IReadOnlyDictionary<ClientQuotaEntity, IReadOnlyDictionary<string, double>>> futures,
        SafeAdminResultHandle native) native)
        => new(native.futures, native.native);
}
