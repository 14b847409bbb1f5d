using System;
using System.Collections.Generic;
using Confluent.Kafka.Common;
using Confluent.Kafka.Internal;
using Confluent.Kafka.Internal.Interop;

namespace Confluent.Kafka.Admin
{
    /// <summary>
    /// Result of a describe-transactions admin request. Aggregates one
    /// <see cref="KafkaFuture{T}"/> per requested transactional id.
    /// </summary>
    public sealed class DescribeTransactionsResult
    {
        private readonly IReadOnlyDictionary<string, KafkaFuture<TransactionDescription>> _futures;
        private readonly SafeAdminResultHandle _native;

        /// <summary>
        /// The constructor is private, so instances come only from OfClient.
        /// </summary>
        private DescribeTransactionsResult(
            IReadOnlyDictionary<string, KafkaFuture<TransactionDescription>> futures,
            SafeAdminResultHandle native)
        {
            _futures = futures;
            _native = native;
        }

        /// <returns> The future for a specific transactional id. </returns>
        public KafkaFuture<TransactionDescription> Description(string transactionalId)
        {
            // The null check comes first because the backing Dictionary would throw
            // ArgumentNullException on a null key. A null id is reported like any other id that
            // was not requested.
            if (transactionalId == null || !_futures.TryGetValue(transactionalId, out KafkaFuture<TransactionDescription> future))
            {
                throw new IllegalArgumentException("TransactionalId `" + JavaText.ValueOf(transactionalId) + "` was not included in the request");
            }
            return future;
        }

        /// <returns> A future to the map from transactional id to the result, or from transactional id to the exception that occurred. </returns>
        public KafkaFuture<IReadOnlyDictionary<string, TransactionDescription>> All()
        {
            return SyncAdminFutures.GatherAll(_futures, StringComparer.Ordinal);
        }

        /// <summary>
        /// This is the only way an instance is built. Each internal future is wrapped once here, so
        /// repeated Description calls for the same id return the same future.
        /// </summary>
        internal static DescribeTransactionsResult OfClient(
            (IReadOnlyDictionary<string, IKafkaFutureImpl<TransactionDescription>> Futures, SafeAdminResultHandle Native) native)
        {
            // Ordinal comparison means transactional ids must match exactly, including case.
            return new DescribeTransactionsResult(SyncAdminFutures.OfEach(native.Futures, StringComparer.Ordinal), native.Native);
        }
    }
}
