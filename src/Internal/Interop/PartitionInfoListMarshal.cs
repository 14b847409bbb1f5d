using System;
using System.Collections.Generic;
using Confluent.Kafka.Common;

namespace Confluent.Kafka.Internal.Interop
{
    /// <summary>
    ///     Copies a native partition-info list out element by element as managed <see cref="PartitionInfo"/> values.
    /// </summary>
    internal static class PartitionInfoListMarshal
    {
        /// <summary>
        ///     Copies the list's partition infos out in the list's own order, skipping null elements, leaving the list
        ///     with its owner.
        /// </summary>
        internal static IReadOnlyList<PartitionInfo> CopyOut(IntPtr list)
        {
            IntPtr outErr = IntPtr.Zero;
            int size = NativeMethods.ListSize(list, ref outErr);
            KafkaException.ThrowIfFfiFailed(ref outErr);
            var result = new List<PartitionInfo>(size);
            for (int i = 0; i < size; ++i)
            {
                IntPtr element = NativeMethods.ListGet(list, i, ref outErr);
                KafkaException.ThrowIfFfiFailed(ref outErr);
                // Null elements are skipped, so the result can be shorter than the list's size.
                if (element != IntPtr.Zero)
                {
                    result.Add(PartitionInfoMarshal.CopyOut(element));
                }
            }

            return result;
        }

        /// <summary>
        ///     Copies the list out and destroys it on every path, including when an element read fails.
        /// </summary>
        internal static IReadOnlyList<PartitionInfo> CopyOutAndDestroy(IntPtr list)
        {
            // Every element is copied into managed values before the finally block destroys the
            // list.
            try
            {
                return CopyOut(list);
            }
            finally
            {
                IntPtr destroyError = IntPtr.Zero;
                NativeMethods.ListDestroy(list, ref destroyError);
                // A destroy failure is raised here, not dropped.
                KafkaException.ThrowIfFfiFailed(ref destroyError);
            }
        }
    }
}
