using System;
using Confluent.Kafka.Common;

namespace Confluent.Kafka.Internal.Interop
{
    /// <summary>
    ///     Copies one <see cref="PartitionInfo"/> out of a native <c>PartitionInfo</c> handle — its topic value, partition
    ///     id, leader node (null when there is none), and replica, in-sync replica and offline replica node
    ///     sequences — leaving the handle owned by its owner.
    /// </summary>
    internal static class PartitionInfoMarshal
    {
        internal static PartitionInfo CopyOut(IntPtr info)
        {
            IntPtr outErr = IntPtr.Zero;
            IntPtr topicPtr = NativeMethods.PartitionInfoTopic(info, ref outErr);
            KafkaException.ThrowIfFfiFailed(ref outErr);
            int partition = NativeMethods.PartitionInfoPartition(info, ref outErr);
            KafkaException.ThrowIfFfiFailed(ref outErr);
            IntPtr leaderPtr = NativeMethods.PartitionInfoLeader(info, ref outErr);
            KafkaException.ThrowIfFfiFailed(ref outErr);

            // A null topic pointer reads as an empty string. A null leader handle becomes a null
            // leader through NodeMarshal.
            return new PartitionInfo(
                Utf8Marshal.PtrToString(topicPtr) ?? string.Empty,
                partition,
                NodeMarshal.CopyOut(leaderPtr),
                CopyOutNodes(info, NativeMethods.PartitionInfoReplicas),
                CopyOutNodes(info, NativeMethods.PartitionInfoInSyncReplicas),
                CopyOutNodes(info, NativeMethods.PartitionInfoOfflineReplicas));
        }

        /// <summary>
        ///     Copies one node sequence accessor's result out, skipping null elements; the sequence handle is destroyed
        ///     before returning and a destruction failure is raised.
        /// </summary>
        private static Node[] CopyOutNodes(IntPtr info, NodeListAccessor accessor)
        {
            IntPtr outErr = IntPtr.Zero;
            // The accessor returns a list handle owned by this method, which is why the finally
            // block below destroys it.
            IntPtr list = accessor(info, ref outErr);
            KafkaException.ThrowIfFfiFailed(ref outErr);
            try
            {
                int size = NativeMethods.ListSize(list, ref outErr);
                KafkaException.ThrowIfFfiFailed(ref outErr);
                var result = new System.Collections.Generic.List<Node>(size);
                for (int i = 0; i < size; ++i)
                {
                    IntPtr element = NativeMethods.ListGet(list, i, ref outErr);
                    KafkaException.ThrowIfFfiFailed(ref outErr);
                    // Null elements are skipped, so a node array can be shorter than the list's
                    // size.
                    if (element != IntPtr.Zero)
                    {
                        result.Add(NodeMarshal.CopyOut(element));
                    }
                }

                return result.ToArray();
            }
            finally
            {
                // The list is destroyed even when an element read has thrown, and a destroy
                // failure is raised.
                NativeMethods.ListDestroy(list, ref outErr);
                KafkaException.ThrowIfFfiFailed(ref outErr);
            }
        }

        private delegate IntPtr NodeListAccessor(IntPtr info, ref IntPtr outErr);
    }
}
