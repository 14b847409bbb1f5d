using System;
using System.Collections.Generic;
using Confluent.Kafka.Common;
using Confluent.Kafka.Consumer;

namespace Confluent.Kafka.Internal.Interop
{
    /// <summary>
    ///     Copies a native offset-and-timestamp map out as a map from each present key to one offset-and-timestamp
    ///     value, sharing the offset-map key and leader-epoch decoding of <see cref="OffsetMapMarshalShared"/>.
    /// </summary>
    /// <remarks>
    ///     A present key holding a present value is copied out; a pair with an absent key or value is skipped.
    /// </remarks>
    internal static class OffsetAndTimestampMapMarshal
    {
        /// <summary>
        ///     Copies the requested-key result out and destroys the native map on every path; a requested key the map
        ///     omits reads as a null value.
        /// </summary>
        internal static IReadOnlyDictionary<TopicPartition, OffsetAndTimestamp> CopyOutAndDestroy(
            IntPtr map, string[] topics, int[] partitions, int count)
        {
            // The map is destroyed on every path. It is only destroyed after CopyOut has finished,
            // because its keys and values are borrowed and unusable afterwards.
            try
            {
                return OffsetMapMarshalShared.EveryRequested(CopyOut(map), topics, partitions, count);
            }
            finally
            {
                IntPtr destroyError = IntPtr.Zero;
                NativeMethods.MapDestroy(map, ref destroyError);
                // A destroy failure is raised here, not dropped.
                KafkaException.ThrowIfFfiFailed(ref destroyError);
            }
        }

        internal static IReadOnlyDictionary<TopicPartition, OffsetAndTimestamp> CopyOut(IntPtr map)
        {
            IntPtr outErr = IntPtr.Zero;
            int size = NativeMethods.MapSize(map, ref outErr);
            KafkaException.ThrowIfFfiFailed(ref outErr);
            // A zero or negative size returns the shared empty instance without allocating.
            if (size <= 0)
            {
                return EmptyReadOnlyDictionary<TopicPartition, OffsetAndTimestamp>.Instance;
            }

            var result = new Dictionary<TopicPartition, OffsetAndTimestamp>(size);
            for (int i = 0; i < size; ++i)
            {
                IntPtr keyPtr = NativeMethods.MapKey(map, i, ref outErr);
                KafkaException.ThrowIfFfiFailed(ref outErr);
                IntPtr valuePtr = NativeMethods.MapValue(map, i, ref outErr);
                KafkaException.ThrowIfFfiFailed(ref outErr);

                // A pair with an absent key or an absent value is skipped, not stored as null.
                if (keyPtr != IntPtr.Zero && valuePtr != IntPtr.Zero)
                {
                    long offset = NativeMethods.OffsetAndTimestampOffset(valuePtr, ref outErr);
                    KafkaException.ThrowIfFfiFailed(ref outErr);
                    long timestamp = NativeMethods.OffsetAndTimestampTimestamp(valuePtr, ref outErr);
                    KafkaException.ThrowIfFfiFailed(ref outErr);
                    int leaderEpoch = NativeMethods.OffsetAndTimestampLeaderEpoch(valuePtr, ref outErr);
                    KafkaException.ThrowIfFfiFailed(ref outErr);
                    // A negative epoch reads as absent: -1 becomes null, while 0 and 5 are kept. A
                    // repeated key keeps the value from the later index.
                    result[OffsetMapMarshalShared.CopyKey(keyPtr)] = new OffsetAndTimestamp(
                        offset, timestamp, OffsetMapMarshalShared.ReadLeaderEpoch(leaderEpoch >= 0, leaderEpoch));
                }
            }

            return result;
        }
    }
}
