/*
 * Provides a shared read-only dictionary with no entries, so lookups report absence and
 * enumeration yields nothing.
 */
using System.Collections.Generic;

namespace Confluent.Kafka.Internal
{
    /// <summary>
    ///     A read-only dictionary that is always empty.
    /// </summary>
    internal sealed class EmptyReadOnlyDictionary<TKey, TValue>
        : IReadOnlyDictionary<TKey, TValue>
    {
        /// <summary>
        /// The private constructor makes this the single instance, shared per type pair.
        /// </summary>
        internal static readonly EmptyReadOnlyDictionary<TKey, TValue> Instance
            = new EmptyReadOnlyDictionary<TKey, TValue>();

        private EmptyReadOnlyDictionary() { }

        public int Count => 0;

        public IEnumerable<TKey> Keys => System.Array.Empty<TKey>();

        public IEnumerable<TValue> Values => System.Array.Empty<TValue>();

        /// <summary>
        /// Every key is absent, so the indexer throws as a Dictionary does for a missing key.
        /// </summary>
        public TValue this[TKey key] => throw new KeyNotFoundException();

        public bool ContainsKey(TKey key) => false;

        public bool TryGetValue(TKey key, out TValue value)
        {
            value = default;
            return false;
        }

        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
        {
            // The iterator ends at once, yielding no pairs.
            yield break;
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
            => GetEnumerator();
    }
}
