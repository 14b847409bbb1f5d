/*
 * Bundles four separate futures from one cluster describe request with an optional native handle:
 * active nodes, controller, cluster id and authorized operations. OfClient wraps each raw future
 * with AsyncAdminFutures.Of and passes the tuple's fifth element as the handle. The accessors
 * return the stored wrappers. Unlike the other result types here, there is no All(), so callers
 * await each future on its own.
 */
using System.Collections.Generic;
using Confluent.Kafka.Common;
using Confluent.Kafka.Common.Acl;
using Confluent.Kafka.Internal;
using Confluent.Kafka.Internal.Interop;

namespace Confluent.Kafka.Admin
{
    /// <summary>
    /// The result of <see cref="IAsyncAdminClient.DescribeClusterAsync(DescribeClusterOptions)"/> operation.
    /// </summary>
    public sealed class AsyncDescribeClusterResult
    {
        /// <summary>
        /// Each future field is set once in the constructor and is never combined with the others.
        /// </summary>
        private readonly AsyncKafkaFuture<IReadOnlyCollection<Node>> _nodes;
        private readonly AsyncKafkaFuture<Node> _controller;
        private readonly AsyncKafkaFuture<string> _clusterId;
        private readonly AsyncKafkaFuture<IReadOnlyCollection<AclOperation>> _authorizedOperations;

        /// <summary>
        /// Performs no null checks on the futures. When native is omitted it defaults to null, and
        /// Native then stays null.
        /// </summary>
        internal AsyncDescribeClusterResult(
            AsyncKafkaFuture<IReadOnlyCollection<Node>> nodes,
            AsyncKafkaFuture<Node> controller,
            AsyncKafkaFuture<string> clusterId,
            AsyncKafkaFuture<IReadOnlyCollection<AclOperation>> authorizedOperations,
            SafeAdminResultHandle native = null)
        {
            _nodes = nodes;
            _controller = controller;
            _clusterId = clusterId;
            _authorizedOperations = authorizedOperations;
            Native = native;
        }

        internal SafeAdminResultHandle Native { get; }

        /// <summary>
        /// The handle element of the tuple has no name, so it is read as Item5 while the other four
        /// are read by their names.
        /// </summary>
        internal static AsyncDescribeClusterResult OfClient((
            IKafkaFutureImpl<IReadOnlyCollection<Node>> nodes,
            IKafkaFutureImpl<Node> controller,
            IKafkaFutureImpl<string> clusterId,
            IKafkaFutureImpl<IReadOnlyCollection<AclOperation>> authorizedOperations,
            SafeAdminResultHandle) native)
        {
            // Wrapping happens once here, so each accessor returns the same wrapper object every
            // time it is called.
            return new AsyncDescribeClusterResult(
                AsyncAdminFutures.Of(native.nodes),
                AsyncAdminFutures.Of(native.controller),
                AsyncAdminFutures.Of(native.clusterId),
                AsyncAdminFutures.Of(native.authorizedOperations),
                native.Item5);
        }

        /// <summary>
        /// Returns a <see cref="IReadOnlyCollection{Node}"/> of active brokers of the cluster.
        /// </summary>
        public AsyncKafkaFuture<IReadOnlyCollection<Node>> Nodes() => _nodes;

        /// <summary>
        /// Returns the current <see cref="Node"/> controller of the cluster.
        /// </summary>
        public AsyncKafkaFuture<Node> Controller() => _controller;

        /// <summary>
        /// Returns the current cluster ID <see cref="string"/> of the cluster.
        /// </summary>
        public AsyncKafkaFuture<string> ClusterId() => _clusterId;

        /// <summary>
        /// Returns an <see cref="IReadOnlyCollection{AclOperation}"/> of AuthorizedOperations.
        /// </summary>
        public AsyncKafkaFuture<IReadOnlyCollection<AclOperation>> AuthorizedOperations() => _authorizedOperations;
    }
}
