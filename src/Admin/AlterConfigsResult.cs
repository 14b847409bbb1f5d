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
    public sealed class AlterConfigsResult
    {
        private readonly IReadOnlyDictionary<ConfigResource, KafkaFuture> _values;
        private readonly System.Collections.Generic.IReadOnlyList<IKafkaFutureImpl> _nativeFutures;
        private readonly SafeAdminResultHandle _native;

        /// <summary>
        /// An instance built this way leaves _nativeFutures and _native null. All() then combines
        /// the entries of _values instead, and Native returns null.
        /// </summary>
        internal AlterConfigsResult(IReadOnlyDictionary<ConfigResource, KafkaFuture> values)
        {
            _values = values;
        }

        private AlterConfigsResult(
            IReadOnlyDictionary<ConfigResource, KafkaFuture> values,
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
        public IReadOnlyDictionary<ConfigResource, KafkaFuture> Values()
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
        public KafkaFuture All()
        {
            // This is null only for instances made by the single-argument constructor, because
            // OfClient always supplies a list.
            if (_nativeFutures == null)
            {
                return SyncAdminFutures.AllOf(_values.Values);
            }

            // A new combined future is created on every call, built from the raw native futures
            // rather than the wrappers.
            return FutureState.AllOf(new KafkaFutureImpl<object>(), _nativeFutures);
        }

        internal static AlterConfigsResult OfClient(
            (IReadOnlyDictionary<ConfigResource, IKafkaFutureImpl<object>> Futures, SafeAdminResultHandle Native) native)
        {
            var values = new Dictionary<ConfigResource, KafkaFuture>(native.Futures.Count);
            var nativeFutures = new System.Collections.Generic.List<IKafkaFutureImpl>(native.Futures.Count);
            // Each entry is wrapped for Values(), and its raw future is kept for All() in the same
            // pass. Both therefore cover the same operations in the same order.
            foreach (var kvp in native.Futures)
            {
                values.Add(kvp.Key, SyncAdminFutures.Of<object>(kvp.Value));
                nativeFutures.Add(kvp.Value);
            }
            return new AlterConfigsResult(values, nativeFutures, native.Native);
        }
    }
}
