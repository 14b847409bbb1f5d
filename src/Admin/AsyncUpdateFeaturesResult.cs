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
        private readonly SafeAdminResultHandle _native;

        private AsyncUpdateFeaturesResult(
            IReadOnlyDictionary<string, AsyncKafkaFuture> values,
            SafeAdminResultHandle native)
        {
            _values = values;
            _native = native;
        }

        /// <summary>
        /// A map from feature names to futures which can be used to check the status of the
        /// update of each feature.
        /// </summary>
        public IReadOnlyDictionary<string, AsyncKafkaFuture> Values() => _values;

        /// <summary>
        /// Each call builds a new combined future.
        /// </summary>
        public AsyncKafkaFuture All() => AsyncAdminFutures.AllOf(_values.Values);

        internal static AsyncUpdateFeaturesResult OfClient((IReadOnlyDictionary<string, IKafkaFutureImpl<object>> futures, SafeAdminResultHandle native) native)
        {
            // Feature names are compared ordinally.
            var values = new Dictionary<string, AsyncKafkaFuture>(native.futures.Count, StringComparer.Ordinal);
            foreach (var kvp in native.futures)
            {
                values.Add(kvp.Key, AsyncAdminFutures.Of(kvp.Value));
            }
            return new AsyncUpdateFeaturesResult(values, native.native);
        }
    }
}
