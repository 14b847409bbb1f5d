using System;
using System.Collections.Generic;
using Confluent.Kafka.Common;
using Confluent.Kafka.Internal;
using Confluent.Kafka.Internal.Interop;

namespace Confluent.Kafka.Admin
{
    /// <summary>
    /// Result of a fence-producers admin request. Aggregates one <see cref="KafkaFuture"/> per
    /// requested transactional id.
    /// </summary>
    public sealed class FenceProducersResult
    {
        private readonly IReadOnlyDictionary<string, IKafkaFutureImpl<ProducerIdAndEpoch>> _futures;
        private readonly SafeAdminResultHandle _native;

        private FenceProducersResult(
            IReadOnlyDictionary<string, IKafkaFutureImpl<ProducerIdAndEpoch>> futures,
            SafeAdminResultHandle native)
        {
            _futures = futures;
            _native = native;
        }

        /// <remarks>
        /// Upon success, the epoch of the transactional id was bumped and any active transactions
        /// were aborted.
        /// </remarks>
        /// <returns>
        /// A map from transactional ids to futures which can be used to check the status of
        /// individual fencings.
        /// </returns>
        public IReadOnlyDictionary<string, KafkaFuture> FencedProducers()
        {
            // A new map and new wrapper futures are built on every call. Callers should not rely
            // on getting the same instances twice.
            var results = new Dictionary<string, KafkaFuture>(_futures.Count, StringComparer.Ordinal);
            foreach (KeyValuePair<string, IKafkaFutureImpl<ProducerIdAndEpoch>> entry in _futures)
            {
                // The ProducerIdAndEpoch value is mapped to null because only the outcome of each
                // fencing matters here. ProducerId and EpochId expose the actual values.
                results.Add(entry.Key, SyncAdminFutures.Of<object>(entry.Value
                    .ThenApplyFunc(static (ProducerIdAndEpoch _) => (object) null)));
            }
            return results;
        }

        /// <returns>The producer id of the fenced transactional id. </returns>
        /// <exception cref="IllegalArgumentException">If the transactional id was not included in the request. </exception>
        public KafkaFuture<long> ProducerId(string transactionalId)
            => SyncAdminFutures.Of(Find(_futures, transactionalId)
                .ThenApplyFunc(static (ProducerIdAndEpoch value) => value.ProducerId));

        /// <returns>The epoch that was assigned to the fenced transactional id. </returns>
        /// <exception cref="IllegalArgumentException">If the transactional id was not included in the request. </exception>
        public KafkaFuture<short> EpochId(string transactionalId)
            => SyncAdminFutures.Of(Find(_futures, transactionalId)
                .ThenApplyFunc(static (ProducerIdAndEpoch value) => value.Epoch));

        /// <returns>A future which indicates whether fencing succeeded for all transactional ids.</returns>
        public KafkaFuture All()
        {
            // The values are copied into a list because AllOf takes a list, not the dictionary's
            // value collection.
            return FutureState.AllOf(new KafkaFutureImpl<object>(true), new List<IKafkaFutureImpl>(_futures.Values));
        }

        internal static FenceProducersResult OfClient(
            (IReadOnlyDictionary<string, IKafkaFutureImpl<ProducerIdAndEpoch>> Futures, SafeAdminResultHandle Native) native)
        {
            // The dictionary is stored without copying. FencedProducers, ProducerId, EpochId and
            // All all read the same per-id futures.
            return new FenceProducersResult(native.Futures, native.Native);
        }

        /// <summary>
        /// The fencing future of one transactional id. A null id, or one that was not requested,
        /// throws rather than giving a failed future.
        /// </summary>
        internal static IKafkaFutureImpl<ProducerIdAndEpoch> Find(
            IReadOnlyDictionary<string, IKafkaFutureImpl<ProducerIdAndEpoch>> futures, string transactionalId)
        {
            // The null check comes first because the backing Dictionary would throw
            // ArgumentNullException on a null key.
            if (transactionalId == null || !futures.TryGetValue(transactionalId, out IKafkaFutureImpl<ProducerIdAndEpoch> future))
            {
                throw new IllegalArgumentException("TransactionalId `" + JavaText.ValueOf(transactionalId) + "` was not included in the request");
            }
            return future;
        }
    }
}
