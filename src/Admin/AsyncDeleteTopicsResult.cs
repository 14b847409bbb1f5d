using System;
using System.Collections.Generic;
using Confluent.Kafka.Common;
using Confluent.Kafka.Internal;
using Confluent.Kafka.Internal.Interop;

namespace Confluent.Kafka.Admin
{
    /// <summary>
    /// The result of the <see cref="IAsyncAdminClient.DeleteTopicsAsync(IEnumerable{string}, DeleteTopicsOptions)"/> operation.
    /// </summary>
    public sealed class AsyncDeleteTopicsResult
    {
        /// <summary>
        /// Exactly one of the two maps is non-null; the validating constructor enforces this.
        /// TopicIdValues() or TopicNameValues() returns null for the side that was not used.
        /// </summary>
        private readonly IReadOnlyDictionary<Uuid, AsyncKafkaFuture> _topicIdValues;
        private readonly IReadOnlyDictionary<string, AsyncKafkaFuture> _topicNameValues;
        /// <summary>
        /// Null only when built through the internal constructor. In that case All() combines the
        /// wrapped futures of whichever map is set.
        /// </summary>
        private readonly IReadOnlyList<IKafkaFutureImpl> _nativeFutures;
        /// <summary>
        /// Null unless OfClient built this result.
        /// </summary>
        private readonly SafeAdminResultHandle _native;

        /// <summary>
        /// Initializes a new <see cref="AsyncDeleteTopicsResult"/> class.
        /// </summary>
        /// <param name="topicIdFutures">A <see cref="IReadOnlyDictionary{Uuid, KafkaFuture}"/> the futures should match the topic ids.</param>
        /// <param name="nameFutures">A <see cref="IReadOnlyDictionary{String, KafkaFuture}"/> the futures should match the topic names.</param>
        internal AsyncDeleteTopicsResult(
            IReadOnlyDictionary<Uuid, AsyncKafkaFuture> topicIdFutures,
            IReadOnlyDictionary<string, AsyncKafkaFuture> nameFutures)
        {
            // The checks reject both "both set" and "neither set", leaving exactly one map,
            // whether keyed by id or by name.
            if (topicIdFutures != null && nameFutures != null)
            {
                throw new IllegalArgumentException("topicIdFutures and nameFutures cannot both be specified.");
            }
            if (topicIdFutures == null && nameFutures == null)
            {
                throw new IllegalArgumentException("topicIdFutures and nameFutures cannot both be null.");
            }
            this._topicIdValues = topicIdFutures;
            this._topicNameValues = nameFutures;
        }

        /// <summary>
        /// Chains to the validating constructor, so OfClient gets the same exactly-one-map rule.
        /// The chained constructor runs before the native fields are assigned.
        /// </summary>
        private AsyncDeleteTopicsResult(
            IReadOnlyDictionary<Uuid, AsyncKafkaFuture> topicIdFutures,
            IReadOnlyDictionary<string, AsyncKafkaFuture> nameFutures,
            IReadOnlyList<IKafkaFutureImpl> nativeFutures,
            SafeAdminResultHandle native) : this(topicIdFutures, nameFutures)
        {
            _nativeFutures = nativeFutures;
            _native = native;
        }

        internal SafeAdminResultHandle Native => _native;

        /// <summary>
        /// Returns a <see cref="IReadOnlyDictionary{Uuid, KafkaFuture}"/> of deletion futures keyed by topic id.
        /// </summary>
        public IReadOnlyDictionary<Uuid, AsyncKafkaFuture> TopicIdValues() => _topicIdValues;

        /// <summary>
        /// Returns a <see cref="IReadOnlyDictionary{String, KafkaFuture}"/> of deletion futures keyed by topic name.
        /// </summary>
        public IReadOnlyDictionary<string, AsyncKafkaFuture> TopicNameValues() => _topicNameValues;

        /// <summary>
        /// Return a future which succeeds only if all the topic deletions succeed.
        /// </summary>
        public AsyncKafkaFuture All()
            => _nativeFutures == null
            ? AsyncAdminFutures.AllOf(_topicIdValues != null ? _topicIdValues.Values : _topicNameValues.Values)
            : AsyncAdminFutures.Of(FutureState.AllOf(new AsyncKafkaFutureImpl<object>(mayCancel: true), _nativeFutures));

        internal static AsyncDeleteTopicsResult OfClient((
            IReadOnlyDictionary<string, IKafkaFutureImpl<object>> nameFutures,
            IReadOnlyDictionary<Uuid, IKafkaFutureImpl<object>> topicIdsFutures,
            SafeAdminResultHandle handle) native)
        {
            // This list is shared by both Views calls. Both run before the constructor validates,
            // so if both maps were supplied both would be gathered before the throw.
            var nativeFutures = new List<IKafkaFutureImpl>();
            return new AsyncDeleteTopicsResult(
                native.topicIdsFutures == null ? null : Views(native.topicIdsFutures, EqualityComparer<Uuid>.Default, nativeFutures),
                native.nameFutures == null ? null : Views(native.nameFutures, StringComparer.Ordinal, nativeFutures),
                nativeFutures,
                native.handle);
        }

        /// <summary>
        /// Wraps each future and appends the raw one to nativeFutures. The returned map and the
        /// list then hold the same futures in the same enumeration order. Add throws on keys equal
        /// under comparer.
        /// </summary>
        private static Dictionary<TKey, AsyncKafkaFuture> Views<TKey>(
            IReadOnlyDictionary<TKey, IKafkaFutureImpl<object>> futures,
            IEqualityComparer<TKey> comparer,
            List<IKafkaFutureImpl> nativeFutures)
        {
            var values = new Dictionary<TKey, AsyncKafkaFuture>(futures.Count, comparer);
            foreach (var entry in futures)
            {
                values.Add(entry.Key, AsyncAdminFutures.Of(entry.Value));
                nativeFutures.Add(entry.Value);
            }
            return values;
        }
    }
}
