using System;
using System.Collections.Generic;
using Confluent.Kafka.Common;
using Confluent.Kafka.Internal;
using Confluent.Kafka.Internal.Interop;

namespace Confluent.Kafka.Admin
{
    /// <summary>
    /// The async result of an UpdateFeatures request: one future per feature, together with the
    /// native result handle.
    /// </summary>
    public sealed class AsyncUpdateFeaturesResult
    {
        private readonly IReadOnlyDictionary<string, AsyncKafkaFuture> _values;
        private readonly IReadOnlyList<IKafkaFutureImpl> _nativeFutures;
        private readonly SafeAdminResultHandle _native;

        private AsyncUpdateFeaturesResult(
            IReadOnlyDictionary<string, AsyncKafkaFuture> values,
            IReadOnlyList<IKafkaFutureImpl> nativeFutures,
            SafeAdminResultHandle native)
        {
            _values = values;
            _nativeFutures = nativeFutures;
            _native = native;
        }

        /// <summary>
        /// A map from feature names to futures which can be used to check the status of the
        /// update of each feature.
        /// </summary>
        public IReadOnlyDictionary<string, AsyncKafkaFuture> Values() => _values;

        /// <summary>
        /// Each call builds a new combined future over the raw native futures, not over the wrapped
        /// ones.
        /// </summary>
        public AsyncKafkaFuture All() => AsyncAdminFutures.Of(FutureState.AllOf(new AsyncKafkaFutureImpl<object>(), _nativeFutures));

        internal static AsyncUpdateFeaturesResult OfClient((IReadOnlyDictionary<string, IKafkaFutureImpl<object>> futures, SafeAdminResultHandle native) native)
        {
            // Feature names are compared ordinally. nativeFutures is filled in the same pass, so it
            // holds the same futures.
            var values = new Dictionary<string, AsyncKafkaFuture>(native.futures.Count, StringComparer.Ordinal);
            var nativeFutures = new List<IKafkaFutureImpl>(native.futures.Count);
            foreach (var kvp in native.futures)
            {
                values.Add(kvp.Key, AsyncAdminFutures.Of(kvp.Value));
                nativeFutures.Add(kvp.Value);
            }
            return new AsyncUpdateFeaturesResult(values, nativeFutures, native.native);
        }
    }
}
