using System;
using System.Collections.Generic;
using Confluent.Kafka.Common;
using Confluent.Kafka.Common.Quota;
using Confluent.Kafka.Internal;
using Confluent.Kafka.Internal.Interop;

namespace Confluent.Kafka.Admin
{
    /// <summary>
    ///     The result of an AlterClientQuotas request.
    /// </summary>
    public sealed class AlterClientQuotasResult
    {
        private readonly IReadOnlyDictionary<ClientQuotaEntity, KafkaFuture> _values;
        private readonly SafeAdminResultHandle _native;

        /// <summary>
        ///     Initializes a new instance of the
        ///     <see cref="Admin.AlterClientQuotasResult" /> class.
        /// </summary>
        /// <param name="futures">
        ///     A map from entities to futures which can be used to check the
        ///     individual alter statuses.
        /// </param>
        public AlterClientQuotasResult(
            IReadOnlyDictionary<ClientQuotaEntity, KafkaFuture> futures)
        {
            // A null map is rejected up front. An empty map is accepted.
            if (futures == null)
            {
                throw new ArgumentNullException(nameof(futures));
            }

            // The entries are copied so that later changes to the caller's map do not show through
            // Values(). Keys use ClientQuotaEntity's default equality, whatever comparer the
            // caller's map used.
            var values = new Dictionary<ClientQuotaEntity, KafkaFuture>(futures.Count);
            foreach (var kvp in futures)
            {
                values.Add(kvp.Key, kvp.Value);
            }

            // This path leaves _native null.
            _values = values;
        }

        private AlterClientQuotasResult(
            IReadOnlyDictionary<ClientQuotaEntity, KafkaFuture> values,
            SafeAdminResultHandle native)
        {
            _values = values;
            _native = native;
        }

        /// <summary>
        ///     A map from entities to futures which can be used to check the
        ///     individual alter statuses.
        /// </summary>
        public IReadOnlyDictionary<ClientQuotaEntity, KafkaFuture> Values()
        {
            return _values;
        }

        /// <summary>
        ///     Returns the future which can be used to check whether all the
        ///     selected entities' quota alters were successful.
        /// </summary>
        public KafkaFuture All()
        {
            // A new combined future is built on every call.
            return SyncAdminFutures.AllOf(_values.Values);
        }

        internal static AlterClientQuotasResult OfClient(
            (IReadOnlyDictionary<ClientQuotaEntity, IKafkaFutureImpl<object>> Futures,
             SafeAdminResultHandle Native) native)
        {
            var values = new Dictionary<ClientQuotaEntity, KafkaFuture>(native.Futures.Count);
            foreach (var kvp in native.Futures)
            {
                values.Add(kvp.Key, SyncAdminFutures.Of<object>(kvp.Value));
            }
            return new AlterClientQuotasResult(values, native.Native);
        }
    }
}
