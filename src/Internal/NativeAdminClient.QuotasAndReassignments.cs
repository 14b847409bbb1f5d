/*
 * Turns managed admin requests for client quotas, leader elections, partition reassignments and
 * SCRAM credential descriptions into native objects, submits them through CallWithOptions, and
 * wraps the returned SafeAdminResultHandle in futures. Each instance method runs between EnterUse
 * and ExitUse, checks its managed input for nulls, NUL characters or duplicates before any native
 * object is allocated, and collects every native input in arrays or lists. The inputs are
 * destroyed in a finally block once the native call has returned, and futures are started only
 * afterwards from the handle. Options objects are built through AdminOptionsMarshal.Build with a
 * per-request setter that switches on setter names and throws for any name it does not know. The
 * SCRAM describe returns only the handle, and the static DescribeUserScramCredentials* methods
 * start their futures from it later.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Confluent.Kafka.Admin;
using Confluent.Kafka.Common;
using Confluent.Kafka.Common.Errors;
using Confluent.Kafka.Common.Quota;
using Confluent.Kafka.Internal;
using Confluent.Kafka.Internal.Interop;

namespace Confluent.Kafka.Internal
{
    internal sealed partial class NativeAdminClient : IDisposable
    {
        // -- TopicPartition marshalling and disposal helpers -------------

        private static void MapPut(nint map, nint key, nint value)
        {
            // The native status slot starts at zero and is passed by reference; ThrowIfFfiFailed
            // turns a non-zero status into an exception, so a failed insert stops whichever
            // request map is being built.
            nint err = IntPtr.Zero;
            NativeMethods.MapPut(map, key, value, ref err);
            KafkaException.ThrowIfFfiFailed(ref err);
        }

        /// <summary>
        /// Builds a native topic-partition from the managed topic name and partition number; the
        /// caller owns the result and must release it with DestroyTopicPartition.
        /// </summary>
        private static nint NewNativeTopicPartition(TopicPartition partition)
        {
            nint creationError = IntPtr.Zero;
            nint native;
            // The UTF-8 topic is pinned only for the constructor call, so the native side gets a
            // stable pointer without the managed string being copied to unmanaged memory by hand.
            using (var topic = Utf8Marshal.Pin(partition.Topic()))
            {
                native = NativeMethods.TopicPartitionNew(
                    topic.Pointer,
                    partition.Partition(),
                    ref creationError);
            }
            // The status is checked after the using block, so the pin is already released when a
            // constructor failure is thrown.
            KafkaException.ThrowIfFfiFailed(ref creationError);
            return native;
        }

        private static void DestroyTopicPartition(nint partition)
        {
            // Zero is accepted and ignored so cleanup loops can pass every array slot, including
            // slots that were never filled because marshalling threw partway through.
            if (partition == IntPtr.Zero)
            {
                return;
            }

            nint err = IntPtr.Zero;
            NativeMethods.TopicPartitionDestroy(partition, ref err);
            // A destroy status goes to ReleaseError rather than ThrowIfFfiFailed, unlike the
            // constructors above, so a failing destroy does not raise from the finally blocks that
            // call it.
            ReleaseError(err);
        }

        private static void DestroyRecordsToDelete(nint records)
        {
            // Same zero-tolerant pattern as DestroyTopicPartition, so a records object that was
            // never created can be passed straight from a cleanup path.
            if (records == IntPtr.Zero)
            {
                return;
            }

            nint err = IntPtr.Zero;
            NativeMethods.RecordsToDeleteDestroy(records, ref err);
            ReleaseError(err);
        }

        internal static void DestroyOffsetSpec(nint spec)
        {
            // Zero is skipped, so callers holding an unfilled offset-spec slot can release it
            // unconditionally.
            if (spec == IntPtr.Zero)
            {
                return;
            }

            nint err = IntPtr.Zero;
            NativeMethods.OffsetSpecDestroy(spec, ref err);
            ReleaseError(err);
        }

        // -- DescribeClientQuotas ----------------------------------------

        /// <summary>
        ///     Submits a client-quota describe; the native filter is freed once
        ///     the call has been made.
        /// </summary>
        internal (
            IKafkaFutureImpl<IReadOnlyDictionary<ClientQuotaEntity, IReadOnlyDictionary<string, double>>> Future,
            SafeAdminResultHandle Handle) DescribeClientQuotas(
            ClientQuotaFilter filter,
            DescribeClientQuotasOptions options)
        {
            // EnterUse comes before every check, and the matching ExitUse sits in the outer
            // finally, so argument exceptions thrown below still leave the client's use count
            // balanced.
            EnterUse();
            try
            {
                if (filter == null)
                {
                    throw new ArgumentNullException(nameof(filter));
                }
                // Every entity type and match string is checked for NUL before the filter is
                // marshalled, so an invalid component fails with an argument error and nothing
                // native has been created yet.
                foreach (ClientQuotaFilterComponent component in filter.Components())
                {
                    Interop.NativeStrings.Validate(component.EntityType(),
                        "An admin request string must not contain a NUL character: such a string cannot be passed to the native client unchanged.",
                        nameof(filter));
                    Interop.NativeStrings.Validate(component.Match(),
                        "An admin request string must not contain a NUL character: such a string cannot be passed to the native client unchanged.",
                        nameof(filter));
                }

                // Starting at zero gives the finally block a defined value to pass to
                // DestroyFilter if NewFilter itself throws.
                nint nativeFilter = IntPtr.Zero;
                SafeAdminResultHandle handle;
                try
                {
                    nativeFilter = ClientQuotaMarshal.NewFilter(filter);
                    // The lambda captures nativeFilter, so the native describe call reads the
                    // filter while it is still alive; the filter is destroyed only after
                    // CallWithOptions returns or throws.
                    handle = CallWithOptions(NewDescribeClientQuotasOptions(options),
                        s_destroyDescribeClientQuotasOptions,
                        (admin, native, out err) =>
                            NativeMethods.DescribeClientQuotas(admin, nativeFilter, native, out err),
                        s_destroyDescribeClientQuotasResult);
                }
                finally
                {
                    // The call only borrowed the filter; it is freed here.
                    ClientQuotaMarshal.DestroyFilter(nativeFilter);
                }

                // The future is started from the handle alone, after the filter has been freed,
                // and both are returned so the caller keeps the handle alongside the future.
                var future = StartBorrowedFuture<IReadOnlyDictionary<ClientQuotaEntity, IReadOnlyDictionary<string, double>>>(
                    handle,
                    s_describeClientQuotasEntities,
                    s_copyOutQuotaEntities);
                return (future, handle);
            }
            finally
            {
                ExitUse();
            }
        }

        /// <summary>
        ///     Marshals a <c>DescribeClientQuotasOptions</c>; the null options is
        ///     the C defaults.
        /// </summary>
        internal static nint NewDescribeClientQuotasOptions(DescribeClientQuotasOptions options)
        {
            // For null options, options?.Setters is also null, so Build receives no setters to
            // apply.
            return AdminOptionsMarshal.Build(s_newDescribeClientQuotasOptions, options,
                options?.Setters, SetDescribeClientQuotasOption, s_destroyDescribeClientQuotasOptions);
        }

        internal static void FreeDescribeClientQuotasOptions(nint native)
        {
            AdminOptionsMarshal.Free(native, s_destroyDescribeClientQuotasOptions);
        }

        private static void SetDescribeClientQuotasOption(
            nint native, DescribeClientQuotasOptions options, string setter, ref nint outErr)
        {
            // Dispatches on the setter name recorded by the options object; each known name
            // forwards the matching managed value to its native setter, and the status slot is
            // passed through by reference.
            switch (setter)
            {
                case "TimeoutMs":
                    NativeMethods.DescribeClientQuotasOptionsSetTimeoutMs(
                        native, ToNativeTimeoutMs(options.TimeoutMs()), ref outErr);
                    break;
                default:
                    // A name with no case here, such as a setter added to the managed options
                    // without a native counterpart, stops the request with an
                    // InvalidOperationException.
                    throw new InvalidOperationException(
                        "DescribeClientQuotasOptions has no C setter for " + setter + ".");
            }
        }

        // -- AlterClientQuotas -------------------------------------------

        /// <summary>
        ///     Validates the alterations and copies them into a new list.
        /// </summary>
        internal static List<ClientQuotaAlteration> RequestedAlterations(
            IEnumerable<ClientQuotaAlteration> entries, string parameterName)
        {
            // Copies into a list so the caller's sequence is enumerated once; the native
            // marshalling in AlterClientQuotas then walks this list by index.
            var valid = new List<ClientQuotaAlteration>();
            foreach (ClientQuotaAlteration alteration in entries)
            {
                // A null element stops validation at that point with an ArgumentNullException
                // naming the caller's parameter; elements already checked are discarded with the
                // list.
                if (alteration == null)
                {
                    throw new ArgumentNullException(parameterName, parameterName + " must not contain null");
                }
                foreach (KeyValuePair<string, string> entry in alteration.Entity().Entries())
                {
                    Interop.NativeStrings.Validate(entry.Key,
                        "An admin request string must not contain a NUL character: such a string cannot be passed to the native client unchanged.",
                        parameterName);
                    Interop.NativeStrings.Validate(entry.Value,
                        "An admin request string must not contain a NUL character: such a string cannot be passed to the native client unchanged.",
                        parameterName);
                }
                // Only op keys are string-checked here; entity keys and values were checked in the
                // loop above.
                foreach (ClientQuotaAlteration.Op op in alteration.Ops())
                {
                    Interop.NativeStrings.Validate(op.Key(),
                        "An admin request string must not contain a NUL character: such a string cannot be passed to the native client unchanged.",
                        parameterName);
                }
                // Alterations are kept in enumeration order and no de-duplication is done, so two
                // alterations for the same entity are both sent; an empty input yields an empty
                // list.
                valid.Add(alteration);
            }
            return valid;
        }

        /// <summary>
        ///     Submits an alter-client-quotas call, with one future per entity.
        /// </summary>
        internal (
            IReadOnlyDictionary<ClientQuotaEntity, IKafkaFutureImpl<object>> Futures,
            SafeAdminResultHandle Handle) AlterClientQuotas(
            IEnumerable<ClientQuotaAlteration> entries,
            AlterClientQuotasOptions options)
        {
            EnterUse();
            try
            {
                if (entries == null)
                {
                    throw new ArgumentNullException(nameof(entries));
                }
                List<ClientQuotaAlteration> valid = RequestedAlterations(entries, nameof(entries));
                // The array is sized from the validated list with every slot zero, so if
                // NewAlteration throws at index i the slots after i remain zero when the finally
                // loop walks them.
                nint[] natives = new nint[valid.Count];
                nint list = IntPtr.Zero;
                SafeAdminResultHandle handle;
                try
                {
                    for (int i = 0; i < natives.Length; i++)
                    {
                        natives[i] = ClientQuotaMarshal.NewAlteration(valid[i]);
                    }
                    // The native list is built only after every alteration exists, from the same
                    // array the finally block later walks.
                    list = NewList(natives);
                    handle = CallWithOptions(NewAlterClientQuotasOptions(options),
                        s_destroyAlterClientQuotasOptions,
                        (admin, native, out err) => NativeMethods.AlterClientQuotas(admin, list, native, out err),
                        s_destroyAlterClientQuotasResult);
                }
                finally
                {
                    // Cleanup runs whether CallWithOptions succeeded or not: the list is destroyed
                    // first, then each alteration the array holds.
                    DestroyList(list);
                    foreach (nint alteration in natives)
                    {
                        ClientQuotaMarshal.DestroyAlteration(alteration);
                    }
                }

                // One future per entity is created from the result handle; entities are matched
                // with ClientQuotaEntity's default equality, and s_noValue is passed as the value
                // for each per-entity future.
                var futures = StartMapFutures<ClientQuotaEntity, object>(
                    handle,
                    s_alterClientQuotasValues,
                    s_quotaEntityKey,
                    EqualityComparer<ClientQuotaEntity>.Default,
                    s_noValue);
                return (futures, handle);
            }
            finally
            {
                ExitUse();
            }
        }

        /// <summary>
        ///     Marshals an <c>AlterClientQuotasOptions</c>; the null options is
        ///     the C defaults.
        /// </summary>
        internal static nint NewAlterClientQuotasOptions(AlterClientQuotasOptions options)
        {
            return AdminOptionsMarshal.Build(s_newAlterClientQuotasOptions, options,
                options?.Setters, SetAlterClientQuotasOption, s_destroyAlterClientQuotasOptions);
        }

        internal static void FreeAlterClientQuotasOptions(nint native)
        {
            AdminOptionsMarshal.Free(native, s_destroyAlterClientQuotasOptions);
        }

        private static void SetAlterClientQuotasOption(
            nint native, AlterClientQuotasOptions options, string setter, ref nint outErr)
        {
            switch (setter)
            {
                case "TimeoutMs":
                    NativeMethods.AlterClientQuotasOptionsSetTimeoutMs(
                        native, ToNativeTimeoutMs(options.TimeoutMs()), ref outErr);
                    break;
                case "ValidateOnly":
                    // The managed bool is sent as a signed byte, 1 for true and 0 for false.
                    NativeMethods.AlterClientQuotasOptionsSetValidateOnly(
                        native, (sbyte)(options.ValidateOnly() ? 1 : 0), ref outErr);
                    break;
                default:
                    throw new InvalidOperationException(
                        "AlterClientQuotasOptions has no C setter for " + setter + ".");
            }
        }

        // -- ElectLeaders --------------------------------------------------

        internal (
            IKafkaFutureImpl<IReadOnlyDictionary<TopicPartition, Exception>> Future,
            SafeAdminResultHandle Handle) ElectLeaders(
            ElectionType electionType,
            IReadOnlyCollection<TopicPartition> partitions,
            ElectLeadersOptions options)
        {
            EnterUse();
            try
            {
                // RequireDefined rejects undefined enum values before anything is marshalled; the
                // accepted value is then mapped to its native election type.
                nint native = NativeElectionType(ElectionTypeMethods.RequireDefined(electionType));
                nint[] partitionNatives;
                // This call sits outside the inner try because NewElectionPartitions frees its own
                // partial work when it throws; once it returns, the finally below owns the list
                // and partitions.
                nint list = NewElectionPartitions(partitions, out partitionNatives);
                SafeAdminResultHandle handle;
                try
                {
                    handle = CallWithOptions(NewElectLeadersOptions(options),
                        s_destroyElectLeadersOptions,
                        (admin, opts, out err) => NativeMethods.ElectLeaders(admin, native, list, opts, out err),
                        s_destroyElectLeadersResult);
                }
                finally
                {
                    // List and partitions are released whether or not the native call succeeded,
                    // before the future is started.
                    FreeElectionPartitions(list, partitionNatives);
                }

                // The returned future yields a map from each partition to its exception, read from
                // the handle through s_electLeadersPartitions and copied out with
                // s_copyOutElectionPartitions.
                var future = StartOwnedFuture<IReadOnlyDictionary<TopicPartition, Exception>>(
                    handle, s_electLeadersPartitions, s_copyOutElectionPartitions);
                return (future, handle);
            }
            finally
            {
                ExitUse();
            }
        }

        internal static nint NativeElectionType(ElectionType electionType)
        {
            nint err = IntPtr.Zero;
            // PREFERRED selects the preferred election; every other value, which after
            // RequireDefined is any other defined election type, selects unclean.
            nint native = electionType == ElectionType.PREFERRED
                ? NativeMethods.ElectionTypePreferred(ref err)
                : NativeMethods.ElectionTypeUnclean(ref err);
            KafkaException.ThrowIfFfiFailed(ref err);
            return native;
        }

        /// <summary>
        ///     Validates the election partitions and marshals them onto a list.
        /// </summary>
        internal static nint NewElectionPartitions(
            IReadOnlyCollection<TopicPartition> partitions, out nint[] natives)
        {
            // DistinctPartitions runs even for a null collection, so its checks apply first and
            // its count sizes the natives array.
            var distinct = DistinctPartitions(partitions, nameof(partitions));
            // natives is assigned before the null branch so the out parameter is always set and
            // FreeElectionPartitions can walk it on every path.
            natives = new nint[distinct.Count];

            // A null collection is "all partitions" (absent on the wire); an
            // empty one is a real empty request (present but empty).
            if (partitions == null)
            {
                return IntPtr.Zero;
            }

            // If marshalling fails partway, the catch frees what exists and rethrows: with three
            // distinct partitions and a failure on the second, slot 0 is destroyed and slots 1 and
            // 2 are zero and skipped.
            try
            {
                for (int i = 0; i < distinct.Count; i++)
                {
                    natives[i] = NewNativeTopicPartition(distinct[i]);
                }
                return NewList(natives);
            }
            catch
            {
                // Zero is passed for the list because either NewList was never reached or it was
                // the step that threw.
                FreeElectionPartitions(IntPtr.Zero, natives);
                throw;
            }
        }

        internal static void FreeElectionPartitions(nint list, nint[] natives)
        {
            // The list is destroyed before the partitions it was built from; zero partition slots
            // are skipped by DestroyTopicPartition.
            DestroyList(list);
            foreach (nint native in natives)
            {
                DestroyTopicPartition(native);
            }
        }

        internal static nint NewElectLeadersOptions(ElectLeadersOptions options)
        {
            return AdminOptionsMarshal.Build(s_newElectLeadersOptions, options, options?.Setters,
                SetElectLeadersOption, s_destroyElectLeadersOptions);
        }

        internal static void FreeElectLeadersOptions(nint native)
        {
            AdminOptionsMarshal.Free(native, s_destroyElectLeadersOptions);
        }

        private static void SetElectLeadersOption(
            nint native, ElectLeadersOptions options, string setter, ref nint outErr)
        {
            switch (setter)
            {
                case "TimeoutMs":
                    NativeMethods.ElectLeadersOptionsSetTimeoutMs(
                        native, ToNativeTimeoutMs(options.TimeoutMs()), ref outErr);
                    break;
                default:
                    throw new InvalidOperationException(
                        "ElectLeadersOptions has no C setter for " + setter + ".");
            }
        }

        // -- AlterPartitionReassignments -----------------------------------

        /// <summary>
        ///     Submits an alter-partition-reassignments call, with one future per
        ///     partition.
        /// </summary>
        internal (
            IReadOnlyDictionary<TopicPartition, IKafkaFutureImpl<object>> Futures,
            SafeAdminResultHandle Handle) AlterPartitionReassignments(
            IReadOnlyDictionary<TopicPartition, NewPartitionReassignment> reassignments,
            AlterPartitionReassignmentsOptions options)
        {
            EnterUse();
            try
            {
                if (reassignments == null)
                {
                    throw new ArgumentNullException(nameof(reassignments));
                }

                // partitions and targets are filled together so index i in both always refers to
                // the same dictionary entry.
                var partitions = new List<TopicPartition>(reassignments.Count);
                var targets = new List<NewPartitionReassignment>(reassignments.Count);
                var seen = new HashSet<TopicPartition>();
                foreach (KeyValuePair<TopicPartition, NewPartitionReassignment> entry in reassignments)
                {
                    // A null key or a key with a null topic is rejected before any native object
                    // is created, with a message naming the parameter.
                    if (entry.Key == null)
                    {
                        throw new ArgumentNullException(
                            nameof(reassignments),
                            nameof(reassignments) + " must not contain a null key");
                    }
                    if (entry.Key.Topic() == null)
                    {
                        throw new ArgumentNullException(
                            nameof(reassignments),
                            nameof(reassignments) + " must not contain a TopicPartition with a null topic");
                    }
                    Interop.NativeStrings.Validate(entry.Key.Topic(),
                        "An admin request string must not contain a NUL character: such a string cannot be passed to the native client unchanged.",
                        nameof(reassignments));
                    // seen uses TopicPartition's default equality. Two keys that the dictionary's
                    // own comparer keeps apart but that compare equal here are sent once, with the
                    // first value in enumeration order. partitions and targets stay index-aligned.
                    if (seen.Add(entry.Key))
                    {
                        partitions.Add(entry.Key);
                        targets.Add(entry.Value);
                    }
                }

                // Both arrays start with all slots zero; slots past a failure point, and the
                // reassignment slot of a null target, stay zero for the finally block.
                var topicPartitionNatives = new nint[partitions.Count];
                var reassignmentNatives = new nint[partitions.Count];
                nint map = IntPtr.Zero;
                SafeAdminResultHandle handle;
                try
                {
                    // The map is created first so that any later failure still has a map handle
                    // for DestroyMap.
                    map = NewMap();
                    for (int i = 0; i < partitions.Count; i++)
                    {
                        topicPartitionNatives[i] = NewNativeTopicPartition(partitions[i]);
                        NewPartitionReassignment target = targets[i];
                        // A null target is allowed: no native reassignment is built and the map
                        // receives a zero pointer as that partition's value.
                        if (target != null)
                        {
                            reassignmentNatives[i] = NewNativePartitionReassignment(target);
                        }
                        // Each pair is inserted as soon as it is built; MapPut throws on a native
                        // error, leaving already-built entries for the finally block to release.
                        MapPut(map, topicPartitionNatives[i], reassignmentNatives[i]);
                    }
                    handle = CallWithOptions(NewAlterPartitionReassignmentsOptions(options),
                        s_destroyAlterPartitionReassignmentsOptions,
                        (admin, native, out err) =>
                            NativeMethods.AlterPartitionReassignments(admin, map, native, out err),
                        s_destroyAlterPartitionReassignmentsResult);
                }
                finally
                {
                    // The map is destroyed before the topic-partitions and reassignments it was
                    // filled with; all three are released on success and failure alike.
                    DestroyMap(map);
                    foreach (nint native in topicPartitionNatives)
                    {
                        DestroyTopicPartition(native);
                    }
                    foreach (nint native in reassignmentNatives)
                    {
                        DestroyNewPartitionReassignment(native);
                    }
                }

                // Per-partition futures are keyed with TopicPartition's default equality, the same
                // equality that collapsed duplicate keys above.
                var futures = StartMapFutures<TopicPartition, object>(
                    handle,
                    s_alterPartitionReassignmentsValues,
                    s_topicPartitionKey,
                    EqualityComparer<TopicPartition>.Default,
                    s_noValue);
                return (futures, handle);
            }
            finally
            {
                ExitUse();
            }
        }

        internal static nint NewAlterPartitionReassignmentsOptions(AlterPartitionReassignmentsOptions options)
        {
            return AdminOptionsMarshal.Build(s_newAlterPartitionReassignmentsOptions, options,
                options?.Setters, SetAlterPartitionReassignmentsOption, s_destroyAlterPartitionReassignmentsOptions);
        }

        internal static void FreeAlterPartitionReassignmentsOptions(nint native)
        {
            AdminOptionsMarshal.Free(native, s_destroyAlterPartitionReassignmentsOptions);
        }

        private static void SetAlterPartitionReassignmentsOption(
            nint native, AlterPartitionReassignmentsOptions options, string setter, ref nint outErr)
        {
            switch (setter)
            {
                case "TimeoutMs":
                    NativeMethods.AlterPartitionReassignmentsOptionsSetTimeoutMs(
                        native, ToNativeTimeoutMs(options.TimeoutMs()), ref outErr);
                    break;
                case "AllowReplicationFactorChange":
                    // The replication-factor flag is sent as a signed byte, 1 for true and 0 for
                    // false.
                    NativeMethods.AlterPartitionReassignmentsOptionsSetAllowReplicationFactorChange(
                        native, (sbyte)(options.AllowReplicationFactorChange() ? 1 : 0), ref outErr);
                    break;
                default:
                    throw new InvalidOperationException(
                        "AlterPartitionReassignmentsOptions has no C setter for " + setter + ".");
            }
        }

        /// <summary>
        ///     Marshals a new target, with its replica list pointing into a pinned
        ///     copy of the managed replicas.
        /// </summary>
        private static nint NewNativePartitionReassignment(NewPartitionReassignment target)
        {
            // The replicas are copied into a plain int array so that a single contiguous buffer
            // can be pinned.
            var replicas = target.TargetReplicas();
            var buffer = new int[replicas.Count];
            for (int i = 0; i < buffer.Length; i++)
            {
                buffer[i] = replicas[i];
            }

            // The C reads the replicas during the call; the pin spans it.
            var pin = GCHandle.Alloc(buffer, GCHandleType.Pinned);
            nint list = IntPtr.Zero;
            try
            {
                nint start = pin.AddrOfPinnedObject();
                nint[] slots = new nint[buffer.Length];
                for (int i = 0; i < buffer.Length; i++)
                {
                    // Each slot points at one element of the pinned buffer: with the buffer
                    // starting at address S, the third replica is at S + 2 * 4 = S + 8.
                    slots[i] = IntPtr.Add(start, i * sizeof(int));
                }
                // An empty replica list gives an empty buffer and an empty native list, which is
                // still passed to the constructor.
                list = NewList(slots);
                nint err = IntPtr.Zero;
                nint native = NativeMethods.NewPartitionReassignmentNew(list, ref err);
                // The status is checked inside the try, so the list and pin are released in the
                // finally even when the constructor fails.
                KafkaException.ThrowIfFfiFailed(ref err);
                return native;
            }
            finally
            {
                DestroyList(list);
                pin.Free();
            }
        }

        /// <summary>
        /// Zero is skipped, which covers both unfilled slots and the slots of null targets in
        /// AlterPartitionReassignments.
        /// </summary>
        private static void DestroyNewPartitionReassignment(nint reassignment)
        {
            if (reassignment == IntPtr.Zero)
            {
                return;
            }

            nint err = IntPtr.Zero;
            NativeMethods.NewPartitionReassignmentDestroy(reassignment, ref err);
            ReleaseError(err);
        }

        // -- ListPartitionReassignments ------------------------------------

        internal (
            IKafkaFutureImpl<IReadOnlyDictionary<TopicPartition, PartitionReassignment>> Future,
            SafeAdminResultHandle Handle) ListPartitionReassignments(
            IReadOnlyCollection<TopicPartition> partitions,
            ListPartitionReassignmentsOptions options)
        {
            EnterUse();
            try
            {
                // DistinctPartitions is called before the null branch, so its checks run for every
                // input and its count sizes the native array.
                var distinct = DistinctPartitions(partitions, nameof(partitions));
                var partitionNatives = new nint[distinct.Count];
                nint list = IntPtr.Zero;
                SafeAdminResultHandle handle;
                try
                {
                    // A null collection sends a zero list and builds no topic-partitions; a
                    // non-null collection, even an empty one, sends a real list of its distinct
                    // partitions.
                    if (partitions == null)
                    {
                        handle = CallWithOptions(NewListPartitionReassignmentsOptions(options),
                            s_destroyListPartitionReassignmentsOptions,
                            (admin, native, out err) =>
                                NativeMethods.ListPartitionReassignments(admin, IntPtr.Zero, native, out err),
                            s_destroyListPartitionReassignmentsResult);
                    }
                    else
                    {
                        for (int i = 0; i < distinct.Count; i++)
                        {
                            partitionNatives[i] = NewNativeTopicPartition(distinct[i]);
                        }
                        // The lambda captures list, so the native call sees the completed list
                        // that the finally block destroys afterwards.
                        list = NewList(partitionNatives);
                        handle = CallWithOptions(NewListPartitionReassignmentsOptions(options),
                            s_destroyListPartitionReassignmentsOptions,
                            (admin, native, out err) =>
                                NativeMethods.ListPartitionReassignments(admin, list, native, out err),
                            s_destroyListPartitionReassignmentsResult);
                    }
                }
                finally
                {
                    // In the null branch list stays zero and no topic-partition was created, so
                    // this cleanup is the same on both paths.
                    DestroyList(list);
                    foreach (nint native in partitionNatives)
                    {
                        DestroyTopicPartition(native);
                    }
                }

                // The future reads the listed reassignments from the handle and copies them into a
                // dictionary keyed by TopicPartition.
                var future = StartOwnedFuture<IReadOnlyDictionary<TopicPartition, PartitionReassignment>>(
                    handle,
                    s_listPartitionReassignmentsReassignments,
                    s_copyOutReassignments);
                return (future, handle);
            }
            finally
            {
                ExitUse();
            }
        }

        internal static nint NewListPartitionReassignmentsOptions(ListPartitionReassignmentsOptions options)
        {
            return AdminOptionsMarshal.Build(s_newListPartitionReassignmentsOptions, options,
                options?.Setters, SetListPartitionReassignmentsOption, s_destroyListPartitionReassignmentsOptions);
        }

        internal static void FreeListPartitionReassignmentsOptions(nint native)
        {
            AdminOptionsMarshal.Free(native, s_destroyListPartitionReassignmentsOptions);
        }

        private static void SetListPartitionReassignmentsOption(
            nint native, ListPartitionReassignmentsOptions options, string setter, ref nint outErr)
        {
            switch (setter)
            {
                case "TimeoutMs":
                    NativeMethods.ListPartitionReassignmentsOptionsSetTimeoutMs(
                        native, ToNativeTimeoutMs(options.TimeoutMs()), ref outErr);
                    break;
                default:
                    throw new InvalidOperationException(
                        "ListPartitionReassignmentsOptions has no C setter for " + setter + ".");
            }
        }

        // -- DescribeUserScramCredentials ------------------------------------

        /// <summary>
        ///     Submits a SCRAM credentials describe; with no requested users the
        ///     native list is null.
        /// </summary>
        internal SafeAdminResultHandle DescribeUserScramCredentials(
            IReadOnlyCollection<string> users,
            DescribeUserScramCredentialsOptions options)
        {
            EnterUse();
            try
            {
                // RequestedScramUsers may return null, which this method treats as sending no user
                // list at all.
                var distinct = RequestedScramUsers(users);
                // Capacity is the number of distinct users, or 0 when there are none.
                var pins = new List<Utf8Marshal.PinnedUtf8String>(distinct?.Count ?? 0);
                nint list = IntPtr.Zero;
                try
                {
                    if (distinct != null)
                    {
                        var names = new nint[distinct.Count];
                        for (int i = 0; i < names.Length; i++)
                        {
                            Utf8Marshal.PinnedUtf8String pin;
                            pin = Utf8Marshal.Pin(distinct[i]);
                            // Each pin is recorded as soon as it exists, so if pinning a later
                            // name throws, the finally block still releases every earlier pin.
                            pins.Add(pin);
                            names[i] = pin.Pointer;
                        }
                        list = NewList(names);
                    }
                    // The handle is returned from inside the try; the finally block then destroys
                    // the list and releases the pinned names after the native call has read them.
                    return CallWithOptions(NewDescribeUserScramCredentialsOptions(options),
                        s_destroyDescribeUserScramCredentialsOptions,
                        (admin, native, out err) => NativeMethods.DescribeUserScramCredentials(
                            admin, list, native, out err),
                        s_destroyDescribeUserScramCredentialsResult);
                }
                finally
                {
                    DestroyList(list);
                    ReleasePins(pins);
                }
            }
            finally
            {
                ExitUse();
            }
        }

        internal static IKafkaFutureImpl<IReadOnlyDictionary<string, UserScramCredentialsDescription>>
            DescribeUserScramCredentialsAll(SafeAdminResultHandle result, AdminFlavour flavour)
        {
            // Starts a future over the whole result, copying every described user into a
            // dictionary keyed by user name.
            return StartResultFuture<IReadOnlyDictionary<string, UserScramCredentialsDescription>>(result,
                s_describeUserScramCredentialsAll, s_copyOutScramDescriptions, flavour);
        }

        internal static IKafkaFutureImpl<IReadOnlyList<string>> DescribeUserScramCredentialsUsers(
            SafeAdminResultHandle result, AdminFlavour flavour)
        {
            // Starts a future over the result that yields the list of user names it contains.
            return StartResultFuture<IReadOnlyList<string>>(result,
                s_describeUserScramCredentialsUsers, s_copyOutScramUsers, flavour);
        }

        internal static IKafkaFutureImpl<UserScramCredentialsDescription> DescribeUserScramCredentialsDescription(
            SafeAdminResultHandle result, string userName, AdminFlavour flavour)
        {
            // A null user has no matching info: resolve the users query and
            // map each outcome, so every flavour gets its typed error and a
            // lookup failure is that call's error.
            if (userName == null)
            {
                return NoSuchNullUser(DescribeUserScramCredentialsUsers(result, flavour), flavour);
            }

            // The name stays pinned only until StartResultFuture returns, so the captured pointer
            // is valid only while that call runs.
            using (var user = Utf8Marshal.Pin(userName))
            {
                nint pointer = user.Pointer;
                return StartResultFuture<UserScramCredentialsDescription>(result,
                    (nint res, out nint err) =>
                        s_describeUserScramCredentialsDescription(res, pointer, out err),
                    s_copyOutScramDescription, flavour);
            }
        }

        /// <summary>
        ///     The named-user lookup's null-user resolution: the flavour's
        ///     "No such user: null" missing-info error, or the users query's own
        ///     error when that failed.
        /// </summary>
        internal static IKafkaFutureImpl<UserScramCredentialsDescription> NoSuchNullUser(
            IKafkaFutureImpl response, AdminFlavour flavour)
        {
            IKafkaFutureImpl<UserScramCredentialsDescription> missing =
                NewFuture<UserScramCredentialsDescription>(flavour);
            // The listener ignores any successful value: the returned future always fails, either
            // with the users query's own failure or with a ResourceNotFoundException for the null
            // user.
            response.AddListener(done =>
            {
                missing.CompleteWithError(
                    done.Failure ?? new ResourceNotFoundException("No such user: null"));
            });
            return missing;
        }

        internal static nint NewDescribeUserScramCredentialsOptions(
            DescribeUserScramCredentialsOptions options)
        {
            return AdminOptionsMarshal.Build(s_newDescribeUserScramCredentialsOptions, options,
                options?.Setters, SetDescribeUserScramCredentialsOption,
                s_destroyDescribeUserScramCredentialsOptions);
        }

        internal static void FreeDescribeUserScramCredentialsOptions(nint native)
        {
            AdminOptionsMarshal.Free(native, s_destroyDescribeUserScramCredentialsOptions);
        }

        private static void SetDescribeUserScramCredentialsOption(
            nint native, DescribeUserScramCredentialsOptions options, string setter, ref nint outErr)
        {
            switch (setter)
            {
                case "TimeoutMs":
                    // Same name dispatch as the other options setters: only TimeoutMs is mapped,
                    // and any other name throws.
                    NativeMethods.DescribeUserScramCredentialsOptionsSetTimeoutMs(
                        native, ToNativeTimeoutMs(options.TimeoutMs()), ref outErr);
                    break;
                default:
                    throw new InvalidOperationException(
                        "DescribeUserScramCredentialsOptions has no C setter for " + setter + ".");
            }
        }
    }
}
