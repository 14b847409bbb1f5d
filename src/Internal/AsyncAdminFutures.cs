using System;
using System.Collections.Generic;
using System.Linq;
using Confluent.Kafka.Common;

namespace Confluent.Kafka.Internal
{
    /// <remarks>
    /// Adapters between the caller's futures and the engine futures behind them, and the two compositions
    /// that gather several futures into one.
    /// </remarks>
    internal static class AsyncAdminFutures
    {
        /// <summary>
        /// The caller's view of an engine future.
        /// </summary>
        internal static AsyncKafkaFuture<T> Of<T>(IKafkaFutureImpl<T> future)
        {
            // This throws InvalidCastException when the engine is not also a caller future, and
            // Engine does the same in the other direction.
            return (AsyncKafkaFuture<T>)future;
        }

        /// <summary>
        /// Wraps each engine future once, so repeated lookups return the same caller futures. A
        /// null comparer gives the key type's default equality.
        /// </summary>
        internal static Dictionary<TKey, AsyncKafkaFuture<T>> OfEach<TKey, T>(
            IReadOnlyDictionary<TKey, IKafkaFutureImpl<T>> futures, IEqualityComparer<TKey> comparer = null)
        {
            var views = new Dictionary<TKey, AsyncKafkaFuture<T>>(futures.Count, comparer);
            foreach (var entry in futures)
            {
                views.Add(entry.Key, Of(entry.Value));
            }
            return views;
        }

        /// <summary>
        /// The engine behind a caller's future.
        /// </summary>
        internal static IKafkaFutureImpl<T> Engine<T>(AsyncKafkaFuture<T> future)
        {
            return (IKafkaFutureImpl<T>)future;
        }

        internal static AsyncKafkaFuture AllOf(IEnumerable<AsyncKafkaFuture> futures)
        {
            // The list is materialized before composing, so every entry is checked for null and
            // the sequence is enumerated once.
            return FutureState.AllOf(new AsyncKafkaFutureImpl<object>(mayCancel: true), futures.Select(EngineOf).ToList());
        }

        internal static AsyncKafkaFuture<IReadOnlyDictionary<TKey, TValue>> GatherAll<TKey, TValue>(
            IEnumerable<KeyValuePair<TKey, AsyncKafkaFuture<TValue>>> futures,
            IEqualityComparer<TKey> comparer)
        {
            return Of(FutureState.GatherAll(
                new AsyncKafkaFutureImpl<object>(mayCancel: true),
                EnginesOf(futures), comparer));
        }

        private static IKafkaFutureImpl EngineOf(AsyncKafkaFuture future)
        {
            // A null entry fails with ArgumentNullException naming "futures". A non-null future
            // that is not an engine fails the cast instead.
            return (IKafkaFutureImpl)future ?? throw new ArgumentNullException("futures", "futures must not contain null");
        }

        private static List<KeyValuePair<TKey, IKafkaFutureImpl<TValue>>> EnginesOf<TKey, TValue>(
            IEnumerable<KeyValuePair<TKey, AsyncKafkaFuture<TValue>>> futures)
        {
            return futures.Select(entry => new KeyValuePair<TKey, IKafkaFutureImpl<TValue>>(
                entry.Key, (IKafkaFutureImpl<TValue>)EngineOf(entry.Value))).ToList();
        }
    }
}
