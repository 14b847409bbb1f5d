using System;
using System.Collections.Generic;

using Confluent.Kafka.Internal;
using Confluent.Kafka.Internal.Interop;
using Confluent.Kafka.Common;

namespace Confluent.Kafka.Admin
{
    /// <summary>
    ///     The result of the Admin Clients list transactions operation.
    /// </summary>
    public sealed class ListTransactionsResult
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
        private ListTransactionsResult(
            IKafkaFutureImpl<IReadOnlyDictionary<int, IKafkaFutureImpl<IReadOnlyCollection<TransactionListing>>>> future,
            SafeAdminResultHandle native)
        {
            this._future = future;
            this._native = native;
        }

        /// <summary>
        ///     Returns a future which yields a collection of TransactionListing objects.
        /// </summary>
        public KafkaFuture<IReadOnlyCollection<TransactionListing>> All()
        {
            // Waits for the per-broker results through AllByBroker, then flattens them into one
            // collection.
            return SyncAdminFutures.Of(AllByBroker(_future, AdminFlavour.Sync).ThenApplyFunc(Flatten));
        }

        /// <summary>
        ///     Returns a future which yields a map of brokerId to future which yields a collection of TransactionListing objects.
        /// </summary>
        public KafkaFuture<IReadOnlyDictionary<int, KafkaFuture<IReadOnlyCollection<TransactionListing>>>> ByBrokerId()
        {
            // Each per-broker future is wrapped separately, so callers can wait on one broker
            // without waiting on the others.
            return SyncAdminFutures.Of(ByBroker(_future, broker => SyncAdminFutures.Of(broker), AdminFlavour.Sync));
        }

        /// <summary>
        ///     Returns a future which yields a map of brokerId to a collection of TransactionListing objects.
        /// </summary>
        public KafkaFuture<IReadOnlyDictionary<int, IReadOnlyCollection<TransactionListing>>> AllByBrokerId()
        {
            return SyncAdminFutures.Of(AllByBroker(_future, AdminFlavour.Sync));
        }

        /// <summary>
        /// Unpacks the tuple without null checks. A null future or handle is stored as given.
        /// </summary>
        internal static ListTransactionsResult OfClient((IKafkaFutureImpl<IReadOnlyDictionary<int, IKafkaFutureImpl<IReadOnlyCollection<TransactionListing>>>> future, SafeAdminResultHandle native) native)
        {
            return new ListTransactionsResult(native.future, native.native);
        }

        /// <summary>
        /// A future of the given flavour that yields every broker's listings once the broker map
        /// and all the per-broker futures have succeeded. It fails with the broker map's error, or
        /// with the first per-broker failure.
        /// </summary>
        internal static IKafkaFutureImpl<IReadOnlyDictionary<int, IReadOnlyCollection<TransactionListing>>> AllByBroker(
            IKafkaFutureImpl<IReadOnlyDictionary<int, IKafkaFutureImpl<IReadOnlyCollection<TransactionListing>>>> future,
            AdminFlavour flavour)
        {
            var all = NativeAdminClient.NewFuture<IReadOnlyDictionary<int, IReadOnlyCollection<TransactionListing>>>(flavour);
            future.AddListener(_ =>
            {
                if (future.Failure != null)
                {
                    all.Propagate(future.Failure);
                    return;
                }
                // The broker map is known only now, so the per-broker futures are gathered here.
                var gathered = FutureState.GatherAll(NativeAdminClient.NewFuture<object>(flavour),
                    future.GetNowUnwrapped(null), EqualityComparer<int>.Default);
                gathered.AddListener(__ =>
                {
                    if (gathered.Failure != null)
                    {
                        all.Propagate(gathered.Failure);
                        return;
                    }
                    all.Complete(gathered.GetNowUnwrapped(null));
                });
            });
            return all;
        }

        /// <summary>
        /// Every broker's listings in one collection, broker after broker in the map's order.
        /// </summary>
        internal static IReadOnlyCollection<TransactionListing> Flatten(IReadOnlyDictionary<int, IReadOnlyCollection<TransactionListing>> byBroker)
        {
            var listings = new List<TransactionListing>();
            foreach (IReadOnlyCollection<TransactionListing> brokerListings in byBroker.Values)
            {
                listings.AddRange(brokerListings);
            }
            return listings;
        }

        /// <summary>
        /// A future of the given flavour that yields the broker map once it is known, with each
        /// per-broker future passed through <paramref name="wrap"/>. It fails with the broker
        /// map's error.
        /// </summary>
        internal static IKafkaFutureImpl<IReadOnlyDictionary<int, TF>> ByBroker<TF>(
            IKafkaFutureImpl<IReadOnlyDictionary<int, IKafkaFutureImpl<IReadOnlyCollection<TransactionListing>>>> future,
            Func<IKafkaFutureImpl<IReadOnlyCollection<TransactionListing>>, TF> wrap,
            AdminFlavour flavour)
        {
            var byBroker = NativeAdminClient.NewFuture<IReadOnlyDictionary<int, TF>>(flavour);
            future.AddListener(_ =>
            {
                if (future.Failure != null)
                {
                    byBroker.Propagate(future.Failure);
                    return;
                }
                var map = future.GetNowUnwrapped(null);
                var wrapped = new Dictionary<int, TF>(map.Count);
                foreach (KeyValuePair<int, IKafkaFutureImpl<IReadOnlyCollection<TransactionListing>>> entry in map)
                {
                    wrapped.Add(entry.Key, wrap(entry.Value));
                }
                byBroker.Complete(wrapped);
            });
            return byBroker;
        }
    }
}
