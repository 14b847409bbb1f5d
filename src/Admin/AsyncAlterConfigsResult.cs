using System;
using System.Collections.Generic;
using System.Linq;
using Confluent.Kafka.Common;
using Confluent.Kafka.Common.Config;
using Confluent.Kafka.Internal;
using Confluent.Kafka.Internal.Interop;


namespace Confluent.Kafka.Admin
{
    /// <summary>
    ///     The result of a AlterConfigs request.
    /// </summary>
    public sealed class AsyncAlterConfigsResult
    {
        /// <summary>
        /// Each key maps to a wrapper around one of the futures in _nativeFutures. Values() hands
        /// out the wrappers, and All() combines the raw futures.
        /// </summary>
        private readonly IReadOnlyDictionary<ConfigResource, AsyncKafkaFuture> _values;
        private readonly System.Collections.Generic.IReadOnlyList<IKafkaFutureImpl> _nativeFutures;
        private readonly SafeAdminResultHandle _native;

        private AsyncAlterConfigsResult(
            IReadOnlyDictionary<ConfigResource, AsyncKafkaFuture> values,
            System.Collections.Generic.IReadOnlyList<IKafkaFutureImpl> nativeFutures,
            SafeAdminResultHandle native)
        {
            _values = values;
            _nativeFutures = nativeFutures;
            _native = native;
        }

        internal SafeAdminResultHandle Native => _native;

        /// <summary>
        ///     A map from config resources to futures which can be used to check
        ///     the status of the alter config operation for each resource.
        /// </summary>
        public IReadOnlyDictionary<ConfigResource, AsyncKafkaFuture> Values()
        {
            return _values;
        }

        /// <summary>
        ///     Returns a future which completes once the alter config
        ///     operations for all resources have finished. If any of them
        ///     failed, the future completes with an exception.
        /// </summary>
        /// <returns>
        ///     A future, which can be used to check when the operation is
        ///     complete.
        /// </returns>
        public AsyncKafkaFuture All()
        {
            // Each call builds a new combined future from the raw native futures, not from the
            // wrappers in _values. Two calls therefore return distinct objects.
            return AsyncAdminFutures.Of<object>(
                FutureState.AllOf(new AsyncKafkaFutureImpl<object>(), _nativeFutures));
        }

        internal static AsyncAlterConfigsResult OfClient(
            (IReadOnlyDictionary<ConfigResource, IKafkaFutureImpl<object>> Futures, SafeAdminResultHandle Native) native)
        {
            var values = new Dictionary<ConfigResource, AsyncKafkaFuture>(native.Futures.Count);
            var nativeFutures = new System.Collections.Generic.List<IKafkaFutureImpl>(native.Futures.Count);
            // Both collections are filled in one pass. The list holds exactly the futures the map
            // wraps, in the map's enumeration order. Capacity is preset to the item count.
            foreach (var kvp in native.Futures)
            {
                values.Add(kvp.Key, AsyncAdminFutures.Of<object>(kvp.Value));
                nativeFutures.Add(kvp.Value);
            }
            return new AsyncAlterConfigsResult(values, nativeFutures, native.Native);
        }
    }
}
