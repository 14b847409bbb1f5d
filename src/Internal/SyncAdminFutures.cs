using System.Collections.Generic;
using System.Linq;

namespace Confluent.Kafka.Internal
{
    /// <summary>
    ///     Converts between the internal future implementations and the public future types.
    /// </summary>
    internal static class SyncAdminFutures
    {
        /// <summary>
        /// A runtime cast: it throws InvalidCastException unless the object is a
        /// KafkaFuture&lt;T&gt;.
        /// </summary>
        internal static Confluent.Kafka.Common.KafkaFuture<T> Of<T>(IKafkaFutureImpl<T> future)
            => (Confluent.Kafka.Common.KafkaFuture<T>)future;

        /// <summary>
        /// Wraps each future once, so repeated lookups return the same public futures. A null
        /// comparer gives the key type's default equality.
        /// </summary>
        internal static Dictionary<TKey, Confluent.Kafka.Common.KafkaFuture<T>> OfEach<TKey, T>(
            IReadOnlyDictionary<TKey, IKafkaFutureImpl<T>> futures, IEqualityComparer<TKey> comparer = null)
        {
            var views = new Dictionary<TKey, Confluent.Kafka.Common.KafkaFuture<T>>(futures.Count, comparer);
            foreach (var entry in futures)
            {
                views.Add(entry.Key, Of(entry.Value));
            }
            return views;
        }

        /// <summary>
        /// ToList checks every element for null before FutureState.AllOf runs, so a null element
        /// throws before any combining.
        /// </summary>
        internal static Confluent.Kafka.Common.KafkaFuture AllOf(IEnumerable<Confluent.Kafka.Common.KafkaFuture> futures)
            => FutureState.AllOf(new KafkaFutureImpl<object>(true, null), futures.Select(EngineOf).ToList());

        internal static Confluent.Kafka.Common.KafkaFuture<IReadOnlyDictionary<TKey, TValue>> GatherAll<TKey, TValue>(
            IEnumerable<KeyValuePair<TKey, Confluent.Kafka.Common.KafkaFuture<TValue>>> futures,
            IEqualityComparer<TKey> comparer)
            => Of(FutureState.GatherAll(new KafkaFutureImpl<object>(true, null), EnginesOf(futures), comparer));

        /// <summary>
        /// Casting null yields null, which reaches the throw. A non-null future that is not an
        /// IKafkaFutureImpl throws InvalidCastException instead.
        /// </summary>
        private static IKafkaFutureImpl EngineOf(Confluent.Kafka.Common.KafkaFuture future)
            // `futures` comes from caller-supplied collections that may contain null elements.
            => ((IKafkaFutureImpl)future) ?? throw new System.ArgumentNullException("futures", "futures must not contain null");

        /// <summary>
        /// Keys are passed through as given. Duplicate keys are left to GatherAll and its comparer.
        /// </summary>
        private static List<KeyValuePair<TKey, IKafkaFutureImpl<TValue>>> EnginesOf<TKey, TValue>(IEnumerable<KeyValuePair<TKey, Confluent.Kafka.Common.KafkaFuture<TValue>>> futures)
            => futures.Select(entry => new KeyValuePair<TKey, IKafkaFutureImpl<TValue>>(entry.Key, (IKafkaFutureImpl<TValue>)EngineOf(entry.Value))).ToList();
    }
}
