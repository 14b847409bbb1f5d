using Confluent.Kafka.Common;
using Confluent.Kafka.Common.Acl;
using Confluent.Kafka.Internal;
using Confluent.Kafka.Internal.Interop;
using System.Collections.Generic;

namespace Confluent.Kafka.Admin;

/// <summary>
/// The result of the describeAcls call.
/// </summary>
public sealed class DescribeAclsResult
{
    /// <summary>
    /// Stored as the internal type. Values() casts it with SyncAdminFutures.Of, so every call
    /// returns the same future.
    /// </summary>
    private readonly IKafkaFutureImpl<IReadOnlyCollection<AclBinding>> _values;

    // Keeps the native result alive while this instance is reachable.
    private readonly SafeAdminResultHandle _native;

    /// <summary>
    /// Private, so instances come only from OfClient, which pairs the future with its native
    /// handle.
    /// </summary>
    private DescribeAclsResult(
        IKafkaFutureImpl<IReadOnlyCollection<AclBinding>> values, SafeAdminResultHandle native)
    {
        _values = values;
        _native = native;
    }

    internal SafeAdminResultHandle Native => _native;

    /// <summary>
    /// Returns a future which yields the collection of ACL bindings which match
    /// the filter when it is completed.
    /// </summary>
    public KafkaFuture<IReadOnlyCollection<AclBinding>> Values()
        => SyncAdminFutures.Of(_values);

    internal static DescribeAclsResult OfClient((
        IKafkaFutureImpl<IReadOnlyCollection<AclBinding>> futureAclBindings, SafeAdminResultHandle native) native)
        => new(native.futureAclBindings, native.native);
}
