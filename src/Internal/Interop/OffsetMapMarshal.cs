using System;
using System.Collections.Generic;
using Confluent.Kafka.Common;
using Confluent.Kafka.Consumer;

namespace Confluent.Kafka.Internal.Interop
{
    /// <summary>
    ///     Copies a native offset map out as a map from each present key to one offset value.
    /// </summary>
    /// <remarks>
    ///     A key and value with the same index are a pair until the map is destroyed; there is no pair handle.
    ///     <see cref="CopyOut"/> skips pairs with an absent value, <see cref="CopyOutNullable"/> keeps them as null.
    /// </remarks>
    internal static class OffsetMapMarshal
    {
        /// <summary>
        ///     Copies the requested-key result out and destroys the native map on every path; a requested key the map
        ///     omits reads as a null value.
        /// </summary>
        internal static IReadOnlyDictionary<TopicPartition, OffsetAndMetadata> CopyOutAndDestroy(
            IntPtr map, (string Topic, int Partition)[] requested)
        {
            try
            {
                // The requested keys are completed only from the managed copy, which is finished
                // before the finally block destroys the map.
                return OffsetMapMarshalShared.EveryRequested(CopyOut(map), requested);
            }
            finally
            {
                IntPtr destroyError = IntPtr.Zero;
                NativeMethods.MapDestroy(map, ref destroyError);
                // A destroy failure is raised, not dropped.
                KafkaException.ThrowIfFfiFailed(ref destroyError);
            }
        }

        internal static IReadOnlyDictionary<TopicPartition, OffsetAndMetadata> CopyOut(IntPtr map)
        {
            IntPtr outErr = IntPtr.Zero;
            int size = NativeMethods.MapSize(map, ref outErr);
            KafkaException.ThrowIfFfiFailed(ref outErr);
            // A zero or negative size returns the shared empty instance without allocating.
            if (size <= 0)
            {
                return EmptyReadOnlyDictionary<TopicPartition, OffsetAndMetadata>.Instance;
            }

            var result = new Dictionary<TopicPartition, OffsetAndMetadata>(size);
            for (int i = 0; i < size; ++i)
            {
                IntPtr keyPtr = NativeMethods.MapKey(map, i, ref outErr);
                KafkaException.ThrowIfFfiFailed(ref outErr);
                IntPtr valuePtr = NativeMethods.MapValue(map, i, ref outErr);
                KafkaException.ThrowIfFfiFailed(ref outErr);

                // This copy drops pairs with an absent value. CopyOutNullable keeps them as null
                // instead.
                if (keyPtr != IntPtr.Zero && valuePtr != IntPtr.Zero)
                {
                    // A repeated key keeps the value from the later index.
                    result[OffsetMapMarshalShared.CopyKey(keyPtr)] = CopyOutValue(valuePtr);
                }
            }

            return result;
        }

        /// <summary>
        ///     Copies the map out with each absent value inline as null rather than skipped; a pair with an absent key
        ///     is skipped.
        /// </summary>
        internal static IReadOnlyDictionary<TopicPartition, OffsetAndMetadata> CopyOutNullable(IntPtr map)
        {
            IntPtr outErr = IntPtr.Zero;
            int size = NativeMethods.MapSize(map, ref outErr);
            KafkaException.ThrowIfFfiFailed(ref outErr);
            if (size <= 0)
            {
                return EmptyReadOnlyDictionary<TopicPartition, OffsetAndMetadata>.Instance;
            }

            var result = new Dictionary<TopicPartition, OffsetAndMetadata>(size);
            for (int i = 0; i < size; ++i)
            {
                IntPtr keyPtr = NativeMethods.MapKey(map, i, ref outErr);
                KafkaException.ThrowIfFfiFailed(ref outErr);
                IntPtr valuePtr = NativeMethods.MapValue(map, i, ref outErr);
                KafkaException.ThrowIfFfiFailed(ref outErr);
                // Only the key is required here. An absent value is stored as an explicit null, so
                // the key still shows up in the result.
                if (keyPtr != IntPtr.Zero)
                {
                    result[OffsetMapMarshalShared.CopyKey(keyPtr)] =
                        valuePtr == IntPtr.Zero ? null : CopyOutValue(valuePtr);
                }
            }

            return result;
        }

        /// <summary>
        ///     Copies one present offset value out — an offset and metadata string, then the leader-epoch optional.
        /// </summary>
        internal static OffsetAndMetadata CopyOutValue(IntPtr offsetAndMetadata)
        {
            IntPtr outErr = IntPtr.Zero;
            long offset = NativeMethods.OffsetAndMetadataOffset(offsetAndMetadata, ref outErr);
            KafkaException.ThrowIfFfiFailed(ref outErr);
            // A null metadata pointer reads as an empty string, so a copied value never has null
            // metadata.
            string metadata = Utf8Marshal.PtrToString(NativeMethods.OffsetAndMetadataMetadata(offsetAndMetadata, ref outErr)) ?? string.Empty;
            KafkaException.ThrowIfFfiFailed(ref outErr);
            int epoch = NativeMethods.OffsetAndMetadataLeaderEpoch(offsetAndMetadata, ref outErr);
            KafkaException.ThrowIfFfiFailed(ref outErr);

            // A negative epoch reads as absent. Example: -1 becomes null and 3 stays 3.
            return new OffsetAndMetadata(
                offset, OffsetMapMarshalShared.ReadLeaderEpoch(epoch >= 0, epoch), metadata);
        }
    }

    /// <summary>
    ///     Decoding primitives shared by the offset-map copy-outs (<see cref="OffsetMapMarshal"/> and
    ///     <see cref="OffsetAndTimestampMapMarshal"/>).
    /// </summary>
    /// <remarks>
    ///     Map keys are <c>TopicPartition</c> handles the map does not own, so each key is copied out as topic name and
    ///     partition without destroying the handle. A negative leader epoch reads as absent.
    /// </remarks>
    internal static class OffsetMapMarshalShared
    {
        /// <summary>
        ///     Completes the found values to every request entry: a requested topic-partition the result's map omits
        ///     reads as an explicitly null value.
        /// </summary>
        /// <remarks>
        ///     Found entries keep their own map order; missing entries follow in request order.
        /// </remarks>
        internal static IReadOnlyDictionary<TopicPartition, TValue> EveryRequested<TValue>(
            IReadOnlyDictionary<TopicPartition, TValue> found, (string Topic, int Partition)[] requested)
            where TValue : class
        {
            // A null request list completes nothing, and the result is then just a copy of the
            // found values.
            var result = Copy(found, requested != null ? requested.Length : 0);
            if (requested != null)
            {
                // Duplicate request entries are harmless, because AddMissing only adds keys not
                // already present.
                foreach ((string topic, int partition) in requested)
                {
                    AddMissing(result, topic, partition);
                }
            }

            return result;
        }

        /// <summary>
        ///     Completes the found values to every request entry given as parallel topic and partition arrays;
        ///     see <see cref="EveryRequested{TValue}(IReadOnlyDictionary{TopicPartition, TValue}, ValueTuple{string, int}[])"/>.
        /// </summary>
        internal static IReadOnlyDictionary<TopicPartition, TValue> EveryRequested<TValue>(
            IReadOnlyDictionary<TopicPartition, TValue> found, string[] topics, int[] partitions, int count)
            where TValue : class
        {
            // Precondition: count must not exceed the length of either array, which are read in
            // parallel. Otherwise indexing throws IndexOutOfRangeException.
            var result = Copy(found, count);
            for (int i = 0; i < count; ++i)
            {
                AddMissing(result, topics[i], partitions[i]);
            }

            return result;
        }

        private static Dictionary<TopicPartition, TValue> Copy<TValue>(
            IReadOnlyDictionary<TopicPartition, TValue> found, int requested)
            where TValue : class
        {
            // The capacity is the larger of the two counts. Example: 3 found and 5 requested gives
            // room for 5.
            var result = new Dictionary<TopicPartition, TValue>(Math.Max(found.Count, requested));
            foreach (var pair in found)
            {
                result[pair.Key] = pair.Value;
            }

            return result;
        }

        private static void AddMissing<TValue>(
            Dictionary<TopicPartition, TValue> result, string topic, int partition)
            where TValue : class
        {
            var key = new TopicPartition(topic, partition);
            // Found values are never overwritten. Example: with a request for (t,0) and (t,1) and
            // only (t,0) found, the result keeps (t,0)'s value and adds (t,1) as null.
            if (!result.ContainsKey(key))
            {
                result[key] = null;
            }
        }

        /// <summary>
        ///     Reads the map key at an index: a <c>TopicPartition</c> handle the map does not own, copied out without being
        ///     destroyed.
        /// </summary>
        internal static TopicPartition CopyKey(IntPtr keyPtr)
        {
            // The key handle is left alive, because the map owns it.
            return TopicPartitionListMarshal.CopyOutElement(keyPtr);
        }

        /// <summary>
        ///     Reads the leader epoch when present, or an absent optional when it is not.
        /// </summary>
        internal static int? ReadLeaderEpoch(bool present, int epoch)
        {
            // Callers pass epoch >= 0 as the presence flag, so any negative epoch becomes null.
            return present ? epoch : null;
        }
    }
}
