using System;
using System.Collections.Generic;
using Confluent.Kafka.Admin;
using Confluent.Kafka.Common;
using Confluent.Kafka.Common.Acl;

namespace Confluent.Kafka.Internal.Interop
{
    /// <summary>
    ///     Copies the topic descriptions of a describe-topics result out as managed
    ///     <see cref="TopicDescription"/> values.
    /// </summary>
    /// <remarks>
    ///     The partition, node and authorized-operation lists an accessor returns are owned by the
    ///     caller: each is copied and then destroyed. Strings, the leader node and the topic id are
    ///     borrowed from the description.
    /// </remarks>
    internal static class TopicDescriptionMarshal
    {
        /// <summary>
        ///     Copies one borrowed description out. Authorized operations stay null when they were not
        ///     requested, and a missing topic id stays null.
        /// </summary>
        internal static TopicDescription CopyOut(IntPtr description)
        {
            IntPtr outErr = IntPtr.Zero;
            IntPtr namePtr = NativeMethods.TopicDescriptionName(description, ref outErr);
            KafkaException.ThrowIfFfiFailed(ref outErr);
            sbyte isInternal = NativeMethods.TopicDescriptionIsInternal(description, ref outErr);
            KafkaException.ThrowIfFfiFailed(ref outErr);
            IntPtr partitionsHandle = NativeMethods.TopicDescriptionPartitions(description, ref outErr);
            KafkaException.ThrowIfFfiFailed(ref outErr);
            List<TopicPartitionInfo> partitions = CopyOutPartitionsAndDestroy(partitionsHandle);
            IntPtr authOpsHandle = NativeMethods.TopicDescriptionAuthorizedOperations(description, ref outErr);
            KafkaException.ThrowIfFfiFailed(ref outErr);
            IReadOnlyCollection<AclOperation> authorizedOperations = AuthorizedOperationsMarshal.CopyOutAndDestroy(authOpsHandle);
            IntPtr topicIdPtr = NativeMethods.TopicDescriptionTopicId(description, ref outErr);
            KafkaException.ThrowIfFfiFailed(ref outErr);

            return new TopicDescription(
                Utf8Marshal.PtrToString(namePtr) ?? string.Empty,
                isInternal != 0,
                partitions,
                authorizedOperations,
                UuidMarshal.CopyOut(topicIdPtr));
        }

        /// <summary>
        ///     A null handle gives an empty list. The list is destroyed even if a partition copy
        ///     throws; a destroy error is freed rather than thrown.
        /// </summary>
        private static List<TopicPartitionInfo> CopyOutPartitionsAndDestroy(IntPtr list)
        {
            if (list == IntPtr.Zero)
            {
                return new List<TopicPartitionInfo>();
            }

            try
            {
                IntPtr outErr = IntPtr.Zero;
                int size = NativeMethods.ListSize(list, ref outErr);
                KafkaException.ThrowIfFfiFailed(ref outErr);
                var partitions = new List<TopicPartitionInfo>(Math.Max(size, 0));
                for (int i = 0; i < size; i++)
                {
                    IntPtr info = NativeMethods.ListGet(list, i, ref outErr);
                    KafkaException.ThrowIfFfiFailed(ref outErr);
                    partitions.Add(CopyOutPartition(info));
                }
                return partitions;
            }
            finally
            {
                DestroyList(list);
            }
        }

        /// <summary>
        ///     Copies one partition out. A missing leader stays null, missing replica and in-sync
        ///     lists become empty, and missing eligible-leader lists stay null (unknown).
        /// </summary>
        private static TopicPartitionInfo CopyOutPartition(IntPtr info)
        {
            IntPtr outErr = IntPtr.Zero;
            int partition = NativeMethods.TopicPartitionInfoPartition(info, ref outErr);
            KafkaException.ThrowIfFfiFailed(ref outErr);
            IntPtr leaderPtr = NativeMethods.TopicPartitionInfoLeader(info, ref outErr);
            KafkaException.ThrowIfFfiFailed(ref outErr);
            Node leader = NodeMarshal.CopyOut(leaderPtr);
            IntPtr replicasHandle = NativeMethods.TopicPartitionInfoReplicas(info, ref outErr);
            KafkaException.ThrowIfFfiFailed(ref outErr);
            List<Node> replicas = CopyOutNodesAndDestroy(replicasHandle) ?? new List<Node>();
            IntPtr isrHandle = NativeMethods.TopicPartitionInfoIsr(info, ref outErr);
            KafkaException.ThrowIfFfiFailed(ref outErr);
            List<Node> isr = CopyOutNodesAndDestroy(isrHandle) ?? new List<Node>();
            IntPtr elrHandle = NativeMethods.TopicPartitionInfoElr(info, ref outErr);
            KafkaException.ThrowIfFfiFailed(ref outErr);
            List<Node> elr = CopyOutNodesAndDestroy(elrHandle);
            IntPtr lastKnownElrHandle = NativeMethods.TopicPartitionInfoLastKnownElr(info, ref outErr);
            KafkaException.ThrowIfFfiFailed(ref outErr);
            List<Node> lastKnownElr = CopyOutNodesAndDestroy(lastKnownElrHandle);

            return new TopicPartitionInfo(partition, leader, replicas, isr, elr, lastKnownElr);
        }

        /// <summary>
        ///     A null handle gives null; otherwise the nodes are copied and the list is destroyed.
        /// </summary>
        private static List<Node> CopyOutNodesAndDestroy(IntPtr list)
        {
            if (list == IntPtr.Zero)
            {
                return null;
            }

            try
            {
                return NodeMarshal.CopyOutList(list);
            }
            finally
            {
                DestroyList(list);
            }
        }

        internal static void DestroyList(IntPtr list)
        {
            IntPtr destroyError = IntPtr.Zero;
            NativeMethods.ListDestroy(list, ref destroyError);
            if (destroyError != IntPtr.Zero)
            {
                NativeMethods.ErrorDestroy(destroyError);
            }
        }
    }
}
