using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Confluent.Kafka.Common;
using Confluent.Kafka.Internal;

namespace Confluent.Kafka.Consumer
{
    /**
     * A container that holds the list {@link ConsumerRecord} per partition for a
     * particular topic. There is one {@link ConsumerRecord} list for every topic
     * partition returned by a {@link Consumer#poll(java.time.Duration)} operation.
     *
     * <p>
     * Not thread safe after receipt - this includes the returned {@link ConsumerRecord} objects. If record data is shared between threads,
     * it is the responsibility of the application to guarantee thread safety (for example, by making copies in the {@code foreach} loop).
     */
    public sealed class ConsumerRecords<TKey, TValue> : IReadOnlyCollection<ConsumerRecord<TKey, TValue>>
    {
        /// <summary>
        /// Holds partitions in insertion order. Enumeration, Partitions() and Records(topic) all
        /// follow this order, while _byPartition serves lookups by partition.
        /// </summary>
        private readonly List<KeyValuePair<TopicPartition, ReadOnlyCollection<ConsumerRecord<TKey, TValue>>>> _records;
        private readonly Dictionary<TopicPartition, ReadOnlyCollection<ConsumerRecord<TKey, TValue>>> _byPartition;
        private readonly ReadOnlyCollection<TopicPartition> _partitions;
        private readonly IReadOnlyDictionary<TopicPartition, OffsetAndMetadata> _nextOffsets;
        /// <summary>
        /// Total across all partitions, computed once. For example, lists of 3 and 2 records give
        /// 5.
        /// </summary>
        private readonly int _count;

        /// <summary>
        /// Both inputs are copied, so later changes to the caller's dictionaries or lists do not
        /// show here. Partition order is the input dictionary's enumeration order.
        /// </summary>
        public ConsumerRecords(
            IReadOnlyDictionary<TopicPartition, IReadOnlyList<ConsumerRecord<TKey, TValue>>> records,
            IReadOnlyDictionary<TopicPartition, OffsetAndMetadata> nextOffsets)
            : this(CopyRecords(records), CopyNextOffsets(nextOffsets))
        {
        }

        /// <summary>
        /// Takes the list without copying it. Dictionary.Add throws on a duplicate or null
        /// partition, so such a list fails here rather than producing an inconsistent view.
        /// </summary>
        private ConsumerRecords(List<KeyValuePair<TopicPartition, ReadOnlyCollection<ConsumerRecord<TKey, TValue>>>> records, IReadOnlyDictionary<TopicPartition, OffsetAndMetadata> nextOffsets)
        {
            _records = records;
            _nextOffsets = nextOffsets;
            _byPartition = new Dictionary<TopicPartition, ReadOnlyCollection<ConsumerRecord<TKey, TValue>>>(records.Count);

            // Filled in parallel with _records, so Partitions() keeps the same order.
            TopicPartition[] partitionsArr = new TopicPartition[records.Count];
            int count = 0;
            for (int i = 0; i < records.Count; i++)
            {
                KeyValuePair<TopicPartition, ReadOnlyCollection<ConsumerRecord<TKey, TValue>>> entry = records[i];
                _byPartition.Add(entry.Key, entry.Value);
                partitionsArr[i] = entry.Key;
                count += entry.Value.Count;
            }
            _partitions = new ReadOnlyCollection<TopicPartition>(partitionsArr);
            _count = count;
        }

        /// <summary>
        /// Get the records for the given topic partition.
        /// </summary>
        /// <param name="partition">The topic partition to get records for.</param>
        /// <returns>The list of records for the topic-partition, or an empty list if there are no such records.</returns>
        public IReadOnlyList<ConsumerRecord<TKey, TValue>> Records(TopicPartition partition)
        {
            // A null or unknown partition yields the shared empty list rather than an exception.
            return partition != null && _byPartition.TryGetValue(partition, out ReadOnlyCollection<ConsumerRecord<TKey, TValue>> records)
                ? records
                : s_noRecords;
        }

        /// <summary>
        /// Get the partition to next offset pairs for the returned records.
        /// </summary>
        /// <returns>The dictionary mapping partitions to offsets.</returns>
        public IReadOnlyDictionary<TopicPartition, OffsetAndMetadata> NextOffsets()
        {
            return _nextOffsets;
        }

        /// <summary>
        /// Get just the records for the given topic.
        /// </summary>
        /// <param name="topic">The topic to filter records by.</param>
        /// <returns>An iterator over the matching records.</returns>
        /// <exception cref="IllegalArgumentException">If <paramref name="topic"/> is null.</exception>
        public IEnumerable<ConsumerRecord<TKey, TValue>> Records(string topic)
        {
            // The check sits outside the iterator so a null topic throws at the call. Inside
            // RecordsOf it would be deferred until the first MoveNext.
            if (topic == null)
            {
                throw new IllegalArgumentException("Topic must be non-null.");
            }
            return RecordsOf(topic);
        }

        /// <summary>
        /// Get the partitions contained in this object.
        /// </summary>
        /// <returns>The partitions.</returns>
        public IReadOnlyCollection<TopicPartition> Partitions()
        {
            return _partitions;
        }

        /// <returns>The number of records in this object.</returns>
        public int Count()
        {
            return _count;
        }

        /// <summary>
        /// Explicit, because the public Count() method takes the name Count.
        /// </summary>
        int IReadOnlyCollection<ConsumerRecord<TKey, TValue>>.Count => _count;

        /// <returns><c>true</c> if this contains no records.</returns>
        public bool IsEmpty()
        {
            // Counts partitions, not records. A partition with an empty list makes this false
            // while Count() returns 0.
            return _records.Count == 0;
        }

        /// <summary>
        /// Yields records partition by partition, in _records order, and in list order within each
        /// partition.
        /// </summary>
        public IEnumerator<ConsumerRecord<TKey, TValue>> GetEnumerator()
        {
            for (int i = 0; i < _records.Count; i++)
            {
                ReadOnlyCollection<ConsumerRecord<TKey, TValue>> records = _records[i].Value;
                for (int j = 0; j < records.Count; j++)
                {
                    yield return records[j];
                }
            }
        }

        System.Collections.IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public static ConsumerRecords<TKey, TValue> Empty() { return EMPTY; }

        /// <summary>
        /// One shared instance per type pair. Empty() returns it every time.
        /// </summary>
        public static readonly ConsumerRecords<TKey, TValue> EMPTY = new ConsumerRecords<TKey, TValue>(
            new List<KeyValuePair<TopicPartition, ReadOnlyCollection<ConsumerRecord<TKey, TValue>>>>(),
            EmptyReadOnlyDictionary<TopicPartition, OffsetAndMetadata>.Instance);

        /// <summary>
        /// Shared for missing partitions and for every empty input list, so no empty array is
        /// allocated per call.
        /// </summary>
        private static readonly ReadOnlyCollection<ConsumerRecord<TKey, TValue>> s_noRecords
            = new ReadOnlyCollection<ConsumerRecord<TKey, TValue>>(Array.Empty<ConsumerRecord<TKey, TValue>>());

        /// <summary>
        /// Creates records around a list built by the caller, without copying it. The caller hands over
        /// ownership of the list and uses it nowhere else. The list must contain no duplicate partitions.
        /// </summary>
        internal static ConsumerRecords<TKey, TValue> Owned(List<KeyValuePair<TopicPartition, ReadOnlyCollection<ConsumerRecord<TKey, TValue>>>> records, IReadOnlyDictionary<TopicPartition, OffsetAndMetadata> nextOffsets)
        {
            // Only nextOffsets is wrapped, and it is not copied, so later changes to that
            // dictionary stay visible.
            return new ConsumerRecords<TKey, TValue>(records, ReadOnly(nextOffsets));
        }

        /// <summary>
        /// All entries are validated before any object is built. A null key or null list throws
        /// ArgumentNullException naming records.
        /// </summary>
        private static List<KeyValuePair<TopicPartition, ReadOnlyCollection<ConsumerRecord<TKey, TValue>>>> CopyRecords(IReadOnlyDictionary<TopicPartition, IReadOnlyList<ConsumerRecord<TKey, TValue>>> records)
        {
            if (records == null)
            {
                throw new ArgumentNullException(nameof(records));
            }
            var pairs = new List<KeyValuePair<TopicPartition, ReadOnlyCollection<ConsumerRecord<TKey, TValue>>>>(records.Count);
            foreach (KeyValuePair<TopicPartition, IReadOnlyList<ConsumerRecord<TKey, TValue>>> entry in records)
            {
                if (entry.Key == null)
                {
                    throw new ArgumentNullException(nameof(records), "records must not contain null");
                }
                if (entry.Value == null)
                {
                    throw new ArgumentNullException(nameof(records), "The records must not contain a null list.");
                }
                pairs.Add(new KeyValuePair<TopicPartition, ReadOnlyCollection<ConsumerRecord<TKey, TValue>>>(entry.Key, CopyList(entry.Value)));
            }
            return pairs;
        }

        private static ReadOnlyCollection<ConsumerRecord<TKey, TValue>> CopyList(IReadOnlyList<ConsumerRecord<TKey, TValue>> records)
        {
            // Empty lists collapse to the shared s_noRecords instance.
            if (records.Count == 0)
            {
                return s_noRecords;
            }
            // A fresh array keeps the ReadOnlyCollection from wrapping the caller's list.
            var items = new ConsumerRecord<TKey, TValue>[records.Count];
            for (int i = 0; i < items.Length; i++)
            {
                items[i] = records[i];
            }
            return new ReadOnlyCollection<ConsumerRecord<TKey, TValue>>(items);
        }

        private static IReadOnlyDictionary<TopicPartition, OffsetAndMetadata> CopyNextOffsets(IReadOnlyDictionary<TopicPartition, OffsetAndMetadata> nextOffsets)
        {
            if (nextOffsets == null)
            {
                throw new ArgumentNullException(nameof(nextOffsets));
            }
            // The copy is a mutable Dictionary, so ReadOnly below wraps it unless it is empty.
            var copy = new Dictionary<TopicPartition, OffsetAndMetadata>(nextOffsets.Count);
            foreach (KeyValuePair<TopicPartition, OffsetAndMetadata> entry in nextOffsets)
            {
                if (entry.Key == null)
                {
                    throw new ArgumentNullException(nameof(nextOffsets), "nextOffsets must not contain null");
                }
                if (entry.Value == null)
                {
                    throw new ArgumentNullException(nameof(nextOffsets), "The next offsets must not contain a null value.");
                }
                copy.Add(entry.Key, entry.Value);
            }
            return ReadOnly(copy);
        }

        /// <summary>
        /// Views the dictionary as read-only, without copying it when it is empty or already read-only.
        /// </summary>
        private static IReadOnlyDictionary<TopicPartition, OffsetAndMetadata> ReadOnly(IReadOnlyDictionary<TopicPartition, OffsetAndMetadata> nextOffsets)
        {
            if (nextOffsets.Count == 0)
            {
                return EmptyReadOnlyDictionary<TopicPartition, OffsetAndMetadata>.Instance;
            }
            // A dictionary that is not an IDictionary, or already reports read-only, is returned
            // as is. Otherwise it is wrapped so callers cannot cast back and mutate it.
            if (!(nextOffsets is IDictionary<TopicPartition, OffsetAndMetadata> mutable) || mutable.IsReadOnly)
            {
                return nextOffsets;
            }
            return new ReadOnlyDictionary<TopicPartition, OffsetAndMetadata>(mutable);
        }

        private IEnumerable<ConsumerRecord<TKey, TValue>> RecordsOf(string topic)
        {
            for (int i = 0; i < _records.Count; i++)
            {
                // Case-sensitive ordinal match, scanning every partition. The cost grows with the
                // number of partitions, not records.
                if (string.Equals(_records[i].Key.Topic(), topic, StringComparison.Ordinal))
                {
                    ReadOnlyCollection<ConsumerRecord<TKey, TValue>> records = _records[i].Value;
                    for (int j = 0; j < records.Count; j++)
                    {
                        yield return records[j];
                    }
                }
            }
        }
    }
}
