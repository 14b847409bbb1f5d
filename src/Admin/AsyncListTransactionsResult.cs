using System.Collections.Generic;

using Confluent.Kafka.Internal;
using Confluent.Kafka.Internal.Interop;
using Confluent.Kafka.Common;

namespace Confluent.Kafka.Admin
{
    /// <summary>
    ///     The result of the Admin Clients list transactions operation.
    /// </summary>
    public sealed class AsyncListTransactionsResult
    {
        /// <summary>
        /// The outer future yields a map keyed by broker id. Each value is a further future for
        /// that one broker's listings.
        /// </summary>
        private readonly IKafkaFutureImpl<IReadOnlyDictionary<int, IKafkaFutureImpl<IReadOnlyCollection<TransactionListing>>>> _future;
        private readonly SafeAdminResultHandle _native;

        /// <summary>
        /// Private, so instances come only from OfClient.
        /// </summary>
        private AsyncListTransactionsResult(
            IKafkaFutureImpl<IReadOnlyDictionary<int, IKafkaFutureImpl<IReadOnlyCollection<TransactionListing>>>> future,
            SafeAdminResultHandle native)
        {
            this._future = future;
            this._native = native;
        }

        internal SafeAdminResultHandle Native { get { return _native; } }

        /// <summary>
        ///     Returns a future which yields a collection of TransactionListing objects.
        /// </summary>
        public AsyncKafkaFuture<IReadOnlyCollection<TransactionListing>> All()
        {
            // Waits for the per-broker results through AllByBroker, then flattens them into one
            // collection.
            return AsyncAdminFutures.Of<IReadOnlyCollection<TransactionListing>>(ListTransactionsResult.AllByBroker(_future, AdminFlavour.Async).ThenApplyFunc(ListTransactionsResult.Flatten));
        }

        /// <summary>
        ///     Returns a future which yields a map of brokerId to future which yields a collection of TransactionListing objects.
        /// </summary>
        public AsyncKafkaFuture<IReadOnlyDictionary<int, AsyncKafkaFuture<IReadOnlyCollection<TransactionListing>>>> ByBrokerId()
        {
            // Each per-broker future is wrapped separately, so callers can wait on one broker
            // without waiting on the others.
            return AsyncAdminFutures.Of < IReadOnlyDictionary<int, AsyncKafkaFuture<IReadOnlyCollection<TransactionListing>>>>(ListTransactionsResult.ByBroker(_future,
                                                                                                                broker => AsyncAdminFutures.Of<IReadOnlyCollection<TransactionListing>>(broker), AdminFlavour.Async));
        }

        /// <summary>
        ///     Returns a future which yields a map of brokerId to a collection of TransactionListing objects.
        /// </summary>
        public AsyncKafkaFuture<IReadOnlyDictionary<int, IReadOnlyCollection<TransactionListing>>> AllByBrokerId()
        {
            return AsyncAdminFutures.Of< IReadOnlyDictionary<int, IReadOnlyCollection<TransactionListing>>>(ListTransactionsResult.AllByBroker(_future, AdminFlavour.Async));
        }

        /// <summary>
        /// Unpacks the tuple without null checks. A null future or handle is stored as given.
        /// </summary>
        internal static AsyncListTransactionsResult OfClient((IKafkaFutureImpl<IReadOnlyDictionary<int, IKafkaFutureImpl<IReadOnlyCollection<TransactionListing>>>> future, SafeAdminResultHandle native) native)
        {
            return new AsyncListTransactionsResult(native.future, native.native);
        }
    }
}
