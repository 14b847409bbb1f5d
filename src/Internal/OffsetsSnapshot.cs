using System;
using System.Collections.Generic;
using Confluent.Kafka.Common;
using Confluent.Kafka.Internal.Interop;

namespace Confluent.Kafka.Internal
{
    /// <summary>
    ///     An immutable copy of an <c>offsets</c> argument, taken on the calling thread before a
    ///     non-blocking transactional call returns.
    /// </summary>
    /// <remarks>
    ///     <para>
    ///         A wrapper copy also freezes the caller's data at the call, so retaining the wrapper
    ///         produces the same result as waiting for its completion.
    ///     </para>
    /// </remarks>
    internal readonly struct OffsetsSnapshot
    {
        /// <summary>
        /// Stores the arrays as given, without copying; only the factory methods build them.
        /// </summary>
        private OffsetsSnapshot(string[] topics, int[] partitions, long[] offsets, int[] leaderEpochs, string[] metadata, int count, string nulMessage)
        {
            Topics = topics;
            Partitions = partitions;
            Offsets = offsets;
            LeaderEpochs = leaderEpochs;
            Metadata = metadata;
            Count = count;
            NulMessage = nulMessage;
        }
        internal string[] Topics { get; }
        internal int[] Partitions { get; }
        internal long[] Offsets { get; }

        /// <summary>
        ///     The leader epoch of each offset: -1 when the offset carries no leader epoch.
        /// </summary>
        internal int[] LeaderEpochs { get; }

        /// <summary>
        ///     The metadata of each offset, converted once so it need not be read again after the
        ///     call. An offset with no metadata records <see cref="string.Empty"/>, the value
        ///     Confluent.Kafka uses for that absence.
        /// </summary>
        internal string[] Metadata { get; }
        /// <summary>
        /// Number of entries. The arrays are parallel: index i in each of them describes the same
        /// entry.
        /// </summary>
        internal int Count { get; }
        /// <summary>
        /// The first NUL complaint found during the copy, or null when there is none. Of throws it;
        /// TryOf returns it to the caller unthrown.
        /// </summary>
        internal string NulMessage { get; }
        internal static OffsetsSnapshot Of(IReadOnlyDictionary<TopicPartition, Confluent.Kafka.Consumer.OffsetAndMetadata> offsets)
        {
            // With nullKeyGivesNone false, Snapshot throws on a null key instead of returning
            // null, so this always has a value.
            OffsetsSnapshot snapshot = Snapshot(offsets, false).GetValueOrDefault();
            // The NUL complaint is thrown only after the whole copy. A null key, topic or value
            // anywhere in the collection therefore raises ArgumentNullException first.
            if (snapshot.NulMessage != null) { throw NulString(snapshot.NulMessage); }

            return snapshot;
        }

        /// <summary>
        ///     A snapshot of <paramref name="offsets"/>, or <c>null</c> when the collection holds a
        ///     null topic partition.
        /// </summary>
        internal static OffsetsSnapshot? TryOf(IReadOnlyDictionary<TopicPartition, Confluent.Kafka.Consumer.OffsetAndMetadata> offsets)
            => Snapshot(offsets, true);

        /// <summary>
        /// Only a null key depends on nullKeyGivesNone. A null topic or a null value always throws.
        /// </summary>
        private static OffsetsSnapshot? Snapshot(IReadOnlyDictionary<TopicPartition, Confluent.Kafka.Consumer.OffsetAndMetadata> offsets, bool nullKeyGivesNone)
        {
            if (offsets is null) { throw new ArgumentNullException(nameof(offsets)); }

            // The arrays are sized from Count and filled in enumeration order. An empty collection
            // gives zero-length arrays and Count 0.
            int count = offsets.Count;
            string[] topics = new string[count];
            int[] partitions = new int[count];
            long[] values = new long[count];
            int[] leaderEpochs = new int[count];
            string[] metadata = new string[count];
            string? nulMessage = null;
            int index = 0;
            foreach (KeyValuePair<TopicPartition, Confluent.Kafka.Consumer.OffsetAndMetadata> entry in offsets)
            {
                TopicPartition? topicPartition = entry.Key;
                if (topicPartition is null)
                {
                    // default here is a null OffsetsSnapshot?, not an empty snapshot.
                    if (nullKeyGivesNone) { return default; }

                    throw NullKey();
                }
                if (topicPartition.Topic() is null)
                {
                    throw new ArgumentNullException(nameof(offsets),
                        $"{nameof(offsets)} must not contain a {nameof(TopicPartition)} with a null topic");
                }
                Confluent.Kafka.Consumer.OffsetAndMetadata? offset = entry.Value;
                if (offset is null) { throw new ArgumentNullException(nameof(offsets), $"{nameof(offsets)} must not contain null"); }

                topics[index] = topicPartition.Topic()!;
                partitions[index] = topicPartition.Partition();
                values[index] = offset.Offset();
                leaderEpochs[index] = offset.LeaderEpoch() ?? -1;
                metadata[index] = offset.Metadata() ?? string.Empty;
                // ??= keeps the first entry's complaint. Within one entry, the topic is checked
                // before the metadata.
                nulMessage ??= NativeStrings.ContainsNul(topics[index])
                    ? "A topic must not contain a NUL character: such a string cannot be passed to the native client unchanged."
                    : NativeStrings.ContainsNul(metadata[index])
                        ? "Offset metadata must not contain a NUL character: such a string cannot be passed to the native client unchanged."
                        : null;
                index++;
            }

            return new OffsetsSnapshot(topics, partitions, values, leaderEpochs, metadata, count, nulMessage);
        }
        internal static ArgumentNullException NullKey()
            => new ArgumentNullException("offsets", "offsets must not contain null");
        internal static ArgumentException NulString(string message)
            => new ArgumentException(message, "offsets");
    }
}
