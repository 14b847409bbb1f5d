using Confluent.Kafka.Internal;
using Confluent.Kafka.Internal.Interop;
using System;
using System.Collections.Generic;
using Confluent.Kafka.Common;

namespace Confluent.Kafka.Admin
{
    /// <summary>
    /// Result of an end-to-end-asynchronous describe-transactions admin request. Aggregates
    /// one <see cref="AsyncKafkaFuture{T}"/> per requested transactional id.
    /// </summary>
    public sealed class AsyncDescribeTransactionsResult
    {
        private readonly IReadOnlyDictionary<string, AsyncKafkaFuture<TransactionDescription>> _futures;
        private readonly SafeAdminResultHandle _native;

        /// <summary>
        /// The constructor is private, so instances come only from OfClient.
        /// </summary>
        private AsyncDescribeTransactionsResult(
            IReadOnlyDictionary<string, AsyncKafkaFuture<TransactionDescription>> futures,
            SafeAdminResultHandle native)
        {
            _futures = futures;
            _native = native;
        }

        internal SafeAdminResultHandle Native
            => _native;

        /// <returns> The future for a specific transactional id. </returns>
        public AsyncKafkaFuture<TransactionDescription> Description(string transactionalId)
        {
            // The null check comes first because the backing Dictionary would throw
            // ArgumentNullException on a null key. A null id is reported like any other id that
            // was not requested.
            if (transactionalId == null || !_futures.TryGetValue(transactionalId, out AsyncKafkaFuture<TransactionDescription> future))
            {
                throw new IllegalArgumentException("TransactionalId `" + JavaText.ValueOf(transactionalId) + "` was not included in the request");
            }
            return future;
        }

        /// <returns> A future to the map from transactional id to the result, or from transactional id to the exception that occurred. </returns>
        public AsyncKafkaFuture<IReadOnlyDictionary<string, TransactionDescription>> All()
        {
            // The continuation below captures this local rather than the instance.
            IReadOnlyDictionary<string, AsyncKafkaFuture<TransactionDescription>> source = _futures;
            // AllOf takes an array, so the values are copied once. Their order does not matter
            // because the result map is keyed by id.
            var futuresArray = new AsyncKafkaFuture<TransactionDescription>[source.Count];
            int i = 0;
            foreach (AsyncKafkaFuture<TransactionDescription> future in source.Values)
            {
                futuresArray[i++] = future;
            }
            // The map is built inside the continuation, so the per-id futures are read only after
            // AllOf has combined them. Each future contributes its value under its own id.
            return AsyncKafkaFuture.AllOf(futuresArray).ThenApply<IReadOnlyDictionary<string, TransactionDescription>>(() =>
            {
                // Keys come from a dictionary with unique ordinal keys, so Add cannot hit a
                // duplicate here. The result uses the same ordinal, case-sensitive matching as the
                // lookup in Description.
                var results = new Dictionary<string, TransactionDescription>(source.Count, StringComparer.Ordinal);
                foreach (KeyValuePair<string, AsyncKafkaFuture<TransactionDescription>> entry in source)
                {
                    results.Add(entry.Key, AsyncAdminFutures.Engine(entry.Value).GetNowUnwrapped(null));
                }
                return results;
            });
        }

        /// <summary>
        /// This is the only way an instance is built. Each internal future is wrapped once here, so
        /// repeated Description calls for the same id return the same future.
        /// </summary>
        internal static AsyncDescribeTransactionsResult OfClient(
            (IReadOnlyDictionary<string, IKafkaFutureImpl<TransactionDescription>> Futures, SafeAdminResultHandle Native) native)
        {
            // Ordinal comparison means transactional ids must match exactly, including case.
            var futures = new Dictionary<string, AsyncKafkaFuture<TransactionDescription>>(native.Futures.Count, StringComparer.Ordinal);
            foreach (KeyValuePair<string, IKafkaFutureImpl<TransactionDescription>> entry in native.Futures)
            {
                futures.Add(entry.Key, AsyncAdminFutures.Of(entry.Value));
            }
            return new AsyncDescribeTransactionsResult(futures, native.Native);
        }
    }

    /// <summary>
    /// Result of an end-to-end-asynchronous describe-user-SCRAM-credentials admin request.
    /// Whole-request futures (no per-item futures or callbacks).
    /// </summary>
    public sealed class AsyncDescribeUserScramCredentialsResult
    {
        private readonly SafeAdminResultHandle _native;

        private AsyncDescribeUserScramCredentialsResult(SafeAdminResultHandle native)
        {
            _native = native;
        }

        internal SafeAdminResultHandle Native
            => _native;

        /// <returns> A future to the map from user name to the user's SCRAM credential description. </returns>
        public AsyncKafkaFuture<IReadOnlyDictionary<string, UserScramCredentialsDescription>> All()
            => AsyncAdminFutures.Of(NativeAdminClient.DescribeUserScramCredentialsAll(_native, AdminFlavour.Async));

        /// <returns> A future to the list of users with SCRAM credentials. </returns>
        public AsyncKafkaFuture<IReadOnlyList<string>> Users()
            => AsyncAdminFutures.Of(NativeAdminClient.DescribeUserScramCredentialsUsers(_native, AdminFlavour.Async));

        /// <summary>
        /// Returns the future for a specific user. The <paramref name="userName"/> argument
        /// must be one of the users contained by <see cref="Users"/>.
        /// </summary>
        /// <param name="userName">the name of the user description being requested</param>
        /// <returns>A future to the description of the given user.</returns>
        public AsyncKafkaFuture<UserScramCredentialsDescription> Description(string userName)
        {
            // The name goes to the native client as a plain string. A NUL character is rejected
            // here rather than being sent altered.
            NativeStrings.Validate(userName, "An admin request string must not contain a NUL character: such a string cannot be passed to the native client unchanged.", nameof(userName));
            // No per-user futures are kept, so every call asks the native handle afresh and
            // returns a new future.
            return AsyncAdminFutures.Of(NativeAdminClient.DescribeUserScramCredentialsDescription(_native, userName, AdminFlavour.Async));
        }

        /// <summary>
        /// Nothing is resolved up front. All, Users and Description each query the handle when
        /// called.
        /// </summary>
        internal static AsyncDescribeUserScramCredentialsResult OfClient(SafeAdminResultHandle native)
        {
            return new AsyncDescribeUserScramCredentialsResult(native);
        }
    }

    /// <summary>
    /// Result of an end-to-end-asynchronous elect-leaders admin request. Whole-request futures +
    /// an all-partitions future (no per-item futures or callbacks).
    /// </summary>
    public sealed class AsyncElectLeadersResult
    {
        private readonly IKafkaFutureImpl<IReadOnlyDictionary<TopicPartition, Exception>> _partitions;
        private readonly SafeAdminResultHandle _native;

        private AsyncElectLeadersResult(
            IKafkaFutureImpl<IReadOnlyDictionary<TopicPartition, Exception>> partitions,
            SafeAdminResultHandle native)
        {
            _partitions = partitions;
            _native = native;
        }

        internal SafeAdminResultHandle Native
            => _native;

        /// <summary>
        /// Get a future for the topic partitions for which a leader election was attempted.
        /// If an unclean leader election is needed and <c>electUncleanLeaders</c> was set to <c>false</c>,
        /// no election is performed, and <see cref="ClusterAuthorizationException"/> is returned.
        /// If the user is not authorized to describe topics in the target cluster, <see cref="TopicAuthorizationException"/> is returned.
        /// </summary>
        /// <returns>A future to the map of topic partitions to either: null (no error), or <see cref="Exception"/> indicating the result of the election.</returns>
        public AsyncKafkaFuture<IReadOnlyDictionary<TopicPartition, Exception>> Partitions()
            => AsyncAdminFutures.Of(_partitions);

        /// <returns>A future indicating that all elections succeeded.</returns>
        public AsyncKafkaFuture All()
            => AsyncAdminFutures.Of<object>(_partitions.ThenApplyFunc(s_firstFailure));

        internal static AsyncElectLeadersResult OfClient(
            (IKafkaFutureImpl<IReadOnlyDictionary<TopicPartition, Exception>> Partitions, SafeAdminResultHandle Native) native)
        {
            // The partitions future is stored as given. Partitions and All both derive from this
            // single future.
            return new AsyncElectLeadersResult(native.Partitions, native.Native);
        }

        /// <summary>
        /// The delegate is created once and shared by every All call instead of being allocated per
        /// call.
        /// </summary>
        private static readonly Func<IReadOnlyDictionary<TopicPartition, Exception>, object> s_firstFailure = ElectLeadersResult.FirstFailure;
    }

    /// <summary>
    /// Result of an end-to-end-asynchronous expire-delegation-token admin request. A
    /// whole-request <see cref="AsyncKafkaFuture{T}"/> of the token's expiry timestamp.
    /// </summary>
    public sealed class AsyncExpireDelegationTokenResult
    {
        private readonly IKafkaFutureImpl<long> _expiryTimestamp;
        private readonly SafeAdminResultHandle _native;

        private AsyncExpireDelegationTokenResult(
            IKafkaFutureImpl<long> expiryTimestamp,
            SafeAdminResultHandle native)
        {
            _expiryTimestamp = expiryTimestamp;
            _native = native;
        }

        internal SafeAdminResultHandle Native
            => _native;

        /// <summary>
        /// Returns a future which yields expiry timestamp.
        /// </summary>
        public AsyncKafkaFuture<long> ExpiryTimestamp()
            => AsyncAdminFutures.Of(_expiryTimestamp);

        internal static AsyncExpireDelegationTokenResult OfClient(
            (IKafkaFutureImpl<long> ExpiryTimestamp, SafeAdminResultHandle Native) native)
        {
            // The expiry future is stored as given. ExpiryTimestamp returns that same future on every call.
            return new AsyncExpireDelegationTokenResult(native.ExpiryTimestamp, native.Native);
        }
    }

    /// <summary>
    /// Result of an end-to-end-asynchronous fence-producers admin request. Aggregates one
    /// <see cref="AsyncKafkaFuture"/> per requested transactional id.
    /// </summary>
    public sealed class AsyncFenceProducersResult
    {
        private readonly IReadOnlyDictionary<string, IKafkaFutureImpl<ProducerIdAndEpoch>> _futures;
        private readonly SafeAdminResultHandle _native;

        private AsyncFenceProducersResult(
            IReadOnlyDictionary<string, IKafkaFutureImpl<ProducerIdAndEpoch>> futures,
            SafeAdminResultHandle native)
        {
            _futures = futures;
            _native = native;
        }

        internal SafeAdminResultHandle Native
            => _native;

        /// <remarks>
        /// Upon success, the epoch of the transactional id was bumped and any active transactions
        /// were aborted.
        /// </remarks>
        /// <returns>
        /// A map from transactional ids to futures which can be used to check the status of
        /// individual fencings.
        /// </returns>
        public IReadOnlyDictionary<string, AsyncKafkaFuture> FencedProducers()
        {
            // A new map and new wrapper futures are built on every call. Callers should not rely
            // on getting the same instances twice.
            var results = new Dictionary<string, AsyncKafkaFuture>(_futures.Count, StringComparer.Ordinal);
            foreach (KeyValuePair<string, IKafkaFutureImpl<ProducerIdAndEpoch>> entry in _futures)
            {
                // The ProducerIdAndEpoch value is mapped to null because only the outcome of each
                // fencing matters here. ProducerId and EpochId expose the actual values.
                results.Add(entry.Key, AsyncAdminFutures.Of<object>(entry.Value
                    .ThenApplyFunc(static (ProducerIdAndEpoch _) => (object?) null)));
            }
            return results;
        }

        /// <returns>The producer id of the fenced transactional id. </returns>
        /// <exception cref="IllegalArgumentException">If the transactional id was not included in the request. </exception>
        public AsyncKafkaFuture<long> ProducerId(string transactionalId)
            => AsyncAdminFutures.Of(FenceProducersResult.Find(_futures, transactionalId)
                .ThenApplyFunc(static (ProducerIdAndEpoch value) => value.ProducerId));

        /// <returns>The epoch that was assigned to the fenced transactional id. </returns>
        /// <exception cref="IllegalArgumentException">If the transactional id was not included in the request. </exception>
        public AsyncKafkaFuture<short> EpochId(string transactionalId)
            => AsyncAdminFutures.Of(FenceProducersResult.Find(_futures, transactionalId)
                .ThenApplyFunc(static (ProducerIdAndEpoch value) => value.Epoch));

        /// <returns>A future which indicates whether fencing succeeded for all transactional ids.</returns>
        public AsyncKafkaFuture All()
        {
            // This is a fresh target future for this call, which FutureState.AllOf ties to every
            // per-id fencing future.
            var all = new AsyncKafkaFutureImpl<object>(true, null);
            // The values are copied into a list because AllOf takes a list, not the dictionary's
            // value collection.
            return AsyncAdminFutures.Of<object>(FutureState.AllOf(all, new List<IKafkaFutureImpl>(_futures.Values)));
        }

        internal static AsyncFenceProducersResult OfClient(
            (IReadOnlyDictionary<string, IKafkaFutureImpl<ProducerIdAndEpoch>> Futures, SafeAdminResultHandle Native) native)
        {
            // The dictionary is stored without copying. FencedProducers, ProducerId, EpochId and
            // All all read the same per-id futures.
            return new AsyncFenceProducersResult(native.Futures, native.Native);
        }
    }
}
