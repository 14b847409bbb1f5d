using Confluent.Kafka.Common;
using Confluent.Kafka.Common.Acl;
using Confluent.Kafka.Internal;
using Confluent.Kafka.Internal.Interop;
using System.Collections.Generic;

namespace Confluent.Kafka.Admin;

/// <summary>
/// The result of the DescribeClusterCall.
/// </summary>
public sealed class DescribeClusterResult
{
    /// <summary>
    /// No null checks: the internal constructor stores whatever it is given, and the accessors
    /// return these futures unchanged.
    /// </summary>
    private readonly KafkaFuture<IReadOnlyCollection<Node>> _nodes;
    private readonly KafkaFuture<Node> _controller;
    private readonly KafkaFuture<string> _clusterId;
    private readonly KafkaFuture<IReadOnlyCollection<AclOperation>> _authorizedOperations;

    /// <summary>
    /// The optional Native field is used when this class is constructed on the Client side (OfClient)
    /// since it is backed by a native object that needs to be disposed of when it is no longer needed.
    /// </summary>
    internal DescribeClusterResult(
        KafkaFuture<IReadOnlyCollection<Node>> nodes,
        KafkaFuture<Node> controller,
        KafkaFuture<string> clusterId,
        KafkaFuture<IReadOnlyCollection<AclOperation>> authorizedOperations,
        SafeAdminResultHandle native = null)
    {
        _nodes = nodes;
        _controller = controller;
        _clusterId = clusterId;
        _authorizedOperations = authorizedOperations;
        // Stays null when the caller omits the handle; only OfClient supplies one.
        Native = native;
    }

    internal SafeAdminResultHandle Native { get; }

    /// <summary>
    /// Tuple fields map one-to-one, in order, onto the constructor parameters. Each native future
    /// is wrapped exactly once here.
    /// </summary>
    internal static DescribeClusterResult OfClient((
        IKafkaFutureImpl<IReadOnlyCollection<Node>> nodes,
        IKafkaFutureImpl<Node> controller,
        IKafkaFutureImpl<string> clusterId,
        IKafkaFutureImpl<IReadOnlyCollection<AclOperation>> authorizedOperations,
        SafeAdminResultHandle native) native)
        => new(
            SyncAdminFutures.Of(native.nodes),
            SyncAdminFutures.Of(native.controller),
            SyncAdminFutures.Of(native.clusterId),
            SyncAdminFutures.Of(native.authorizedOperations),
            native.native);

    /// <summary>
    /// The nodes in the cluster.
    /// </summary>
    public KafkaFuture<IReadOnlyCollection<Node>> Nodes()
        => _nodes;

    /// <summary>
    /// Describes the control node.
    /// </summary>
    public KafkaFuture<Node> Controller()
        => _controller;

    /// <summary>
    /// The id of the cluster.
    /// </summary>
    public KafkaFuture<string> ClusterId()
        => _clusterId;

    /// <summary>
    /// The list of the authorized operations.
    /// </summary>
    public KafkaFuture<IReadOnlyCollection<AclOperation>> AuthorizedOperations()
        => _authorizedOperations;
}
