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
        private readonly SafeAdminResultHandle _native;

        private UpdateFeaturesResult(
            IReadOnlyDictionary<string, KafkaFuture> values,
            SafeAdminResultHandle native)
        {
            _values = values;
            _native = native;
        }

        /// <summary>
        /// A map from feature names to futures which can be used to check the status of the
        /// update of each feature.
        /// </summary>
        public IReadOnlyDictionary<string, KafkaFuture> Values() => _values;

        /// <summary>
        /// Each call builds a new combined future.
        /// </summary>
        public KafkaFuture All() => SyncAdminFutures.AllOf(_values.Values);

        internal static UpdateFeaturesResult OfClient((IReadOnlyDictionary<string, IKafkaFutureImpl<object>> futures, SafeAdminResultHandle native) native)
        {
            // Feature names are compared ordinally.
            var values = new Dictionary<string, KafkaFuture>(native.futures.Count, StringComparer.Ordinal);
            foreach (var kvp in native.futures)
            {
                values.Add(kvp.Key, SyncAdminFutures.Of(kvp.Value));
            }
            return new UpdateFeaturesResult(values, native.native);
        }
    }
}
