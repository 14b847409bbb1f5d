/*
 * Copies the parts of a cluster description out of native form by delegating to the shared node,
 * string and authorized-operation marshals.
 */
using System;
using System.Collections.Generic;
using Confluent.Kafka.Common;
using Confluent.Kafka.Common.Acl;

namespace Confluent.Kafka.Internal.Interop
{
    /// <summary>
    ///     Copy-out of the parts of a <c>describeCluster</c> result.
    /// </summary>
    internal static class DescribeClusterMarshal
    {
        /// <summary>
        /// A null result from NodeMarshal becomes an empty list, so callers always get a
        /// collection.
        /// </summary>
        internal static IReadOnlyCollection<Confluent.Kafka.Common.Node> CopyOutNodes(IntPtr list) =>
            NodeMarshal.CopyOutList(list) ?? new List<Confluent.Kafka.Common.Node>();

        /// <summary>
        /// Unlike the other helpers here, this one passes through whatever NodeMarshal returns,
        /// with no substitute.
        /// </summary>
        internal static Confluent.Kafka.Common.Node CopyOutController(IntPtr node) =>
            NodeMarshal.CopyOut(node);

        /// <summary>
        /// A missing cluster id becomes an empty string.
        /// </summary>
        internal static string CopyOutClusterId(IntPtr clusterId) =>
            Utf8Marshal.PtrToString(clusterId) ?? string.Empty;

        internal static IReadOnlyCollection<AclOperation> CopyOutAuthorizedOperations(IntPtr list) =>
            AuthorizedOperationsMarshal.CopyOutList(list);
    }
}
