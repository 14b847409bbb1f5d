using System;
using System.Collections.Generic;
using Confluent.Kafka.Common;
using Confluent.Kafka.Internal;
using Confluent.Kafka.Internal.Interop;

namespace Confluent.Kafka.Admin
{
    /// <summary>
    /// Holds one future per feature in an update request, together with the native result handle.
    /// </summary>
    public sealed class UpdateFeaturesResult
    {
        private readonly IReadOnlyDictionary<string, KafkaFuture> _values;
        private readonly IReadOnlyList<IKafkaFutureImpl> _nativeFutures;
        private readonly SafeAdminResultHandle _native;

        private UpdateFeaturesResult(
            IReadOnlyDictionary<string, KafkaFuture> values,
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
        public IReadOnlyDictionary<string, KafkaFuture> Values() => _values;

        /// <summary>
        /// Each call builds a new combined future over the raw native futures, not over the wrapped
        /// ones.
        /// </summary>
        public KafkaFuture All() => FutureState.AllOf(new KafkaFutureImpl<object>(true), _nativeFutures);

        internal static UpdateFeaturesResult OfClient((IReadOnlyDictionary<string, IKafkaFutureImpl<object>> futures, SafeAdminResultHandle native) native)
        {
            // Feature names are compared ordinally. nativeFutures is filled in the same pass, so it
            // holds the same futures.
            var values = new Dictionary<string, KafkaFuture>(native.futures.Count, StringComparer.Ordinal);
            var nativeFutures = new List<IKafkaFutureImpl>(native.futures.Count);
            foreach (var kvp in native.futures)
            {
                values.Add(kvp.Key, SyncAdminFutures.Of(kvp.Value));
                nativeFutures.Add(kvp.Value);
            }
            return new UpdateFeaturesResult(values, nativeFutures, native.native);
        }
    }
}
