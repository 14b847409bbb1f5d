/*
 * Turns native consumer-group offset results into read-only nested dictionaries keyed first by
 * group id and then by topic partition. CopyOutListAndDestroy handles a list of such maps and
 * CopyOutMapAndDestroy handles a single map. Both use CopyOut for the per-group walk and free
 * their outer handle in a finally. The per-group values are read by OffsetMapMarshal.CopyOut and
 * are not freed by this class.
 */
using System;
using System.Collections.Generic;
using Confluent.Kafka.Common;
using Confluent.Kafka.Consumer;
using Math = System.Math;

namespace Confluent.Kafka.Internal.Interop
{
    // List-consumer-group-offsets result: a list of
    // {group_id -> {tp -> OffsetAndMetadata}} maps. Null slots in the list
    // are skipped; each non-null slot is copied out, then the list is
    // destroyed once.
    internal static class GroupOffsetsMarshal
    {
        internal static IReadOnlyList<IReadOnlyDictionary<string, IReadOnlyDictionary<TopicPartition, OffsetAndMetadata>>> CopyOutListAndDestroy(IntPtr list)
        {
            if (list == IntPtr.Zero)
            {
                // A zero list handle returns an empty result without any native call.
                return Array.Empty<IReadOnlyDictionary<string, IReadOnlyDictionary<TopicPartition, OffsetAndMetadata>>>();
            }
            try
            {
                IntPtr error = IntPtr.Zero;
                int size = NativeMethods.ListSize(list, ref error);
                KafkaException.ThrowIfFfiFailed(ref error);
                // A negative size is clamped to 0 for the capacity only; the loop then runs zero
                // times.
                var entries = new List<IReadOnlyDictionary<string, IReadOnlyDictionary<TopicPartition, OffsetAndMetadata>>>(Math.Max(size, 0));
                for (int i = 0; i < size; i++)
                {
                    IntPtr map = NativeMethods.ListGet(list, i, ref error);
                    KafkaException.ThrowIfFfiFailed(ref error);
                    // Skip null slots.
                    if (map != IntPtr.Zero)
                    {
                        entries.Add(CopyOut(map));
                    }
                }
                return entries;
            }
            finally
            {
                IntPtr destroyError = IntPtr.Zero;
                NativeMethods.ListDestroy(list, ref destroyError);
                // A destroy error is raised through ThrowIfFfiFailed. If the try block was already
                // throwing, the exception from this finally is the one that propagates.
                KafkaException.ThrowIfFfiFailed(ref destroyError);
            }
        }

        internal static IReadOnlyDictionary<string, IReadOnlyDictionary<TopicPartition, OffsetAndMetadata>> CopyOutMapAndDestroy(IntPtr map)
        {
            if (map == IntPtr.Zero)
            {
                // A zero handle gets a new empty Dictionary, so the empty result has the same
                // shape as a copied one.
                return new Dictionary<string, IReadOnlyDictionary<TopicPartition, OffsetAndMetadata>>();
            }
            try
            {
                return CopyOut(map);
            }
            finally
            {
                IntPtr destroyError = IntPtr.Zero;
                NativeMethods.MapDestroy(map, ref destroyError);
                KafkaException.ThrowIfFfiFailed(ref destroyError);
            }
        }

        // Skips entries with a null group key or a null value.
        private static Dictionary<string, IReadOnlyDictionary<TopicPartition, OffsetAndMetadata>> CopyOut(IntPtr map)
        {
            IntPtr error = IntPtr.Zero;
            int size = NativeMethods.MapSize(map, ref error);
            KafkaException.ThrowIfFfiFailed(ref error);
            // Uses the default string comparer, and because the indexer overwrites, a repeated
            // group id keeps the map from its highest index.
            var result = new Dictionary<string, IReadOnlyDictionary<TopicPartition, OffsetAndMetadata>>(Math.Max(size, 0));
            for (int i = 0; i < size; i++)
            {
                IntPtr keyPtr = NativeMethods.MapKey(map, i, ref error);
                KafkaException.ThrowIfFfiFailed(ref error);
                IntPtr value = NativeMethods.MapValue(map, i, ref error);
                KafkaException.ThrowIfFfiFailed(ref error);
                // Example: a slot with key "g1" and a zero value pointer is dropped, as is a slot
                // whose key pointer yields null.
                string? groupId = Utf8Marshal.PtrToString(keyPtr);
                if (groupId != null && value != IntPtr.Zero)
                {
                    // The inner value is passed to OffsetMapMarshal.CopyOut and not freed here;
                    // its result is stored with the null-forgiving operator.
                    result[groupId] = OffsetMapMarshal.CopyOut(value)!;
                }
            }
            return result;
        }
    }
}
