/*
 * Copies a native partition map whose values point at 64-bit integers into a managed dictionary
 * keyed by partition. CopyOut reads the map and leaves it alone. CopyOutAndDestroy wraps CopyOut
 * and destroys the map in a finally, so the map is released even when copying throws.
 */
using System;
using System.Collections.Generic;
using Confluent.Kafka.Common;

namespace Confluent.Kafka.Internal.Interop
{
    /// <summary>
    ///     Copy-outs for the ffi's partition map whose values are <c>int64_t *</c> rather than offsets.
    /// </summary>
    internal static class LongOffsetMapMarshal
    {
        internal static IReadOnlyDictionary<TopicPartition, long> CopyOutAndDestroy(nint map)
        {
            try
            {
                return CopyOut(map);
            }
            finally
            {
                // If destroying fails, the exception thrown from this finally replaces any
                // exception already coming from CopyOut.
                nint outErr = IntPtr.Zero;
                NativeMethods.MapDestroy(map, ref outErr);
                KafkaException.ThrowIfFfiFailed(ref outErr);
            }
        }

        internal static IReadOnlyDictionary<TopicPartition, long> CopyOut(nint map)
        {
            nint outErr = IntPtr.Zero;
            int size = NativeMethods.MapSize(map, ref outErr);
            KafkaException.ThrowIfFfiFailed(ref outErr);
            // Zero or a negative size returns the shared empty instance, so nothing is allocated
            // for an empty map.
            if (size <= 0) return EmptyReadOnlyDictionary<TopicPartition, long>.Instance;

            var result = new Dictionary<TopicPartition, long>(size);
            for (int i = 0; i < size; i++)
            {
                nint key = NativeMethods.MapKey(map, i, ref outErr);
                KafkaException.ThrowIfFfiFailed(ref outErr);
                nint value = NativeMethods.MapValue(map, i, ref outErr);
                KafkaException.ThrowIfFfiFailed(ref outErr);
                // Entries with a null key or a null value are skipped, so the result can hold
                // fewer than size entries.
                if (key == IntPtr.Zero || value == IntPtr.Zero) continue;
                // Reads the 8 bytes the value points at. A partition that appears twice keeps the
                // value at the later index.
                result[OffsetMapMarshalShared.CopyKey(key)] = System.Runtime.InteropServices.Marshal.ReadInt64(value);
            }

            return result;
        }
    }
}
