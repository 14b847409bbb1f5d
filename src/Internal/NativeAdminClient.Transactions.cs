/*
 * Sends the transaction-related admin requests to the native client and turns their native results
 * into futures. Each entry point calls EnterUse and validates its input inside a try, so that
 * ExitUse in the finally block runs even when an argument check throws. It then builds a native
 * options object through AdminOptionsMarshal.Build, using a per-type setter callback that switches
 * on a setter name, and issues the native call through CallWithOptions or CallWithGroupIds. Last,
 * it starts futures over the returned result through CallAccessor and NativeFutureSource.Start.
 * The caller receives both the futures and the owning SafeAdminResultHandle, and each Start helper
 * disposes that handle itself if building its futures fails.
 */
using System;
using System.Collections.Generic;
using Confluent.Kafka.Admin;
using Confluent.Kafka.Common;
using Confluent.Kafka.Internal.Interop;


namespace Confluent.Kafka.Internal
{
    internal sealed partial class NativeAdminClient
    {
        // ---- DescribeProducers (keyed by Common.TopicPartition) -------------

        private static void SetDescribeProducersOption(nint native,
            DescribeProducersOptions options, string setter, ref nint outErr)
        {
            // Each setter name maps to exactly one native setter call, and any name without a case
            // here throws. A new option property therefore needs a matching case before the native
            // options can be built.
            switch (setter)
            {
                case "TimeoutMs":
                    // The managed timeout passes through ToNativeTimeoutMs before it crosses. The
                    // same conversion appears in every TimeoutMs case in this class.
                    NativeMethods.DescribeProducersOptionsSetTimeoutMs(native,
                        ToNativeTimeoutMs(options.TimeoutMs()), ref outErr);
                    break;
                case "BrokerId":
                    // Reading BrokerId().Value requires the nullable broker id to hold a value
                    // whenever this setter name arrives. If it were null, the language would throw
                    // InvalidOperationException here.
                    NativeMethods.DescribeProducersOptionsSetBrokerId(native,
                        options.BrokerId().Value, ref outErr);
                    break;
                default:
                    throw new InvalidOperationException(
                        "DescribeProducersOptions has no C setter for " + setter + ".");
            }
        }

        /// <summary>
        /// The keys list and the partitions array are parallel: partitions[i] is the native
        /// partition for keys[i], so the array must hold at least keys.Count entries.
        /// Dictionary.Add throws on a repeated key, which also takes the catch path and disposes
        /// the result.
        /// </summary>
        private Dictionary<TopicPartition, IKafkaFutureImpl<DescribeProducersResult.PartitionProducerState>>
            StartPartitionProducerStates(SafeAdminResultHandle result,
                List<TopicPartition> keys, nint[] partitions)
        {
            try
            {
                var futures =
                    new Dictionary<TopicPartition, IKafkaFutureImpl<DescribeProducersResult.PartitionProducerState>>(keys.Count);
                for (int i = 0; i < keys.Count; ++i)
                {
                    // The accessor returns a native future handle for one partition. Wrapping it
                    // with Owned hands its release to the SafeKafkaFutureHandle.
                    nint owned = CallAccessor(result, s_describeProducersPartitionResult, partitions[i]);
                    futures.Add(keys[i],
                        NativeFutureSource<DescribeProducersResult.PartitionProducerState>.Start(
                            SafeKafkaFutureHandle.Owned(owned), s_copyOutPartitionProducerState, _flavour));
                }
                return futures;
            }
            catch
            {
                // The result owns the producer-state parts already started; dispose so
                // a partially built set does not leak.
                result.Dispose();
                throw;
            }
        }

        /// <summary>
        /// Issues describe-transactions and returns per-id descriptions together with the
        /// owning result. The keys are the distinct ids.
        /// </summary>
        internal (IReadOnlyDictionary<string, IKafkaFutureImpl<TransactionDescription>>, SafeAdminResultHandle)
            DescribeTransactions(IReadOnlyCollection<string> transactionalIds, DescribeTransactionsOptions options)
        {
            EnterUse();
            try
            {
                // The null check sits inside the try, so ExitUse still balances EnterUse when it
                // throws.
                if (transactionalIds == null) { throw new ArgumentNullException(nameof(transactionalIds)); }
                // Deduplication matters twice: the native request sees each id only once, and the
                // later Dictionary.Add in StartTransactionDescriptions would throw on a repeated
                // id.
                var ids = DistinctNames(transactionalIds, nameof(transactionalIds));

                // The options are passed as a factory together with their destroy delegate, while
                // the ids, the native admin call and the result destructor go in as separate
                // delegates.
                var result = CallWithGroupIds(ids,
                    () => NewDescribeTransactionsOptions(options),
                    s_destroyDescribeTransactionsOptions,
                    s_adminDescribeTransactionsWithOptions, s_destroyDescribeTransactionsResult);
                // No catch is needed here, because StartTransactionDescriptions disposes the
                // result itself if starting any future fails.
                return (StartTransactionDescriptions(result, ids), result);
            }
            finally
            {
                ExitUse();
            }
        }

        /// <summary>
        /// When options is null, options?.Setters is null as well. Build receives the create
        /// function, the managed options, the setter callback and the destroy function together.
        /// </summary>
        internal static nint NewDescribeTransactionsOptions(DescribeTransactionsOptions options) =>
            AdminOptionsMarshal.Build(s_newDescribeTransactionsOptions, options, options?.Setters,
                s_setDescribeTransactionsOption, s_destroyDescribeTransactionsOptions);

        internal static void FreeDescribeTransactionsOptions(nint native) =>
            AdminOptionsMarshal.Free(native, s_destroyDescribeTransactionsOptions);

        private static void SetDescribeTransactionsOption(nint native,
            DescribeTransactionsOptions options, string setter, ref nint outErr)
        {
            // TimeoutMs is the only setter name these options accept; any other name throws below.
            if (setter == "TimeoutMs")
            {
                NativeMethods.DescribeTransactionsOptionsSetTimeoutMs(native,
                    ToNativeTimeoutMs(options.TimeoutMs()), ref outErr);
                return;
            }
            throw new InvalidOperationException(
                "DescribeTransactionsOptions has no C setter for " + setter + ".");
        }

        /// <summary>
        /// The comparer is ordinal, so ids match by exact UTF-16 code units: "Tx" and "tx" become
        /// two separate keys.
        /// </summary>
        private Dictionary<string, IKafkaFutureImpl<TransactionDescription>> StartTransactionDescriptions(
            SafeAdminResultHandle result, List<string> transactionalIds)
        {
            try
            {
                var futures = new Dictionary<string, IKafkaFutureImpl<TransactionDescription>>(
                    transactionalIds.Count, StringComparer.Ordinal);
                foreach (var id in transactionalIds)
                {
                    nint owned;
                    // The UTF-8 copy of the id stays pinned only for the accessor call inside this
                    // using block. It is released before the future is started.
                    using (var pinned = Utf8Marshal.Pin(id))
                    {
                        owned = CallAccessor(result, s_describeTransactionsDescription, pinned.Pointer);
                    }
                    // Each description future owns its own native future handle and copies its
                    // value out through s_copyOutTransactionDescription.
                    futures.Add(id, NativeFutureSource<TransactionDescription>.Start(
                        SafeKafkaFutureHandle.Owned(owned), s_copyOutTransactionDescription, _flavour));
                }
                return futures;
            }
            catch
            {
                // Disposing the result also covers the futures already started in earlier loop
                // iterations before the exception is rethrown.
                result.Dispose();
                throw;
            }
        }

        // ---- AbortTransaction (spec input, per-id accessor result) ----------

        /// <summary>
        /// Issues abort-transaction and returns the unknown-means-success future plus the
        /// owning result. The native spec is built from the topic partition and two scalars,
        /// and destroyed once the request has been issued.
        /// </summary>
        internal (IKafkaFutureImpl<object>, SafeAdminResultHandle) AbortTransaction(AbortTransactionSpec spec,
            AbortTransactionOptions options)
        {
            EnterUse();
            try
            {
                // These three checks run in order from outermost to innermost, and each one
                // reports the failure against the parameter name "spec".
                if (spec == null) { throw new ArgumentNullException(nameof(spec)); }
                if (spec.TopicPartition() == null) { throw new ArgumentNullException(nameof(spec), "spec must not have a null TopicPartition"); }
                if (spec.TopicPartition().Topic() == null) { throw new ArgumentNullException(nameof(spec), "spec must not have a TopicPartition with a null topic"); }
                // Only the topic is a string that crosses to native code. The producer id and the
                // two epochs are plain scalars and need no check.
                NativeStrings.Validate(spec.TopicPartition().Topic(),
                    "An admin request string must not contain a NUL character: such a string cannot be passed to the native client unchanged.", "spec");
                // The native spec is created before the request and destroyed in the inner finally
                // block. This happens whether CallWithOptions returns or throws.
                nint nativeSpec = NewAbortTransactionSpec(spec);
                try
                {
                    // The lambda captures nativeSpec, so the spec must stay alive until
                    // CallWithOptions has made the native call. Unlike the group-id calls, the
                    // options pointer is built here and passed in already created.
                    var result = CallWithOptions(NewAbortTransactionOptions(options), s_destroyAbortTransactionOptions,
                        (admin, native, out err) => NativeMethods.AbortTransaction(admin, nativeSpec, native, out err),
                        s_destroyAbortTransactionResult);
                    // s_noValue supplies the value for the object future, since a successful abort
                    // carries no payload.
                    return (StartOwnedFuture(result, s_abortTransactionAll, s_noValue), result);
                }
                finally
                {
                    DestroyAbortTransactionSpec(nativeSpec);
                }
            }
            finally
            {
                ExitUse();
            }
        }

        internal static nint NewAbortTransactionSpec(AbortTransactionSpec spec)
        {
            // A temporary native topic partition is built from the spec's TopicPartition. It is
            // destroyed in the finally block on every path, including when ThrowIfFfiFailed
            // throws.
            nint tp = NewNativeTopicPartition(spec.TopicPartition());
            try
            {
                // The error slot starts at zero, and the native constructor fills it in only when
                // creation fails.
                nint err = IntPtr.Zero;
                nint native = NativeMethods.AbortTransactionSpecNew(tp, spec.ProducerId(),
                    spec.ProducerEpoch(), spec.CoordinatorEpoch(), ref err);
                // If the error slot was filled, this throws and the spec pointer is never returned
                // to the caller.
                KafkaException.ThrowIfFfiFailed(ref err);
                return native;
            }
            finally
            {
                DestroyTopicPartition(tp);
            }
        }

        internal static void DestroyAbortTransactionSpec(nint spec)
        {
            // A zero pointer is treated as nothing to destroy, so calling this with an unset spec
            // does nothing.
            if (spec == IntPtr.Zero) { return; }
            nint err = IntPtr.Zero;
            NativeMethods.AbortTransactionSpecDestroy(spec, ref err);
            // The destroy error goes to ReleaseError rather than to the throwing check used at
            // creation, so teardown in a finally block does not take that throwing path.
            ReleaseError(err);
        }

        internal static nint NewAbortTransactionOptions(AbortTransactionOptions options) =>
            AdminOptionsMarshal.Build(s_newAbortTransactionOptions, options, options?.Setters,
                s_setAbortTransactionOption, s_destroyAbortTransactionOptions);

        internal static void FreeAbortTransactionOptions(nint native) =>
            AdminOptionsMarshal.Free(native, s_destroyAbortTransactionOptions);

        private static void SetAbortTransactionOption(nint native, AbortTransactionOptions options,
            string setter, ref nint outErr)
        {
            if (setter == "TimeoutMs")
            {
                NativeMethods.AbortTransactionOptionsSetTimeoutMs(native,
                    ToNativeTimeoutMs(options.TimeoutMs()), ref outErr);
                return;
            }
            throw new InvalidOperationException(
                "AbortTransactionOptions has no C setter for " + setter + ".");
        }

        // ---- FenceProducers (combined producer-id + epoch) ------------------

        /// <summary>
        /// Issues fence-producers and returns a combined producer-id and epoch future per id,
        /// together with the owning result.
        /// </summary>
        internal (IReadOnlyDictionary<string, IKafkaFutureImpl<ProducerIdAndEpoch>>, SafeAdminResultHandle)
            FenceProducers(IReadOnlyCollection<string> transactionalIds, FenceProducersOptions options)
        {
            EnterUse();
            try
            {
                if (transactionalIds == null) { throw new ArgumentNullException(nameof(transactionalIds)); }
                // As in DescribeTransactions, the ids are deduplicated so that each one becomes
                // exactly one dictionary key and is sent only once.
                var ids = DistinctNames(transactionalIds, nameof(transactionalIds));

                var result = CallWithGroupIds(ids,
                    () => NewFenceProducersOptions(options),
                    s_destroyFenceProducersOptions,
                    s_adminFenceProducersWithOptions, s_destroyFenceProducersResult);
                // StartFencedProducers disposes the result on failure, so this method adds no
                // catch of its own.
                return (StartFencedProducers(result, ids), result);
            }
            finally
            {
                ExitUse();
            }
        }

        internal static nint NewFenceProducersOptions(FenceProducersOptions options) =>
            AdminOptionsMarshal.Build(s_newFenceProducersOptions, options, options?.Setters,
                s_setFenceProducersOption, s_destroyFenceProducersOptions);

        internal static void FreeFenceProducersOptions(nint native) =>
            AdminOptionsMarshal.Free(native, s_destroyFenceProducersOptions);

        /// <summary>
        /// Combines a producer id future and an epoch future into the surface
        /// ProducerIdAndEpoch, completed through a fresh future.
        /// </summary>
        internal static IKafkaFutureImpl<ProducerIdAndEpoch> CombineProducerIdAndEpoch(
            IKafkaFutureImpl<long> producerId, IKafkaFutureImpl<short> epoch, AdminFlavour flavour)
        {
            // The combined future is created with the same flavour as its two parents.
            var combined = NewFuture<ProducerIdAndEpoch>(flavour);
            // One listener on both parents: forward the first rejection, or resolve once
            // both parents have resolved.
            Action<IKafkaFutureImpl> bridge = _ =>
            {
                // The bridge runs once for each parent. Once the combined future has settled, a
                // later call returns at once. For example, if the epoch fails first, its error is
                // forwarded, and the producer-id callback that follows finds the combined future
                // settled and does nothing.
                if (combined.IsSettled) { return; }
                // The producer-id failure is checked first. If both parents have already failed
                // when the bridge runs, the producer-id error is the one that gets reported.
                if (producerId.IsSettled && producerId.Failure != null) { combined.CompleteWithError(producerId.Failure); return; }
                if (epoch.IsSettled && epoch.Failure != null) { combined.CompleteWithError(epoch.Failure); return; }
                // Completion needs both parents settled without failure. For example, if the
                // producer id resolves to 42 while the epoch is unsettled, nothing happens; when
                // the epoch later resolves to 3, the combined future completes with (42, 3).
                if (producerId.IsSettled && epoch.IsSettled)
                {
                    // Both parents are settled without failure at this point, so the default
                    // arguments to GetNowUnwrapped are not used as results.
                    combined.Complete(new ProducerIdAndEpoch(producerId.GetNowUnwrapped(default), epoch.GetNowUnwrapped(default)));
                }
            };
            // The same delegate is registered on both parents, so whichever parent settles last is
            // the one that completes the combined future.
            producerId.AddListener(bridge);
            epoch.AddListener(bridge);
            return combined;
        }

        private static void SetFenceProducersOption(nint native, FenceProducersOptions options,
            string setter, ref nint outErr)
        {
            if (setter == "TimeoutMs")
            {
                NativeMethods.FenceProducersOptionsSetTimeoutMs(native,
                    ToNativeTimeoutMs(options.TimeoutMs()), ref outErr);
                return;
            }
            throw new InvalidOperationException(
                "FenceProducersOptions has no C setter for " + setter + ".");
        }

        private Dictionary<string, IKafkaFutureImpl<ProducerIdAndEpoch>> StartFencedProducers(
            SafeAdminResultHandle result, List<string> transactionalIds)
        {
            try
            {
                var futures = new Dictionary<string, IKafkaFutureImpl<ProducerIdAndEpoch>>(
                    transactionalIds.Count, StringComparer.Ordinal);
                foreach (var id in transactionalIds)
                {
                    // One pinned UTF-8 copy of the id serves both accessor calls for that id and
                    // is released when the block ends.
                    using (var pinned = Utf8Marshal.Pin(id))
                    {
                        // The producer id and the epoch come from two separate native futures.
                        // Each one owns its handle and has its own copy-out function.
                        var producerId = NativeFutureSource<long>.Start(
                            SafeKafkaFutureHandle.Owned(CallAccessor(result, s_fenceProducersProducerId, pinned.Pointer)),
                            s_copyOutProducerId, _flavour);
                        // If this second accessor throws, the producer-id future started just
                        // before is covered by disposing the result in the catch block.
                        var epoch = NativeFutureSource<short>.Start(
                            SafeKafkaFutureHandle.Owned(CallAccessor(result, s_fenceProducersEpochId, pinned.Pointer)),
                            s_copyOutEpoch, _flavour);
                        // The dictionary stores only the combined future; the two parent futures
                        // are reachable only through its listener.
                        futures.Add(id, CombineProducerIdAndEpoch(producerId, epoch, _flavour));
                    }
                }
                return futures;
            }
            catch
            {
                result.Dispose();
                throw;
            }
        }

        // ---- ForceTerminateTransaction --------------------------------------

        /// <summary>
        /// Issues terminate-transaction and returns the unknown-means-success future plus the
        /// owning result.
        /// </summary>
        internal (IKafkaFutureImpl<object>, SafeAdminResultHandle) ForceTerminateTransaction(
            string transactionalId, TerminateTransactionOptions options)
        {
            EnterUse();
            try
            {
                // The null check comes before the NUL check, so a null id is reported as
                // ArgumentNullException.
                if (transactionalId == null) { throw new ArgumentNullException(nameof(transactionalId)); }
                NativeStrings.Validate(transactionalId,
                    "An admin request string must not contain a NUL character: such a string cannot be passed to the native client unchanged.", nameof(transactionalId));
                // The pin lives outside a using block because the lambda below captures it. It is
                // disposed in the finally block only after CallWithOptions has returned or thrown.
                var pinned = Utf8Marshal.Pin(transactionalId);
                try
                {
                    var result = CallWithOptions(NewTerminateTransactionOptions(options),
                        s_destroyTerminateTransactionOptions,
                        (admin, native, out err) => NativeMethods.TerminateTransaction(admin, pinned.Pointer, native, out err),
                        s_destroyTerminateTransactionResult);
                    // As with abort, the result accessor yields an object future whose value comes
                    // from s_noValue.
                    return (StartOwnedFuture(result, s_terminateTransactionResult, s_noValue), result);
                }
                finally
                {
                    pinned.Dispose();
                }
            }
            finally
            {
                ExitUse();
            }
        }

        internal static nint NewTerminateTransactionOptions(TerminateTransactionOptions options) =>
            AdminOptionsMarshal.Build(s_newTerminateTransactionOptions, options, options?.Setters,
                s_setTerminateTransactionOption, s_destroyTerminateTransactionOptions);

        internal static void FreeTerminateTransactionOptions(nint native) =>
            AdminOptionsMarshal.Free(native, s_destroyTerminateTransactionOptions);

        private static void SetTerminateTransactionOption(nint native, TerminateTransactionOptions options,
            string setter, ref nint outErr)
        {
            if (setter == "TimeoutMs")
            {
                NativeMethods.TerminateTransactionOptionsSetTimeoutMs(native,
                    ToNativeTimeoutMs(options.TimeoutMs()), ref outErr);
                return;
            }
            throw new InvalidOperationException(
                "TerminateTransactionOptions has no C setter for " + setter + ".");
        }

        // ---- ListTransactions (options-derived result) ----------------------

        /// <summary>
        /// Issues list-transactions and returns a future over the broker-id-keyed results
        /// plus the owning result. A defined filter state set is validated before crossing.
        /// </summary>
        internal (IKafkaFutureImpl<IReadOnlyDictionary<int, IKafkaFutureImpl<IReadOnlyCollection<TransactionListing>>>>,
            SafeAdminResultHandle) ListTransactions(ListTransactionsOptions options)
        {
            EnterUse();
            try
            {
                // A NUL inside the transactional-id pattern cannot be passed to the native
                // filter unchanged: reject it before the native call.
                NativeStrings.Validate(options?.FilteredTransactionalIdPattern(),
                    "An admin request string must not contain a NUL character: such a string cannot be passed to the native client unchanged.", "options");
                // The filter states are checked only when options exist. Each state passes through
                // TransactionMarshal.NameFromState, and any failure is reported against
                // ListTransactionsOptions.FilteredStates.
                if (options != null)
                {
                    RequireDefinedFilter<TransactionState>(options.FilteredStates(), Interop.TransactionMarshal.NameFromState,
                        nameof(ListTransactionsOptions), "FilteredStates");
                }
                // This request carries no ids: everything it sends comes from the options.
                var result = CallWithOptions(NewListTransactionsOptions(options),
                    s_destroyListTransactionsOptions, s_adminListTransactionsWithOptions,
                    s_destroyListTransactionsResult);
                // StartBrokerListings disposes the result if it fails, so no catch is needed here.
                return (StartBrokerListings(result), result);
            }
            finally
            {
                ExitUse();
            }
        }

        internal static nint NewListTransactionsOptions(ListTransactionsOptions options) =>
            AdminOptionsMarshal.Build(s_newListTransactionsOptions, options, options?.Setters,
                s_setListTransactionsOption, s_destroyListTransactionsOptions);

        internal static void FreeListTransactionsOptions(nint native) =>
            AdminOptionsMarshal.Free(native, s_destroyListTransactionsOptions);

        private static void SetListTransactionsOption(nint native, ListTransactionsOptions options,
            string setter, ref nint outErr)
        {
            // Some setter names differ from the option getters they read: "FilterStates" reads
            // FilteredStates, and "FilterOnDuration" reads FilteredDuration.
            switch (setter)
            {
                case "TimeoutMs":
                    NativeMethods.ListTransactionsOptionsSetTimeoutMs(native,
                        ToNativeTimeoutMs(options.TimeoutMs()), ref outErr);
                    break;
                case "FilterStates":
                    // The states become a native list built with the transaction-state singleton
                    // constructor and are then applied by the native filter-states setter.
                    SetSingletonList(native, options.FilteredStates(), s_transactionStateSingleton,
                        s_listTransactionsOptionsFilterStates, ref outErr);
                    break;
                case "FilterProducerIds":
                    SetFilteredProducerIds(native, options.FilteredProducerIds(), ref outErr);
                    break;
                case "FilterOnDuration":
                    // The duration is passed through as-is, without the ToNativeTimeoutMs
                    // conversion used for timeouts.
                    NativeMethods.ListTransactionsOptionsFilterOnDuration(native, options.FilteredDuration(), ref outErr);
                    break;
                case "FilterOnTransactionalIdPattern":
                    SetFilteredTransactionalIdPattern(native, options.FilteredTransactionalIdPattern(), ref outErr);
                    break;
                default:
                    throw new InvalidOperationException(
                        "ListTransactionsOptions has no C setter for " + setter + ".");
            }
        }

        private static void SetFilteredProducerIds(nint native, IReadOnlyCollection<long> producerIds, ref nint outErr)
        {
            // The ids are copied into an array first, so the native list can point into one
            // contiguous pinned buffer.
            var values = new long[producerIds.Count];
            int index = 0;
            foreach (long producerId in producerIds) { values[index++] = producerId; }

            var handle = System.Runtime.InteropServices.GCHandle.Alloc(values, System.Runtime.InteropServices.GCHandleType.Pinned);
            // The list starts at zero, so the finally block sees zero if NewList never returned.
            nint list = IntPtr.Zero;
            try
            {
                nint buffer = handle.AddrOfPinnedObject();
                var elements = new nint[values.Length];
                // Each element points to one slot in the pinned array, eight bytes apart. For
                // example, the ids {7, 9} give values [7, 9] and elements [buffer, buffer + 8],
                // while an empty collection gives no elements.
                for (int i = 0; i < values.Length; ++i) { elements[i] = IntPtr.Add(buffer, i * sizeof(long)); }
                list = NewList(elements);
                NativeMethods.ListTransactionsOptionsFilterProducerIds(native, list, ref outErr);
            }
            finally
            {
                // The list holds pointers into the pinned array, so it is destroyed before the pin
                // is freed.
                DestroyList(list);
                handle.Free();
            }
        }

        private static void SetFilteredTransactionalIdPattern(nint native, string pattern, ref nint outErr)
        {
            // A null pattern is sent as a zero pointer and is not pinned.
            if (pattern == null)
            {
                NativeMethods.ListTransactionsOptionsFilterOnTransactionalIdPattern(native, IntPtr.Zero, ref outErr);
                return;
            }
            using (var pinned = Utf8Marshal.Pin(pattern))
            {
                NativeMethods.ListTransactionsOptionsFilterOnTransactionalIdPattern(native, pinned.Pointer, ref outErr);
            }
        }

        private IKafkaFutureImpl<IReadOnlyDictionary<int, IKafkaFutureImpl<IReadOnlyCollection<TransactionListing>>>>
            StartBrokerListings(SafeAdminResultHandle result)
        {
            try
            {
                // A single accessor returns one native future handle for the whole broker-keyed
                // map. BrokerListings wraps that handle with the client's flavour.
                var futureSource = BrokerListings.Create(SafeKafkaFutureHandle.Owned(
                    CallAccessor(result, s_listTransactionsByBrokerId)), _flavour);
                // Issue is called on the source before its Future is handed to the caller.
                futureSource.Issue();
                return futureSource.Future;
            }
            catch
            {
                // The result owns the brokers acquired so far; dispose so a partially built
                // map does not leak.
                result.Dispose();
                throw;
            }
        }
    }
}
