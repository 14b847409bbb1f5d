using System;
using System.Collections.Generic;
using Confluent.Kafka.Common;
using Confluent.Kafka.Common.Quota;
using Confluent.Kafka.Internal;
using Confluent.Kafka.Internal.Interop;

namespace Confluent.Kafka.Admin
{
    /// <summary>
    /// The result of the <see cref="IAsyncAdminClient.DescribeClientQuotasAsync(IEnumerable{ClientQuotaFilterComponent}, DescribeClientQuotasOptions)"/> operation.
    /// </summary>
    public sealed class AsyncDescribeClientQuotasResult
    {

        /// <summary>
        /// One future for the whole entity map, not one per entity. Each entity maps quota names to
        /// double values.
        /// </summary>
        private readonly AsyncKafkaFuture<IReadOnlyDictionary<ClientQuotaEntity, IReadOnlyDictionary<string, double>>> _future;

        /// <summary>
        /// Null when built through the public constructor.
        /// </summary>
        private readonly SafeAdminResultHandle _native;

        /// <summary>
        /// Initializes a new <see cref="AsyncDescribeClientQuotasResult"/> class.
        /// </summary>
        /// <param name="entities">Client entities that match the filter to an <see cref="IReadOnlyCollection{T}"/> of client quota info. The first k-v contains entity name
        /// and entity type, the second k-v contains the quota name and quota value.</param>
        public AsyncDescribeClientQuotasResult(AsyncKafkaFuture<IReadOnlyDictionary<ClientQuotaEntity, IReadOnlyDictionary<string, double>>> entities)
        {
            _future = entities ?? throw new ArgumentNullException(nameof(entities));
        }

        /// <summary>
        /// Wraps the native future once here, so Entities() returns the same instance on every
        /// call.
        /// </summary>
        private AsyncDescribeClientQuotasResult(
            IKafkaFutureImpl<IReadOnlyDictionary<ClientQuotaEntity, IReadOnlyDictionary<string, double>>> entities,
            SafeAdminResultHandle native)
        {
            _future = AsyncAdminFutures.Of(entities);
            _native = native;
        }

        internal SafeAdminResultHandle Native => _native;

        /// <summary>
        /// Return a future of quota filter entities to quotas, it will complete exceptionally if the results cannot be fetched.
        /// </summary>
        public AsyncKafkaFuture<IReadOnlyDictionary<ClientQuotaEntity, IReadOnlyDictionary<string, double>>> Entities()
            => _future;

        /// <summary>
        /// The tuple is unnamed: Item1 is the native future and Item2 the handle.
        /// </summary>
        internal static AsyncDescribeClientQuotasResult OfClient((IKafkaFutureImpl<IReadOnlyDictionary<ClientQuotaEntity, IReadOnlyDictionary<string, double>>>, SafeAdminResultHandle) native)
            => new AsyncDescribeClientQuotasResult(native.Item1, native.Item2);
    }
}
