using System;
using System.Collections.Generic;
using Confluent.Kafka.Common;
using Confluent.Kafka.Common.Quota;
using Confluent.Kafka.Internal;
using Confluent.Kafka.Internal.Interop;

namespace Confluent.Kafka.Admin
{
    /// <summary>
    ///     The async result of an AlterClientQuotas request.
    /// </summary>
    public sealed class AsyncAlterClientQuotasResult
    {
        private readonly IReadOnlyDictionary<ClientQuotaEntity, AsyncKafkaFuture> _values;
        private readonly System.Collections.Generic.IReadOnlyList<IKafkaFutureImpl> _nativeFutures;
        private readonly SafeAdminResultHandle _native;

        /// <summary>
        ///     Initializes a new instance of the
        ///     <see cref="Admin.AsyncAlterClientQuotasResult" /> class.
        /// </summary>
        /// <param name="futures">
        ///     A map from entities to futures which can be used to check the
        ///     individual alter statuses.
        /// </param>
        public AsyncAlterClientQuotasResult(
            IReadOnlyDictionary<ClientQuotaEntity, AsyncKafkaFuture> futures)
        {
            // A null map is rejected up front. An empty map is accepted.
            if (futures == null)
            {
                throw new ArgumentNullException(nameof(futures));
            }

            // The entries are copied so that later changes to the caller's map do not show through
            // Values(). Keys use ClientQuotaEntity's default equality, whatever comparer the
            // caller's map used.
            var values = new Dictionary<ClientQuotaEntity, AsyncKafkaFuture>(futures.Count);
            foreach (var kvp in futures)
            {
                values.Add(kvp.Key, kvp.Value);
            }

            // This path leaves _nativeFutures and _native null, so All() combines the given
            // futures and Native returns null.
            _values = values;
        }

        private AsyncAlterClientQuotasResult(
            IReadOnlyDictionary<ClientQuotaEntity, AsyncKafkaFuture> values,
            System.Collections.Generic.IReadOnlyList<IKafkaFutureImpl> nativeFutures,
            SafeAdminResultHandle native)
        {
            _values = values;
            _nativeFutures = nativeFutures;
            _native = native;
        }

        internal SafeAdminResultHandle Native => _native;

        /// <summary>
        ///     A map from entities to futures which can be used to check the
        ///     individual alter statuses.
        /// </summary>
        public IReadOnlyDictionary<ClientQuotaEntity, AsyncKafkaFuture> Values()
        {
            return _values;
        }

        /// <summary>
        ///     Returns the future which can be used to check whether all the
        ///     selected entities' quota alters were successful.
        /// </summary>
        public AsyncKafkaFuture All()
        {
            // This is null only for instances built by the public constructor, because OfClient
            // always passes a list.
            if (_nativeFutures == null)
            {
                return AsyncAdminFutures.AllOf(_values.Values);
            }

            // The combined native future is wrapped as an AsyncKafkaFuture, and a new one is built
            // on every call.
            return AsyncAdminFutures.Of<object>(
                FutureState.AllOf(new AsyncKafkaFutureImpl<object>(), _nativeFutures));
        }

        internal static AsyncAlterClientQuotasResult OfClient(
            (IReadOnlyDictionary<ClientQuotaEntity, IKafkaFutureImpl<object>> Futures,
             SafeAdminResultHandle Native) native)
        {
            var values = new Dictionary<ClientQuotaEntity, AsyncKafkaFuture>(native.Futures.Count);
            var nativeFutures = new System.Collections.Generic.List<IKafkaFutureImpl>(native.Futures.Count);
            // The wrapper map and the raw list are filled in one pass, so they hold the same
            // futures in the same order.
            foreach (var kvp in native.Futures)
            {
                values.Add(kvp.Key, AsyncAdminFutures.Of<object>(kvp.Value));
                nativeFutures.Add(kvp.Value);
            }
            return new AsyncAlterClientQuotasResult(values, nativeFutures, native.Native);
        }
    }
}
