/*
 * Copies a native map from partitions to errors into a managed dictionary.
 */
using System;
using System.Collections.Generic;
using Confluent.Kafka.Common;

namespace Confluent.Kafka.Internal.Interop
{
    /// <summary>
    ///     Copy-out of the partition → error map of an ElectLeaders result.
    /// </summary>
    internal static class ElectLeadersMarshal
    {
        /// <summary>
        /// Reads the map size first, then the key and value at each index, checking the native
        /// error after every call. Keys are converted by TopicPartitionListMarshal.CopyOutElement
        /// and values by KafkaException.FromFfiError.
        /// </summary>
        internal static IReadOnlyDictionary<TopicPartition, Exception> CopyOutPartitions(IntPtr partitions)
        {
            IntPtr error = IntPtr.Zero;
            int count = NativeMethods.MapSize(partitions, ref error);
            KafkaException.ThrowIfFfiFailed(ref error);

            var result = new Dictionary<TopicPartition, Exception>(count);

            for (int index = 0; index < count; index++)
            {
                IntPtr keyPtr = NativeMethods.MapKey(partitions, index, ref error);
                KafkaException.ThrowIfFfiFailed(ref error);

                IntPtr value = NativeMethods.MapValue(partitions, index, ref error);
                KafkaException.ThrowIfFfiFailed(ref error);

                // The indexer is used rather than Add, so a repeated partition key overwrites the
                // earlier entry instead of throwing.
                result[TopicPartitionListMarshal.CopyOutElement(keyPtr)] =
                    KafkaException.FromFfiError(value, false);
            }

            return result;
        }
    }
}
