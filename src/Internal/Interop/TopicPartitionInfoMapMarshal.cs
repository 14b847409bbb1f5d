using System;
using System.Collections.Generic;
using Confluent.Kafka.Common;

namespace Confluent.Kafka.Internal.Interop
{
    /// <summary>
    ///     Copies a native map from topic name to a list of partition infos out as managed values: the consumer's
    ///     answer to a list of its topics.
    /// </summary>
    internal static class TopicPartitionInfoMapMarshal
    {
        /// <summary>
        ///     Copies the map out, then destroys it (and the names and lists it owns), whether the copy succeeded or
        ///     threw. A destroy failure is thrown.
        /// </summary>
        internal static IReadOnlyDictionary<string, IReadOnlyList<PartitionInfo>> CopyOutAndDestroy(IntPtr map)
        {
            try
            {
                return CopyOut(map);
            }
            finally
            {
                IntPtr outErr = IntPtr.Zero;
                NativeMethods.MapDestroy(map, ref outErr);
                KafkaException.ThrowIfFfiFailed(ref outErr);
            }
        }

        private static IReadOnlyDictionary<string, IReadOnlyList<PartitionInfo>> CopyOut(IntPtr map)
        {
            IntPtr outErr = IntPtr.Zero;
            int size = NativeMethods.MapSize(map, ref outErr);
            KafkaException.ThrowIfFfiFailed(ref outErr);
            var result = new Dictionary<string, IReadOnlyList<PartitionInfo>>(Math.Max(size, 0));
            for (int i = 0; i < size; i++)
            {
                IntPtr key = NativeMethods.MapKey(map, i, ref outErr);
                KafkaException.ThrowIfFfiFailed(ref outErr);
                IntPtr value = NativeMethods.MapValue(map, i, ref outErr);
                KafkaException.ThrowIfFfiFailed(ref outErr);
                // Entries with a null key or value are skipped. The key is the topic name and the
                // value a list of partition infos, both still owned by the map.
                if (key == IntPtr.Zero || value == IntPtr.Zero) continue;
                result[Utf8Marshal.PtrToString(key)] = PartitionInfoListMarshal.CopyOut(value);
            }

            return result;
        }
    }
}
