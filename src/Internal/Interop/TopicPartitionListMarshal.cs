using System;
using System.Collections.Generic;
using Confluent.Kafka.Common;

namespace Confluent.Kafka.Internal.Interop
{
    /// <summary>
    ///     Copies native lists of <c>TopicPartition</c> handles, and single handles, out as managed
    ///     <see cref="TopicPartition"/> values.
    /// </summary>
    internal static class TopicPartitionListMarshal
    {
        /// <summary>
        ///     Copies the list out in order, skipping null elements; the list stays with its owner.
        /// </summary>
        internal static IReadOnlyCollection<TopicPartition> CopyOut(IntPtr list)
        {
            IntPtr outErr = IntPtr.Zero;
            int size = NativeMethods.ListSize(list, ref outErr);
            KafkaException.ThrowIfFfiFailed(ref outErr);
            var result = new List<TopicPartition>(Math.Max(size, 0));
            for (int i = 0; i < size; i++)
            {
                IntPtr element = NativeMethods.ListGet(list, i, ref outErr);
                KafkaException.ThrowIfFfiFailed(ref outErr);
                if (element != IntPtr.Zero)
                {
                    result.Add(CopyOutElement(element));
                }
            }

            return result;
        }

        /// <summary>
        ///     Copies the list out, then destroys it (and the elements it owns), whether the copy
        ///     succeeded or threw.
        /// </summary>
        internal static IReadOnlyCollection<TopicPartition> CopyOutAndDestroy(IntPtr list)
        {
            try
            {
                return CopyOut(list);
            }
            finally
            {
                IntPtr outErr = IntPtr.Zero;
                NativeMethods.ListDestroy(list, ref outErr);
                KafkaException.ThrowIfFfiFailed(ref outErr);
            }
        }

        /// <summary>
        ///     Copies one borrowed <c>TopicPartition</c> handle out; a null topic reads as empty.
        /// </summary>
        internal static TopicPartition CopyOutElement(IntPtr topicPartition)
        {
            IntPtr outErr = IntPtr.Zero;
            IntPtr topic = NativeMethods.TopicPartitionTopic(topicPartition, ref outErr);
            KafkaException.ThrowIfFfiFailed(ref outErr);
            int partition = NativeMethods.TopicPartitionPartition(topicPartition, ref outErr);
            KafkaException.ThrowIfFfiFailed(ref outErr);
            return new TopicPartition(Utf8Marshal.PtrToString(topic) ?? string.Empty, partition);
        }
    }
}
