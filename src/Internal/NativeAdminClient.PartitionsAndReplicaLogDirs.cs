/*
 * Turns five partition-level admin requests into native calls and returns per-key futures together
 * with the native result handle: replica log-dir moves and lookups, partition creation, record
 * deletion and offset listing. Each request method checks its input and keeps only the first of
 * any keys its set treats as equal. It then marshals keys and values into a native map or list and
 * calls the native function through CallWithOptions, using an options handle built from the
 * options' recorded setters. Every temporary native object is freed in a finally block once the
 * call returns or throws. The result handle is then split into futures keyed by the caller's own
 * objects.
 */
#pragma warning disable CA1416
using System;
using System.Collections.Generic;
using Confluent.Kafka.Admin;
using Confluent.Kafka.Common;
using Confluent.Kafka.Internal.Interop;

namespace Confluent.Kafka.Internal
{
    internal sealed unsafe partial class NativeAdminClient : IDisposable
    {
        /// <summary>
        ///     Map of LogDir of replicas to their corresponding future objects.
        /// </summary>
        internal (IReadOnlyDictionary<TopicPartitionReplica, IKafkaFutureImpl<object>> AlterReplicaLogDirsFutures, SafeAdminResultHandle Operation) AlterReplicaLogDirs(
            IReadOnlyDictionary<TopicPartitionReplica, string> replicaAssignment,
            AlterReplicaLogDirsOptions options)
        {
            // Paired with ExitUse in the outer finally, so every return and every throw below,
            // including the argument checks, passes through ExitUse.
            EnterUse();
            try
            {
                // A null dictionary is rejected before any native object exists, so nothing needs
                // freeing on this path.
                if (replicaAssignment == null)
                    throw new ArgumentNullException(nameof(replicaAssignment));

                // replicas and logDirs are parallel lists: index i of one always belongs with
                // index i of the other, and the native loop below relies on that pairing.
                var replicas = new List<TopicPartitionReplica>(replicaAssignment.Count);
                var logDirs = new List<string>(replicaAssignment.Count);
                // Any later key equal to an earlier one under the default equality of
                // TopicPartitionReplica is skipped, so the first entry met in enumeration wins.
                var seen = new HashSet<TopicPartitionReplica>();
                foreach (KeyValuePair<TopicPartitionReplica, string> entry in replicaAssignment)
                {
                    if (entry.Key == null)
                        throw new ArgumentNullException(nameof(replicaAssignment), "replicaAssignment must not contain null");
                    NativeStrings.Validate(entry.Key.Topic(), "An admin request string must not contain a NUL character: such a string cannot be passed to the native client unchanged.", nameof(replicaAssignment));
                    if (entry.Value == null)
                        throw new ArgumentNullException(nameof(replicaAssignment), "replicaAssignment must not contain null");
                    NativeStrings.Validate(entry.Value, "An admin request string must not contain a NUL character: such a string cannot be passed to the native client unchanged.", nameof(replicaAssignment));
                    if (seen.Add(entry.Key))
                    {
                        replicas.Add(entry.Key);
                        logDirs.Add(entry.Value);
                    }
                }

                // The pinned log-directory paths, which the native map holds as its values.
                var pinnedLogDirs = new List<Utf8Marshal.PinnedUtf8String>(logDirs.Count);
                // If an earlier step throws, slots not yet filled are still zero when the finally
                // passes every slot to DestroyReplica.
                var nativeReplicas = new IntPtr[replicas.Count];
                IntPtr nativeMap = IntPtr.Zero;
                SafeAdminResultHandle operation;
                try
                {
                    // Inside the try so that a throw from NewMap, NewReplica, Pin or MapPut still
                    // reaches the cleanup; nativeMap stays zero if NewMap itself fails.
                    nativeMap = NewMap();
                    for (int i = 0; i < replicas.Count; i++)
                    {
                        // The native replica is created and stored before its path is pinned, so
                        // if Pin throws, this replica is already in nativeReplicas and gets
                        // destroyed.
                        nativeReplicas[i] = LogDirMarshal.NewReplica(replicas[i]);
                        Utf8Marshal.PinnedUtf8String pinnedLogDir = Utf8Marshal.Pin(logDirs[i]);
                        pinnedLogDirs.Add(pinnedLogDir);
                        // The map stores the raw replica handle as key and the pinned path's
                        // pointer as value; both stay alive until the finally runs after the
                        // native call.
                        MapPut(nativeMap, nativeReplicas[i], pinnedLogDir.Pointer);
                    }
                    // The options handle is built while evaluating the arguments, so a failure
                    // while applying setters throws before CallWithOptions is entered; the lambda
                    // reads nativeMap only after the map is fully filled.
                    operation = CallWithOptions(
                        NewAlterReplicaLogDirsOptions(options),
                        s_destroyAlterReplicaLogDirsOptions,
                        (admin, opts, out err) => Interop.NativeMethods.AlterReplicaLogDirs(admin, nativeMap, opts, out err),
                        s_destroyAlterReplicaLogDirsResult);
                }
                finally
                {
                    // The map is destroyed before the replicas and pins it refers to are released,
                    // and this block runs whether CallWithOptions succeeded or threw.
                    DestroyMap(nativeMap);
                    foreach (IntPtr replica in nativeReplicas)
                        LogDirMarshal.DestroyReplica(replica);
                    ReleasePins(pinnedLogDirs);
                }
                // Futures are built only from the returned result handle after the request's
                // native inputs are freed, and each is keyed by the caller's TopicPartitionReplica
                // under default equality.
                return (StartMapFutures(
                        operation,
                        s_alterReplicaLogDirsValues,
                        s_replicaKey,
                        EqualityComparer<TopicPartitionReplica>.Default,
                        s_noValue), operation);
            }
            finally
            {
                // Runs on every exit path, including the ArgumentNullException thrown above.
                ExitUse();
            }
        }

        /// <summary>
        /// A null options passes null setters along through the null-conditional, and each recorded
        /// setter name is applied through SetAlterReplicaLogDirsOption.
        /// </summary>
        internal static IntPtr NewAlterReplicaLogDirsOptions(AlterReplicaLogDirsOptions options) =>
            AdminOptionsMarshal.Build(
                s_newAlterReplicaLogDirsOptions, options, options?.Setters,
                SetAlterReplicaLogDirsOption, s_destroyAlterReplicaLogDirsOptions);

        internal static void FreeAlterReplicaLogDirsOptions(IntPtr native)
        {
            // Uses the same destroy delegate that Build is given, so both paths free an options
            // handle the same way.
            AdminOptionsMarshal.Free(native, s_destroyAlterReplicaLogDirsOptions);
        }

        private static void SetAlterReplicaLogDirsOption(IntPtr native, AlterReplicaLogDirsOptions options, string setter, ref IntPtr outErr)
        {
            // TimeoutMs is the only setter name handled; any other recorded name throws
            // InvalidOperationException rather than being ignored.
            if (setter == "TimeoutMs")
            {
                // The timeout goes through ToNativeTimeoutMs before it is set, and a native
                // failure is written to outErr rather than thrown here.
                Interop.NativeMethods.AlterReplicaLogDirsOptionsSetTimeoutMs(native, ToNativeTimeoutMs(options.TimeoutMs()), ref outErr);
                return;
            }
            throw new InvalidOperationException("AlterReplicaLogDirsOptions has no C setter for " + setter + ".");
        }

        /// <summary>
        ///     Map of Replica to their corresponding future objects.
        /// </summary>
        internal (IReadOnlyDictionary<TopicPartitionReplica, IKafkaFutureImpl<DescribeReplicaLogDirsResult.ReplicaLogDirInfo>> DescribeReplicaLogDirsFutures, SafeAdminResultHandle Operation) DescribeReplicaLogDirs(
            IReadOnlyCollection<TopicPartitionReplica> replicas,
            DescribeReplicaLogDirsOptions options)
        {
            EnterUse();
            try
            {
                if (replicas == null)
                    throw new ArgumentNullException(nameof(replicas));

                // Duplicates are removed with a HashSet, so a collection listing the same replica
                // twice sends it once and gets one future for it.
                var distinctReplicas = new List<TopicPartitionReplica>(replicas.Count);
                var seen = new HashSet<TopicPartitionReplica>();
                foreach (TopicPartitionReplica replica in replicas)
                {
                    if (replica == null)
                        throw new ArgumentNullException(nameof(replicas), "replicas must not contain null");
                    // Only the topic is a string here, so it is the only part checked for NUL
                    // characters.
                    NativeStrings.Validate(replica.Topic(), "An admin request string must not contain a NUL character: such a string cannot be passed to the native client unchanged.", nameof(replicas));
                    if (seen.Add(replica))
                        distinctReplicas.Add(replica);
                }

                // One slot per distinct replica; slots not reached because NewReplica threw stay
                // zero when the finally runs.
                var natives = new IntPtr[distinctReplicas.Count];
                IntPtr nativeList = IntPtr.Zero;
                SafeAdminResultHandle operation;
                try
                {
                    for (int i = 0; i < distinctReplicas.Count; i++)
                        natives[i] = LogDirMarshal.NewReplica(distinctReplicas[i]);
                    // The list is built only after all replicas exist; if any NewReplica fails
                    // first, nativeList is still zero during cleanup.
                    nativeList = NewList(natives);
                    operation = CallWithOptions(
                        NewDescribeReplicaLogDirsOptions(options),
                        s_destroyDescribeReplicaLogDirsOptions,
                        (admin, opts, out err) => Interop.NativeMethods.DescribeReplicaLogDirs(admin, nativeList, opts, out err),
                        s_destroyDescribeReplicaLogDirsResult);
                }
                finally
                {
                    // The list and the replica handles are freed once the native call has returned
                    // or thrown, before any future is created.
                    DestroyList(nativeList);
                    foreach (IntPtr native in natives)
                        LogDirMarshal.DestroyReplica(native);
                }
                // s_copyOutReplicaLogDirInfo is the copier for each ReplicaLogDirInfo value, where
                // the alter request passes s_noValue for its object futures.
                return (StartMapFutures(
                        operation,
                        s_describeReplicaLogDirsValues,
                        s_replicaKey,
                        EqualityComparer<TopicPartitionReplica>.Default,
                        s_copyOutReplicaLogDirInfo), operation);
            }
            finally
            {
                ExitUse();
            }
        }

        internal static IntPtr NewDescribeReplicaLogDirsOptions(DescribeReplicaLogDirsOptions options) =>
            AdminOptionsMarshal.Build(
                s_newDescribeReplicaLogDirsOptions, options, options?.Setters,
                SetDescribeReplicaLogDirsOption, s_destroyDescribeReplicaLogDirsOptions);

        internal static void FreeDescribeReplicaLogDirsOptions(IntPtr native)
        {
            AdminOptionsMarshal.Free(native, s_destroyDescribeReplicaLogDirsOptions);
        }

        private static void SetDescribeReplicaLogDirsOption(IntPtr native, DescribeReplicaLogDirsOptions options, string setter, ref IntPtr outErr)
        {
            // As with AlterReplicaLogDirs, TimeoutMs is the single supported setter name.
            if (setter == "TimeoutMs")
            {
                Interop.NativeMethods.DescribeReplicaLogDirsOptionsSetTimeoutMs(native, ToNativeTimeoutMs(options.TimeoutMs()), ref outErr);
                return;
            }
            throw new InvalidOperationException("DescribeReplicaLogDirsOptions has no C setter for " + setter + ".");
        }

        /// <summary>
        ///     Map of topic name to pending completion.
        /// </summary>
        internal (IReadOnlyDictionary<string, IKafkaFutureImpl<object>> CreatePartitionsFutures, SafeAdminResultHandle Operation) CreatePartitions(
            IReadOnlyDictionary<string, NewPartitions> newPartitions,
            CreatePartitionsOptions options)
        {
            EnterUse();
            try
            {
                if (newPartitions == null)
                    throw new ArgumentNullException(nameof(newPartitions));

                // Unpack the dictionary into per-topic topics and spec vectors.
                var topics = new List<string>(newPartitions.Count);
                var specs = new List<NewPartitions>(newPartitions.Count);
                // Topic names are compared ordinally, the same comparer later given to
                // StartMapFutures, so a topic seen here as a duplicate is also one key there.
                var seenTopics = new HashSet<string>(StringComparer.Ordinal);
                foreach (KeyValuePair<string, NewPartitions> entry in newPartitions)
                {
                    if (entry.Key == null)
                        throw new ArgumentNullException(nameof(newPartitions), "newPartitions must not contain null");
                    // Here the key itself is the topic string, so the null check above also covers
                    // a null topic.
                    NativeStrings.Validate(entry.Key, "An admin request string must not contain a NUL character: such a string cannot be passed to the native client unchanged.", nameof(newPartitions));
                    if (entry.Value == null)
                        throw new ArgumentNullException(nameof(newPartitions), "newPartitions must not contain null");
                    if (seenTopics.Add(entry.Key))
                    {
                        topics.Add(entry.Key);
                        specs.Add(entry.Value);
                    }
                }

                // The topics and specs arrays themselves.
                var pinnedTopics = new List<Utf8Marshal.PinnedUtf8String>(topics.Count);
                // The loop below walks nativeSpecs.Length, which equals topics.Count because the
                // two lists are filled together.
                var nativeSpecs = new IntPtr[specs.Count];
                IntPtr nativeMap = IntPtr.Zero;
                SafeAdminResultHandle operation;
                try
                {
                    nativeMap = NewMap();
                    for (int i = 0; i < nativeSpecs.Length; i++)
                    {
                        // The topic is pinned and recorded before the spec is built, so if
                        // NewPartitionsMarshal.Build throws, the pin is still released in the
                        // finally.
                        Utf8Marshal.PinnedUtf8String pinnedTopic = Utf8Marshal.Pin(topics[i]);
                        pinnedTopics.Add(pinnedTopic);
                        nativeSpecs[i] = NewPartitionsMarshal.Build(specs[i]);
                        // The pinned topic pointer is the map key and the native spec the value,
                        // the reverse of the log-dir map where the path was the value.
                        MapPut(nativeMap, pinnedTopic.Pointer, nativeSpecs[i]);
                    }
                    operation = CallWithOptions(
                        NewCreatePartitionsOptions(options),
                        s_destroyCreatePartitionsOptions,
                        (admin, opts, out err) => Interop.NativeMethods.CreatePartitions(admin, nativeMap, opts, out err),
                        s_destroyCreatePartitionsResult);
                }
                finally
                {
                    // Same cleanup order as AlterReplicaLogDirs: map first, then the specs, then
                    // the topic pins.
                    DestroyMap(nativeMap);
                    foreach (IntPtr spec in nativeSpecs)
                        NewPartitionsMarshal.Destroy(spec);
                    ReleasePins(pinnedTopics);
                }
                return (StartMapFutures(
                        operation,
                        s_createPartitionsValues,
                        s_stringKey,
                        StringComparer.Ordinal,
                        s_noValue), operation);
            }
            finally
            {
                ExitUse();
            }
        }

        internal static IntPtr NewCreatePartitionsOptions(CreatePartitionsOptions options) =>
            AdminOptionsMarshal.Build(
                s_newCreatePartitionsOptions, options, options?.Setters,
                SetCreatePartitionsOption, s_destroyCreatePartitionsOptions);

        internal static void FreeCreatePartitionsOptions(IntPtr native)
        {
            AdminOptionsMarshal.Free(native, s_destroyCreatePartitionsOptions);
        }

        /// <summary>
        /// Setter names are matched exactly, including case, by the switch.
        /// </summary>
        private static void SetCreatePartitionsOption(IntPtr native, CreatePartitionsOptions options, string setter, ref IntPtr outErr)
        {
            switch (setter)
            {
                case "TimeoutMs":
                    Interop.NativeMethods.CreatePartitionsOptionsSetTimeoutMs(native, ToNativeTimeoutMs(options.TimeoutMs()), ref outErr);
                    return;
                case "ValidateOnly":
                    // Booleans go across as sbyte, 1 for true and 0 for false; for example
                    // ValidateOnly() returning true sends 1.
                    Interop.NativeMethods.CreatePartitionsOptionsSetValidateOnly(native, options.ValidateOnly() ? (sbyte)1 : (sbyte)0, ref outErr);
                    return;
                case "RetryOnQuotaViolation":
                    Interop.NativeMethods.CreatePartitionsOptionsSetRetryOnQuotaViolation(native, options.ShouldRetryOnQuotaViolation() ? (sbyte)1 : (sbyte)0, ref outErr);
                    return;
            }
            // Reached only for a setter name no case above matched.
            throw new InvalidOperationException("CreatePartitionsOptions has no C setter for " + setter + ".");
        }

        /// <summary>
        ///     Map from topic partition to future which indicates completion
        ///     of the operation.
        /// </summary>
        internal (IReadOnlyDictionary<TopicPartition, IKafkaFutureImpl<DeletedRecords>> DeleteRecordsFutures, SafeAdminResultHandle Operation) DeleteRecords(
            IReadOnlyDictionary<TopicPartition, RecordsToDelete> recordsToDelete,
            DeleteRecordsOptions options)
        {
            EnterUse();
            try
            {
                if (recordsToDelete == null)
                    throw new ArgumentNullException(nameof(recordsToDelete));

                var keys = new List<TopicPartition>(recordsToDelete.Count);
                var beforeOffsets = new List<long>(recordsToDelete.Count);
                var seen = new HashSet<TopicPartition>();
                foreach (KeyValuePair<TopicPartition, RecordsToDelete> entry in recordsToDelete)
                {
                    if (entry.Key == null)
                        throw new ArgumentNullException(nameof(recordsToDelete), "recordsToDelete must not contain null");
                    // A TopicPartition can carry a null topic, which is rejected separately from a
                    // null key so the message names the actual problem.
                    if (entry.Key.Topic() == null)
                        throw new ArgumentNullException(nameof(recordsToDelete), "recordsToDelete must not contain a TopicPartition with a null topic");
                    NativeStrings.Validate(entry.Key.Topic(), "An admin request string must not contain a NUL character: such a string cannot be passed to the native client unchanged.", nameof(recordsToDelete));
                    if (entry.Value == null)
                        throw new ArgumentNullException(nameof(recordsToDelete), "recordsToDelete must not contain null");
                    if (seen.Add(entry.Key))
                    {
                        keys.Add(entry.Key);
                        // Only the before-offset is kept from each RecordsToDelete, so the native
                        // handle is built from a plain long.
                        beforeOffsets.Add(entry.Value.BeforeOffset());
                    }
                }

                // Both arrays are parallel to keys and walked in full during cleanup, with zero in
                // any slot not yet filled.
                var partitions = new IntPtr[keys.Count];
                var recordsToDeleteHandles = new IntPtr[keys.Count];
                IntPtr nativeMap = IntPtr.Zero;
                SafeAdminResultHandle operation;
                try
                {
                    nativeMap = NewMap();
                    for (int i = 0; i < keys.Count; i++)
                    {
                        partitions[i] = NewNativeTopicPartition(keys[i]);
                        IntPtr innerErr = IntPtr.Zero;
                        // A fresh error slot is used for each handle, and ThrowIfFfiFailed throws
                        // straight away on failure, before the handle is put in the map.
                        recordsToDeleteHandles[i] = Interop.NativeMethods.RecordsToDeleteWithOffset(beforeOffsets[i], ref innerErr);
                        Common.KafkaException.ThrowIfFfiFailed(ref innerErr);
                        MapPut(nativeMap, partitions[i], recordsToDeleteHandles[i]);
                    }
                    operation = CallWithOptions(
                        NewDeleteRecordsOptions(options),
                        s_destroyDeleteRecordsOptions,
                        (admin, opts, out err) => Interop.NativeMethods.DeleteRecords(admin, nativeMap, opts, out err),
                        s_destroyDeleteRecordsResult);
                }
                finally
                {
                    DestroyMap(nativeMap);
                    // For a throw at index 2 of 5, slots 0 and 1 hold both handles, slot 2 holds
                    // its partition and whatever the failed call returned, and slots 3 and 4 are
                    // zero.
                    for (int i = 0; i < keys.Count; i++)
                    {
                        DestroyTopicPartition(partitions[i]);
                        DestroyRecordsToDelete(recordsToDeleteHandles[i]);
                    }
                }
                return (StartMapFutures(
                        operation,
                        s_deleteRecordsLowWatermarks,
                        s_topicPartitionKey,
                        EqualityComparer<TopicPartition>.Default,
                        s_copyOutDeletedRecords), operation);
            }
            finally
            {
                ExitUse();
            }
        }

        internal static IntPtr NewDeleteRecordsOptions(DeleteRecordsOptions options) =>
            AdminOptionsMarshal.Build(
                s_newDeleteRecordsOptions, options, options?.Setters,
                SetDeleteRecordsOption, s_destroyDeleteRecordsOptions);

        internal static void FreeDeleteRecordsOptions(IntPtr native)
        {
            AdminOptionsMarshal.Free(native, s_destroyDeleteRecordsOptions);
        }

        private static void SetDeleteRecordsOption(IntPtr native, DeleteRecordsOptions options, string setter, ref IntPtr outErr)
        {
            if (setter == "TimeoutMs")
            {
                Interop.NativeMethods.DeleteRecordsOptionsSetTimeoutMs(native, ToNativeTimeoutMs(options.TimeoutMs()), ref outErr);
                return;
            }
            throw new InvalidOperationException("DeleteRecordsOptions has no C setter for " + setter + ".");
        }

        internal static DeletedRecords CopyOutDeletedRecords(IntPtr deletedRecords)
        {
            IntPtr err = IntPtr.Zero;
            // The low watermark is read through its own error slot and checked before the
            // DeletedRecords is built, so a failed read throws instead of yielding an offset.
            long lowWatermark = Interop.NativeMethods.DeletedRecordsLowWatermark(deletedRecords, ref err);
            Common.KafkaException.ThrowIfFfiFailed(ref err);
            return new DeletedRecords(lowWatermark);
        }

        /// <summary>
        ///     List offsets API: for each of the specified partitions, get the
        ///     offset corresponding to ... (determined by the OffsetSpec passed).
        /// </summary>
        internal (IReadOnlyDictionary<TopicPartition, IKafkaFutureImpl<ListOffsetsResult.ListOffsetsResultInfo>> ListOffsetsFutures, SafeAdminResultHandle Operation) ListOffsets(
            IReadOnlyDictionary<TopicPartition, OffsetSpec> topicPartitionOffsets,
            ListOffsetsOptions options)
        {
            EnterUse();
            try
            {
                if (topicPartitionOffsets == null)
                    throw new ArgumentNullException(nameof(topicPartitionOffsets));

                // The isolation level is checked before any native work, so an undefined enum
                // value fails here rather than while the options are applied.
                if (options != null)
                    IsolationLevelMethods.RequireDefined(options.IsolationLevel());

                var keys = new List<TopicPartition>(topicPartitionOffsets.Count);
                var specs = new List<OffsetSpec>(topicPartitionOffsets.Count);
                var seen = new HashSet<TopicPartition>();
                // entry.Value is not checked, so a null OffsetSpec is accepted and, in
                // NativeOffsetSpec, falls through to the latest-offset spec.
                foreach (KeyValuePair<TopicPartition, OffsetSpec> entry in topicPartitionOffsets)
                {
                    if (entry.Key == null)
                        throw new ArgumentNullException(nameof(topicPartitionOffsets), "topicPartitionOffsets must not contain null");
                    if (entry.Key.Topic() == null)
                        throw new ArgumentNullException(nameof(topicPartitionOffsets), "topicPartitionOffsets must not contain a TopicPartition with a null topic");
                    NativeStrings.Validate(entry.Key.Topic(), "An admin request string must not contain a NUL character: such a string cannot be passed to the native client unchanged.", nameof(topicPartitionOffsets));
                    if (seen.Add(entry.Key))
                    {
                        keys.Add(entry.Key);
                        specs.Add(entry.Value);
                    }
                }

                // offsetSpecs holds only the handles this method owns: the timestamp specs, with
                // zero for every other kind.
                var partitions = new IntPtr[keys.Count];
                var offsetSpecs = new IntPtr[keys.Count];
                IntPtr nativeMap = IntPtr.Zero;
                try
                {
                    nativeMap = NewMap();
                    for (int i = 0; i < keys.Count; i++)
                    {
                        partitions[i] = NewNativeTopicPartition(keys[i]);
                        // The returned handle goes into the map, while owned receives the one to
                        // destroy; for a TimestampSpec both are the same pointer, for other kinds
                        // owned stays zero.
                        IntPtr spec = NativeOffsetSpec(specs[i], out offsetSpecs[i]);
                        MapPut(nativeMap, partitions[i], spec);
                    }
                    SafeAdminResultHandle operation = CallWithOptions(
                        NewListOffsetsOptions(options),
                        s_destroyListOffsetsOptions,
                        (admin, opts, out err) => Interop.NativeMethods.ListOffsets(admin, nativeMap, opts, out err),
                        s_destroyListOffsetsResult);
                    // The return sits inside the try so the native partition handles are still
                    // alive while StartPartitionResults looks each one up on the result; the
                    // finally frees them only afterwards.
                    return (StartPartitionResults(operation, keys, partitions), operation);
                }
                finally
                {
                    // Runs after StartPartitionResults returns or throws, freeing the map, every
                    // partition and every owned offset spec.
                    DestroyMap(nativeMap);
                    for (int i = 0; i < keys.Count; i++)
                    {
                        DestroyTopicPartition(partitions[i]);
                        DestroyOffsetSpec(offsetSpecs[i]);
                    }
                }
            }
            finally
            {
                ExitUse();
            }
        }

        internal static IntPtr NewListOffsetsOptions(ListOffsetsOptions options)
        {
            // A recorded IsolationLevel is applied by its setter, like TimeoutMs.
            return AdminOptionsMarshal.Build(
                s_newListOffsetsOptions,
                options, options?.Setters, SetListOffsetsOption, s_destroyListOffsetsOptions);
        }

        internal static void FreeListOffsetsOptions(IntPtr native)
        {
            AdminOptionsMarshal.Free(native, s_destroyListOffsetsOptions);
        }

        private static void SetListOffsetsOption(IntPtr native, ListOffsetsOptions options, string setter, ref IntPtr outErr)
        {
            switch (setter)
            {
                case "TimeoutMs":
                    Interop.NativeMethods.ListOffsetsOptionsSetTimeoutMs(native, ToNativeTimeoutMs(options.TimeoutMs()), ref outErr);
                    return;
                case "IsolationLevel":
                    // The enum is turned into a native isolation-level handle first, which throws
                    // if the native call reports an error.
                    Interop.NativeMethods.ListOffsetsOptionsSetIsolationLevel(native, NativeIsolationLevel(options.IsolationLevel()), ref outErr);
                    return;
            }
            throw new InvalidOperationException("ListOffsetsOptions has no C setter for " + setter + ".");
        }

        private static IntPtr NativeIsolationLevel(IsolationLevel isolationLevel)
        {
            IntPtr err = IntPtr.Zero;
            // Only READ_COMMITTED maps to the committed handle; every other value maps to the
            // uncommitted one, and ListOffsets rejects undefined values before options reach this
            // point.
            IntPtr level = isolationLevel == IsolationLevel.READ_COMMITTED
                ? Interop.NativeMethods.IsolationLevelReadCommitted(ref err)
                : Interop.NativeMethods.IsolationLevelReadUncommitted(ref err);
            Common.KafkaException.ThrowIfFfiFailed(ref err);
            return level;
        }

        /// <summary>
        ///     Builds the native spec for an offset, returning the native handle to pass to ListOffsets.
        ///     The handle the caller must destroy is returned in owned, or zero if there is none.
        /// </summary>
        internal static IntPtr NativeOffsetSpec(OffsetSpec spec, out IntPtr owned)
        {
            // owned is cleared first so it is zero on every path, including when ThrowIfFfiFailed
            // throws below.
            owned = IntPtr.Zero;
            IntPtr err = IntPtr.Zero;
            IntPtr nativeSpec;
            // Specs are matched by type in this order; any other type, or null, falls through to
            // the latest-offset spec.
            if (spec is OffsetSpec.EarliestSpec)
                nativeSpec = Interop.NativeMethods.OffsetSpecEarliest(ref err);
            else if (spec is OffsetSpec.MaxTimestampSpec)
                nativeSpec = Interop.NativeMethods.OffsetSpecMaxTimestamp(ref err);
            else if (spec is OffsetSpec.EarliestLocalSpec)
                nativeSpec = Interop.NativeMethods.OffsetSpecEarliestLocal(ref err);
            else if (spec is OffsetSpec.LatestTieredSpec)
                nativeSpec = Interop.NativeMethods.OffsetSpecLatestTiered(ref err);
            else if (spec is OffsetSpec.EarliestPendingUploadSpec)
                nativeSpec = Interop.NativeMethods.OffsetSpecEarliestPendingUpload(ref err);
            else if (spec is OffsetSpec.TimestampSpec timestampSpec)
                nativeSpec = Interop.NativeMethods.OffsetSpecForTimestamp(timestampSpec.Timestamp, ref err);
            else
                nativeSpec = Interop.NativeMethods.OffsetSpecLatest(ref err);
            // The error is checked once for whichever constructor ran, before owned is set, so a
            // failed timestamp spec never reports an owned handle.
            Common.KafkaException.ThrowIfFfiFailed(ref err);
            // Only the timestamp spec yields an owned handle.
            if (spec is OffsetSpec.TimestampSpec)
                owned = nativeSpec;
            return nativeSpec;
        }

        // Builds a pending future for each partition, keyed by the caller's partitions;
        // the result is disposed if this fails.
        private Dictionary<TopicPartition, IKafkaFutureImpl<ListOffsetsResult.ListOffsetsResultInfo>> StartPartitionResults(
            SafeAdminResultHandle result, List<TopicPartition> keys, IntPtr[] partitions)
        {
            try
            {
                var futures = new Dictionary<TopicPartition, IKafkaFutureImpl<ListOffsetsResult.ListOffsetsResultInfo>>(keys.Count);
                for (int i = 0; i < keys.Count; i++)
                {
                    // partitions[i] is the native handle of keys[i], so each future is fetched
                    // with the partition the request was built from and stored under the caller's
                    // key.
                    IntPtr future = CallAccessor(result, s_listOffsetsPartitionResult, partitions[i]);
                    // keys holds no duplicates under the default equality this dictionary also
                    // uses, so Add never meets a repeated key.
                    futures.Add(keys[i], NativeFutureSource<ListOffsetsResult.ListOffsetsResultInfo>.Start(
                        SafeKafkaFutureHandle.Owned(future), s_copyOutListOffsetsResultInfo, _flavour));
                }
                return futures;
            }
            catch
            {
                // The result handle is disposed before rethrowing, since on this path the caller
                // never receives it.
                result.Dispose();
                throw;
            }
        }

        //
        // Shared helpers.
        //

        private static IntPtr NewMap()
        {
            // Throws through ThrowIfFfiFailed if the native call reports an error, so callers get
            // either a map handle or an exception.
            IntPtr err = IntPtr.Zero;
            IntPtr map = Interop.NativeMethods.MapNew(ref err);
            Common.KafkaException.ThrowIfFfiFailed(ref err);
            return map;
        }
    }
}
#pragma warning restore CA1416
