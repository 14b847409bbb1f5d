using System;
using System.Collections.Generic;
using System.Globalization;

namespace Confluent.Kafka.Internal
{
    /// <summary>
    /// Holds the keys and values of records produced to a mock consumer, keyed by slot ids
    /// that travel through the native side. Each present key and each present value gets
    /// its own id from an increasing counter, never reused; an absent key or value has
    /// slot zero.
    /// </summary>
    /// <remarks>
    /// The <c>_inCore</c> ledger records polled records, so that a rebalance can discard the
    /// held datums of records on an outgoing assignment.
    /// </remarks>
    internal sealed class MockRecordSlots<TKey, TValue>
    {
        /// <summary>
        /// One lock guards all three dictionaries and the counter, so a record's key, value and
        /// ledger entry change together.
        /// </summary>
        private readonly object _lock = new object();
        private readonly Dictionary<IntPtr, TKey> _keys = new Dictionary<IntPtr, TKey>();
        private readonly Dictionary<IntPtr, TValue> _values = new Dictionary<IntPtr, TValue>();
        private readonly Dictionary<IntPtr, InCore> _inCore = new Dictionary<IntPtr, InCore>();
        /// <summary>
        /// Starts at zero and is pre-incremented, so the first id is 1 and zero stays free to mean
        /// absent.
        /// </summary>
        private IntPtr _next;

        internal readonly struct InCore
        {
            internal InCore(IntPtr keySlot, IntPtr valueSlot, string topic, int partition)
            {
                KeySlot = keySlot;
                ValueSlot = valueSlot;
                Topic = topic;
                Partition = partition;
            }
            internal IntPtr KeySlot { get; }
            internal IntPtr ValueSlot { get; }
            internal string Topic { get; }
            internal int Partition { get; }
        }

        /// <summary>How many of each side the mock still holds.</summary>
        internal int KeyCount { get { lock (_lock) return _keys.Count; } }
        internal int ValueCount { get { lock (_lock) return _values.Count; } }

        /// <summary>
        /// Holds a record's key and value, giving each present one a fresh slot id; an
        /// absent key or value gets slot zero.
        /// </summary>
        internal void Add(TKey key, TValue value, out IntPtr keySlot, out IntPtr valueSlot)
        {
            lock (_lock)
            {
                keySlot = IntPtr.Zero;
                valueSlot = IntPtr.Zero;
                // The key is numbered before the value. For example, a first record with both gets
                // key slot 1 and value slot 2, and a later value-only record gets value slot 3
                // with key slot 0. For a non-nullable value type the null check is always true, so
                // such a datum always gets a slot.
                if (key != null) { keySlot = ++_next; _keys.Add(keySlot, key); }
                if (value != null) { valueSlot = ++_next; _values.Add(valueSlot, value); }
            }
        }

        /// <summary>Drops a record's held datums and its ledger entry.</summary>
        internal void Remove(IntPtr keySlot, IntPtr valueSlot)
        {
            lock (_lock) RemoveLocked(keySlot, valueSlot);
        }

        /// <summary>Registers a held record as polled: visible to <see cref="SnapshotInCore"/> and to <see cref="Discard"/>.</summary>
        internal void MarkInCore(IntPtr keySlot, IntPtr valueSlot, string topic, int partition)
        {
            lock (_lock)
            {
                // Only a record with at least one datum still held is registered, so one already
                // taken or discarded does not come back. Registering the same record again
                // overwrites its entry.
                if ((keySlot != IntPtr.Zero && _keys.ContainsKey(keySlot))
                    || (valueSlot != IntPtr.Zero && _values.ContainsKey(valueSlot)))
                {
                    _inCore[RecordId(keySlot, valueSlot)] =
                        new InCore(keySlot, valueSlot, topic, partition);
                }
            }
        }

        internal InCore[] SnapshotInCore()
        {
            lock (_lock)
            {
                // The copy lets callers iterate and pass it to Discard without holding the lock.
                // Entries removed in the meantime are harmless because removing an absent slot
                // does nothing.
                var snapshot = new InCore[_inCore.Count];
                _inCore.Values.CopyTo(snapshot, 0);
                return snapshot;
            }
        }

        /// <summary>
        /// Removes the held datums and ledger entries of the snapshot records.
        /// </summary>
        /// <param name="partitions">Null discards every snapshot record regardless
        /// of its partition; otherwise only the records on the given partitions are
        /// discarded.</param>
        internal void Discard(InCore[] snapshot, System.Collections.Generic.ICollection<(string Topic, int Partition)> partitions = null)
        {
            lock (_lock)
            {
                foreach (var snapshotted in snapshot)
                {
                    // Matching uses value equality of the (topic, partition) tuple, so topic names
                    // compare by ordinal string equality.
                    if (partitions != null
                        && !partitions.Contains((snapshotted.Topic, snapshotted.Partition)))
                    {
                        continue;
                    }
                    RemoveLocked(snapshotted.KeySlot, snapshotted.ValueSlot);
                }
            }
        }

        /// <summary>Resolves the slot ids a poll carried back, taking the record's held datums.</summary>
        internal void Take(IntPtr keySlot, IntPtr valueSlot, string topic, int partition,
                           out TKey key, out TValue value)
        {
            key = default;
            value = default;
            lock (_lock)
            {
                // A missing key throws before the value is looked up and before anything is
                // removed, so a failed Take leaves all held datums in place.
                if (keySlot != IntPtr.Zero)
                {
                    if (!_keys.TryGetValue(keySlot, out TKey heldKey))
                    {
                        throw Missing("key", keySlot, topic, partition);
                    }
                    key = heldKey;
                }
                if (valueSlot != IntPtr.Zero)
                {
                    if (!_values.TryGetValue(valueSlot, out TValue heldValue))
                    {
                        throw Missing("value", valueSlot, topic, partition);
                    }
                    value = heldValue;
                }
                // Held datums are consumed, so a second Take with the same non-zero ids throws.
                RemoveLocked(keySlot, valueSlot);
            }
        }

        /// <summary>
        /// Releases everything still held, for Dispose.
        /// </summary>
        internal void Clear()
        {
            lock (_lock)
            {
                _keys.Clear();
                _values.Clear();
                _inCore.Clear();
            }
        }

        /// <summary>
        /// Key and value slots come from one counter and never collide, so the key slot, or the
        /// value slot when the key is absent, names the record uniquely. For example, slots (1, 2)
        /// give id 1 and slots (0, 3) give id 3.
        /// </summary>
        private static IntPtr RecordId(IntPtr keySlot, IntPtr valueSlot)
            => keySlot != IntPtr.Zero ? keySlot : valueSlot;

        private void RemoveLocked(IntPtr keySlot, IntPtr valueSlot)
        {
            // Removing slot zero does nothing, since no held datum ever has id zero.
            _keys.Remove(keySlot);
            _values.Remove(valueSlot);
            _inCore.Remove(RecordId(keySlot, valueSlot));
        }

        private static IllegalStateException Missing(string slot, IntPtr id, string topic, int partition)
            => new IllegalStateException(
                "The mock consumer holds no " + slot + " for id "
                + ((long)id).ToString(CultureInfo.InvariantCulture) + " of a record polled from "
                + topic + "-" + partition.ToString(CultureInfo.InvariantCulture));
    }
}
