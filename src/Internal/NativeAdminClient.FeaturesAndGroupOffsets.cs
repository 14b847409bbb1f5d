/*
 * Turns admin requests for cluster features and consumer-group offsets into native calls, and
 * turns the native results into futures. Each request method brackets its work with EnterUse and
 * ExitUse and checks every argument in managed code before it allocates anything native. It then
 * builds native keys, maps or lists and runs the call through CallWithOptions with a newly built
 * option set. Temporary native objects and UTF-8 pins are destroyed in finally or using blocks.
 * The list calls return the result handle together with futures started from it, while the alter
 * and delete calls return only the handle. Option sets come from AdminOptionsMarshal.Build, with
 * one switch per options type mapping each setter name to its native setter.
 */
using System;
using System.Collections.Generic;
using Confluent.Kafka.Admin;
using Confluent.Kafka.Common;
using Confluent.Kafka.Consumer;
using Confluent.Kafka.Internal.Interop;

namespace Confluent.Kafka.Internal
{
    /// <summary>
    /// The calls and values that belong to the feature APIs and offset-based operations, and their
    /// option sets.
    /// </summary>
    internal sealed partial class NativeAdminClient
    {
        #region Feature APIs

        /// <summary>
        /// The native <c>UpdateFeatures</c> call, plus one future per requested feature.
        /// </summary>
        internal (IReadOnlyDictionary<string, IKafkaFutureImpl<object>> Futures, SafeAdminResultHandle Result)
            UpdateFeatures(IReadOnlyDictionary<string, FeatureUpdate> featureUpdates, UpdateFeaturesOptions options)
        {
            // EnterUse is paired with the ExitUse in the outer finally, so every exit path
            // releases the use, including a validation throw.
            EnterUse();
            try
            {
                // All checks run before the first native allocation, so a bad argument throws
                // while there is nothing to free. Each entry is checked in this order: null key,
                // NUL in the key, null value, repeated key.
                if (featureUpdates == null)
                    throw new ArgumentNullException(nameof(featureUpdates));
                // features and updates are parallel lists. Index i of one belongs with index i of
                // the other, and the native loop below relies on that pairing.
                var features = new List<string>(featureUpdates.Count);
                var updates = new List<FeatureUpdate>(featureUpdates.Count);
                // Uses ordinal comparison, the same comparer the futures are keyed with later. A
                // key seen twice under this comparison throws ArgumentException, even if the
                // source dictionary's own comparer let both entries in.
                var seen = new HashSet<string>(StringComparer.Ordinal);
                foreach (var entry in featureUpdates)
                {
                    // A null feature name throws IllegalArgumentException, while a null value
                    // further down throws ArgumentNullException.
                    if (entry.Key == null)
                        throw new IllegalArgumentException("Provided feature can not be empty.");
                    NativeStrings.Validate(entry.Key,
                        "An admin request string must not contain a NUL character: such a string cannot be passed to the native client unchanged.",
                        nameof(featureUpdates));
                    if (entry.Value == null)
                        throw new ArgumentNullException(nameof(featureUpdates), "featureUpdates must not contain null");
                    if (!seen.Add(entry.Key))
                        throw new ArgumentException(
                            "The feature updates contain the feature '" + entry.Key + "' more than once.",
                            nameof(featureUpdates));
                    features.Add(entry.Key);
                    updates.Add(entry.Value);
                }

                var keys = new List<Utf8Marshal.PinnedUtf8String>(features.Count);
                // Entries stay IntPtr.Zero until they are built. If NewFeatureUpdate throws
                // partway, the finally loop passes those zeros to DestroyFeatureUpdate, which
                // skips them.
                var nativeUpdates = new IntPtr[updates.Count];
                SafeAdminResultHandle result;
                // map starts at zero, so the finally block has a defined value to pass even when
                // NewMap itself throws.
                var map = IntPtr.Zero;
                try
                {
                    map = NewMap();
                    for (int i = 0; i < nativeUpdates.Length; i++)
                    {
                        // The pin is added to keys as soon as it is made. ReleasePins therefore
                        // frees it even if building the update or inserting it into the map throws
                        // next.
                        var key = Utf8Marshal.Pin(features[i]);
                        keys.Add(key);
                        nativeUpdates[i] = NewFeatureUpdate(updates[i]);
                        // The map holds the pinned key pointer and the native update, so both must
                        // outlive the native call. They are freed only in the finally below.
                        MapPut(map, key.Pointer, nativeUpdates[i]);
                    }

                    // The lambda captures map. CallWithOptions supplies the client pointer, the
                    // options pointer and the error out-parameter.
                    RpcWithOptions rpc = (clientPtr, optionsPtr, out err) =>
                        NativeMethods.UpdateFeatures(clientPtr, map, optionsPtr, out err);
                    result = CallWithOptions(
                        NewUpdateFeaturesOptions(options), s_destroyUpdateFeaturesOptions,
                        rpc, s_destroyUpdateFeaturesResult);
                }
                finally
                {
                    // The map is destroyed first, then the updates and pins its entries point to.
                    // This cleanup runs whether or not the call succeeded.
                    DestroyMap(map);
                    foreach (var u in nativeUpdates)
                        DestroyFeatureUpdate(u);
                    ReleasePins(keys);
                }

                // Futures are keyed by feature name with ordinal comparison and complete with no
                // value. The result handle is returned beside them, and the caller is left to
                // dispose it.
                return (StartMapFutures(result, s_updateFeaturesValues, s_stringKey,
                    StringComparer.Ordinal, s_noValue), result);
            }
            finally
            {
                ExitUse();
            }
        }

        /// <summary>
        /// A native <c>FeatureUpdate</c> for one requested update: the feature's maximum-version
        /// level and the upgrade type. The caller destroys it with <see cref="DestroyFeatureUpdate"/>.
        /// </summary>
        internal static IntPtr NewFeatureUpdate(FeatureUpdate update)
        {
            // Each native call reports failure through error. It is checked right after each call,
            // so a failed conversion never reaches FeatureUpdateNew.
            IntPtr error = IntPtr.Zero;
            // The upgrade type's numeric code is narrowed to a byte for the native conversion.
            IntPtr upgradeType = NativeMethods.UpgradeTypeFromCode((byte)update.UpgradeType(), ref error);
            KafkaException.ThrowIfFfiFailed(ref error);
            IntPtr created = NativeMethods.FeatureUpdateNew(update.MaxVersionLevel(), upgradeType, ref error);
            KafkaException.ThrowIfFfiFailed(ref error);
            return created;
        }

        /// <summary>
        /// Destroys a native <c>FeatureUpdate</c>; an error from the destroy call is released rather
        /// than thrown, and destroying one that was never built is a no-op.
        /// </summary>
        internal static void DestroyFeatureUpdate(IntPtr update)
        {
            if (update == IntPtr.Zero)
                return;
            // The error is released instead of thrown because this runs inside finally loops. A
            // throw would skip the remaining destroys and hide any exception already in flight.
            IntPtr error = IntPtr.Zero;
            NativeMethods.FeatureUpdateDestroy(update, ref error);
            if (error != IntPtr.Zero)
                NativeMethods.ErrorDestroy(error);
        }

        /// <summary>
        /// A null options object passes null Setters to Build along with the per-type setter and
        /// destroy delegates.
        /// </summary>
        internal static IntPtr NewDescribeFeaturesOptions(DescribeFeaturesOptions options)
            => AdminOptionsMarshal.Build(s_newDescribeFeaturesOptions, options, options?.Setters,
                s_setDescribeFeaturesOption, s_destroyDescribeFeaturesOptions);

        /// <summary>
        /// Releases an option set built by NewDescribeFeaturesOptions, through the same destroy
        /// delegate that Build was given.
        /// </summary>
        internal static void FreeDescribeFeaturesOptions(IntPtr native)
            => AdminOptionsMarshal.Free(native, s_destroyDescribeFeaturesOptions);

        internal static IntPtr NewUpdateFeaturesOptions(UpdateFeaturesOptions options)
            => AdminOptionsMarshal.Build(s_newUpdateFeaturesOptions, options, options?.Setters,
                s_setUpdateFeaturesOption, s_destroyUpdateFeaturesOptions);

        internal static void FreeUpdateFeaturesOptions(IntPtr native)
            => AdminOptionsMarshal.Free(native, s_destroyUpdateFeaturesOptions);

        private static void SetDescribeFeaturesOption(IntPtr native, DescribeFeaturesOptions options,
            string setter, ref IntPtr outErr)
        {
            // Dispatches on the setter name. Each case forwards that one option to its native
            // setter, and errors come back through outErr.
            switch (setter)
            {
                case nameof(DescribeFeaturesOptions.TimeoutMs):
                    NativeMethods.DescribeFeaturesOptionsSetTimeoutMs(
                        native, ToNativeTimeoutMs(options.TimeoutMs()), ref outErr);
                    break;
                case nameof(DescribeFeaturesOptions.NodeId):
                    // A NodeId with no value is sent as 0 through GetValueOrDefault.
                    NativeMethods.DescribeFeaturesOptionsSetNodeId(
                        native, options.NodeId().GetValueOrDefault(), ref outErr);
                    break;
                // A setter name with no native counterpart throws InvalidOperationException
                // instead of being skipped.
                default:
                    throw new InvalidOperationException(
                        $"{nameof(DescribeFeaturesOptions)} has no C setter for {setter}.");
            }
        }

        private static void SetUpdateFeaturesOption(IntPtr native, UpdateFeaturesOptions options,
            string setter, ref IntPtr outErr)
        {
            switch (setter)
            {
                case nameof(UpdateFeaturesOptions.TimeoutMs):
                    NativeMethods.UpdateFeaturesOptionsSetTimeoutMs(
                        native, ToNativeTimeoutMs(options.TimeoutMs()), ref outErr);
                    break;
                case nameof(UpdateFeaturesOptions.ValidateOnly):
                    // Any value other than false is sent as 1 and false as 0, since the native
                    // flag takes an sbyte.
                    NativeMethods.UpdateFeaturesOptionsSetValidateOnly(
                        native, (sbyte)(options.ValidateOnly() != false ? 1 : 0), ref outErr);
                    break;
                default:
                    throw new InvalidOperationException(
                        $"{nameof(UpdateFeaturesOptions)} has no C setter for {setter}.");
            }
        }
        #endregion

        #region Consumer group offsets

        /// <summary>
        /// The native <c>ListConsumerGroupOffsets</c> call for one group, which lists <b>all</b> of the
        /// group's committed offsets.
        /// </summary>
        internal (IReadOnlyDictionary<string, IKafkaFutureImpl<IReadOnlyDictionary<TopicPartition, OffsetAndMetadata>>> Futures, SafeAdminResultHandle Result)
            ListConsumerGroupOffsets(string groupId, ListConsumerGroupOffsetsOptions options)
        {
            EnterUse();
            try
            {
                if (groupId == null)
                    throw new ArgumentNullException(nameof(groupId));
                NativeStrings.Validate(groupId,
                    "An admin request string must not contain a NUL character: such a string cannot be passed to the native client unchanged.",
                    nameof(groupId));

                SafeAdminResultHandle result;
                // The group id stays pinned only while the native call is made.
                // StartGroupOffsetsFutures pins it again for its own result lookup.
                using (var pinned = Utf8Marshal.Pin(groupId))
                {
                    RpcWithOptions rpc = (clientPtr, optionsPtr, out err) =>
                        NativeMethods.ListConsumerGroupOffsets(clientPtr, pinned.Pointer, optionsPtr, out err);
                    result = CallWithOptions(NewListConsumerGroupOffsetsOptions(options),
                        s_destroyListConsumerGroupOffsetsOptions, rpc, s_destroyListConsumerGroupOffsetsResult);
                }
                // The one-element list yields a dictionary with a single future, keyed by groupId.
                return (StartGroupOffsetsFutures(result, new List<string> { groupId }), result);
            }
            finally
            {
                ExitUse();
            }
        }

        /// <summary>
        /// The native <c>ListConsumerGroupOffsets</c> call for several groups. Each group carries its own
        /// spec: committed offsets are listed for every group, but the topic-partitions listed are
        /// the partitions of that group's own spec.
        /// </summary>
        internal (IReadOnlyDictionary<string, IKafkaFutureImpl<IReadOnlyDictionary<TopicPartition, OffsetAndMetadata>>> Futures, SafeAdminResultHandle Result)
            ListConsumerGroupOffsets(IReadOnlyDictionary<string, ListConsumerGroupOffsetsSpec> groupSpecs, ListConsumerGroupOffsetsOptions options)
        {
            EnterUse();
            try
            {
                // Every group spec and its partitions are checked before the map or any native
                // spec is built.
                var groups = RequestedGroupSpecs(groupSpecs);
                var groupIds = new List<string>(groups.Count);
                var pinnedGroups = new List<Utf8Marshal.PinnedUtf8String>(groups.Count);
                var nativeSpecs = new List<IntPtr>(groups.Count);
                SafeAdminResultHandle result;
                var map = IntPtr.Zero;
                try
                {
                    map = NewMap();
                    foreach (var group in groups)
                    {
                        groupIds.Add(group.Key);
                        // The pin is recorded before NewNativeGroupSpec runs, so it is released
                        // even if building the spec throws. The spec is recorded only after it
                        // exists.
                        var pinned = Utf8Marshal.Pin(group.Key);
                        pinnedGroups.Add(pinned);
                        var spec = NewNativeGroupSpec(group.Value);
                        nativeSpecs.Add(spec);
                        // Map keys are the pinned group id pointers and the values are the native
                        // specs. All of them must live until the call returns.
                        MapPut(map, pinned.Pointer, spec);
                    }

                    RpcWithOptions rpc = (clientPtr, optionsPtr, out err) =>
                        NativeMethods.ListConsumerGroupOffsetsMany(
                            clientPtr, map, optionsPtr, out err);
                    result = CallWithOptions(
                        NewListConsumerGroupOffsetsOptions(options), s_destroyListConsumerGroupOffsetsOptions,
                        rpc, s_destroyListConsumerGroupOffsetsResult);
                }
                finally
                {
                    // The map is destroyed first, then the specs and pins its entries refer to.
                    DestroyMap(map);
                    foreach (var spec in nativeSpecs)
                        DestroyGroupSpec(spec);
                    ReleasePins(pinnedGroups);
                }

                // groupIds holds each group only once, because RequestedGroupSpecs rejects
                // repeats, so no future overwrites another in the returned dictionary.
                return (StartGroupOffsetsFutures(result, groupIds), result);
            }
            finally
            {
                ExitUse();
            }
        }

        internal static IntPtr NewListConsumerGroupOffsetsOptions(ListConsumerGroupOffsetsOptions options)
            => AdminOptionsMarshal.Build(s_newListConsumerGroupOffsetsOptions, options, options?.Setters,
                s_setListConsumerGroupOffsetsOption, s_destroyListConsumerGroupOffsetsOptions);

        internal static void FreeListConsumerGroupOffsetsOptions(IntPtr native)
            => AdminOptionsMarshal.Free(native, s_destroyListConsumerGroupOffsetsOptions);

        private static void SetListConsumerGroupOffsetsOption(IntPtr native, ListConsumerGroupOffsetsOptions options,
            string setter, ref IntPtr outErr)
        {
            switch (setter)
            {
                case nameof(ListConsumerGroupOffsetsOptions.TimeoutMs):
                    NativeMethods.ListConsumerGroupOffsetsOptionsSetTimeoutMs(
                        native, ToNativeTimeoutMs(options.TimeoutMs()), ref outErr);
                    break;
                case nameof(ListConsumerGroupOffsetsOptions.RequireStable):
                    // RequireStable, like ValidateOnly, is sent as 1 for any value other than
                    // false.
                    NativeMethods.ListConsumerGroupOffsetsOptionsSetRequireStable(
                        native, (sbyte)(options.RequireStable() != false ? 1 : 0), ref outErr);
                    break;
                default:
                    throw new InvalidOperationException(
                        $"{nameof(ListConsumerGroupOffsetsOptions)} has no C setter for {setter}.");
            }
        }

        /// <summary>
        /// The requested group specs, validated before any native list is built. Each group's spec
        /// may itself have a null topic-partitions collection, meaning all partitions of the group.
        /// </summary>
        private static List<KeyValuePair<string, ListConsumerGroupOffsetsSpec>> RequestedGroupSpecs(
            IReadOnlyDictionary<string, ListConsumerGroupOffsetsSpec> groupSpecs)
        {
            // Each entry is checked in this order: null key, NUL in the key, repeated key, null
            // spec. Then each listed partition is checked for null, null topic and NUL in the
            // topic.
            if (groupSpecs == null)
                throw new ArgumentNullException(nameof(groupSpecs));
            var groups = new List<KeyValuePair<string, ListConsumerGroupOffsetsSpec>>(groupSpecs.Count);
            var seenGroups = new HashSet<string>(StringComparer.Ordinal);
            foreach (var entry in groupSpecs)
            {
                if (entry.Key == null)
                    throw new ArgumentNullException(nameof(groupSpecs), "groupSpecs must not contain null");
                NativeStrings.Validate(entry.Key,
                    "An admin request string must not contain a NUL character: such a string cannot be passed to the native client unchanged.",
                    nameof(groupSpecs));
                // Repeats are judged by ordinal comparison, the same comparison used by the
                // futures dictionary built later.
                if (!seenGroups.Add(entry.Key))
                    throw new ArgumentException(
                        $"The group specs must not contain the group id '{entry.Key}' more than once.",
                        nameof(groupSpecs));
                if (entry.Value == null)
                    throw new ArgumentNullException(nameof(groupSpecs), "groupSpecs must not contain null");
                // A null partitions collection skips the partition checks and the spec passes
                // through unchanged.
                var partitions = entry.Value.TopicPartitions();
                // The whole spec's partitions are validated up front, before any native object is built.
                if (partitions != null)
                    foreach (var tp in partitions)
                    {
                        if (tp == null)
                            throw new ArgumentNullException(nameof(groupSpecs), "groupSpecs must not contain null");
                        if (tp.Topic() == null)
                            throw new ArgumentNullException(nameof(groupSpecs),
                                "groupSpecs must not contain a TopicPartition with a null topic");
                        NativeStrings.Validate(tp.Topic(),
                            "An admin request string must not contain a NUL character: such a string cannot be passed to the native client unchanged.",
                            nameof(groupSpecs));
                    }
                // Entries are kept as given, in the source dictionary's enumeration order.
                groups.Add(entry);
            }
            return groups;
        }

        /// <summary>
        /// A native <c>ListConsumerGroupOffsetsSpec</c> for one requested group: allocated, then
        /// populated with a native <c>TopicPartitionList</c> when the spec names any partitions.
        /// </summary>
        internal static IntPtr NewNativeGroupSpec(ListConsumerGroupOffsetsSpec spec)
        {
            IntPtr error = IntPtr.Zero;
            // The spec is allocated first, so if this fails nothing else has been built.
            IntPtr created = NativeMethods.ListConsumerGroupOffsetsSpecNew(ref error);
            KafkaException.ThrowIfFfiFailed(ref error);
            var partitions = spec.TopicPartitions();
            // With no partitions, the spec is returned as allocated and no partition list is set
            // on it.
            if (partitions == null)
                return created;
            // Entries that are not yet built stay IntPtr.Zero if NewNativeTopicPartition throws
            // partway.
            var nativePartitions = new IntPtr[partitions.Count];
            IntPtr list = IntPtr.Zero;
            try
            {
                int i = 0;
                foreach (var p in partitions)
                    nativePartitions[i++] = NewNativeTopicPartition(p);
                list = NewList(nativePartitions);
                // The spec keeps its own copy of the partitions, so ours and the scratch list are
                // released after the call.
                NativeMethods.ListConsumerGroupOffsetsSpecSetTopicPartitions(created, list, ref error);
                KafkaException.ThrowIfFfiFailed(ref error);
            }
            catch
            {
                // On any failure the half-built spec is destroyed before the rethrow, so the
                // caller never gets a spec it would have to free. The finally still runs
                // afterwards to release the list and partitions.
                DestroyGroupSpec(created);
                throw;
            }
            finally
            {
                DestroyList(list);
                foreach (var p in nativePartitions)
                    DestroyTopicPartition(p);
            }
            return created;
        }

        internal static void DestroyGroupSpec(IntPtr spec)
        {
            if (spec == IntPtr.Zero)
                return;
            // Errors from the destroy call are released rather than thrown, because this is called
            // from cleanup paths.
            IntPtr error = IntPtr.Zero;
            NativeMethods.ListConsumerGroupOffsetsSpecDestroy(spec, ref error);
            ReleaseError(error);
        }

        /// <summary>One group's committed offsets, or its failure. Groups are independent, so one
        /// group's future may succeed while another fails.</summary>
        private Dictionary<string, IKafkaFutureImpl<IReadOnlyDictionary<TopicPartition, OffsetAndMetadata>>>
            StartGroupOffsetsFutures(SafeAdminResultHandle result, List<string> groupIds)
        {
            try
            {
                // Keyed by ordinal comparison, which matches the duplicate check on the requested
                // group ids.
                var futures = new Dictionary<string, IKafkaFutureImpl<IReadOnlyDictionary<TopicPartition, OffsetAndMetadata>>>(
                    groupIds.Count, StringComparer.Ordinal);
                foreach (var groupId in groupIds)
                {
                    IntPtr futurePtr;
                    // The group id is pinned only for the accessor call that fetches that group's
                    // native future from the result.
                    using (var pinned = Utf8Marshal.Pin(groupId))
                        futurePtr = CallAccessor(result,
                            s_listConsumerGroupOffsetsPartitionsToOffsetAndMetadataWithGroupId,
                            pinned.Pointer);
                    // The native future pointer is wrapped as an owned handle and started with
                    // s_copyOutGroupOffsets and this client's _flavour.
                    futures[groupId] = NativeFutureSource<IReadOnlyDictionary<TopicPartition, OffsetAndMetadata>>
                        .Start(SafeKafkaFutureHandle.Owned(futurePtr), s_copyOutGroupOffsets, _flavour);
                }
                return futures;
            }
            catch
            {
                // The caller never receives the result handle when this method throws, so the
                // handle is disposed here before the rethrow.
                result.Dispose();
                throw;
            }
        }
        #endregion

        #region Alter consumer group offsets

        /// <summary>
        /// The native <c>AlterConsumerGroupOffsets</c> call for one group.
        /// </summary>
        internal SafeAdminResultHandle AlterConsumerGroupOffsets(
            string groupId, IReadOnlyDictionary<TopicPartition, OffsetAndMetadata> offsets, AlterConsumerGroupOffsetsOptions options)
        {
            EnterUse();
            try
            {
                if (groupId == null)
                    throw new ArgumentNullException(nameof(groupId));
                NativeStrings.Validate(groupId,
                    "An admin request string must not contain a NUL character: such a string cannot be passed to the native client unchanged.",
                    nameof(groupId));
                if (offsets == null)
                    throw new ArgumentNullException(nameof(offsets));
                // Every entry is checked before any native object is built: null key, null topic,
                // null value, then NUL in the topic and in the metadata. Unlike the delete path,
                // entries are not de-duplicated here.
                var requested = new List<KeyValuePair<TopicPartition, OffsetAndMetadata>>(offsets.Count);
                foreach (var entry in offsets)
                {
                    if (entry.Key == null)
                        throw new ArgumentNullException(nameof(offsets), "offsets must not contain null");
                    if (entry.Key.Topic() == null)
                        throw new ArgumentNullException(nameof(offsets),
                            "offsets must not contain a TopicPartition with a null topic");
                    if (entry.Value == null)
                        throw new ArgumentNullException(nameof(offsets), "offsets must not contain null");
                    NativeStrings.Validate(entry.Key.Topic(),
                        "An admin request string must not contain a NUL character: such a string cannot be passed to the native client unchanged.",
                        nameof(offsets));
                    NativeStrings.Validate(entry.Value.Metadata(),
                        "An admin request string must not contain a NUL character: such a string cannot be passed to the native client unchanged.",
                        nameof(offsets));
                    requested.Add(entry);
                }

                var nativePartitions = new List<IntPtr>(requested.Count);
                var nativeOffsets = new List<IntPtr>(requested.Count);
                var map = IntPtr.Zero;
                try
                {
                    // Map keys are native partitions and values are native offsets. Each is
                    // recorded in its list right after it is built, so the finally frees it even
                    // if a later step throws.
                    map = NewMap();
                    foreach (var entry in requested)
                    {
                        var partition = NewNativeTopicPartition(entry.Key);
                        nativePartitions.Add(partition);
                        var offset = NewNativeOffsetAndMetadata(entry.Value);
                        nativeOffsets.Add(offset);
                        MapPut(map, partition, offset);
                    }

                    // The result of CallWithOptions is returned directly. The pin is released as
                    // the using block exits, and the map, partitions and offsets are freed in the
                    // finally after that.
                    using (var group = Utf8Marshal.Pin(groupId))
                    {
                        RpcWithOptions rpc = (clientPtr, optionsPtr, out err) =>
                            NativeMethods.AlterConsumerGroupOffsets(
                                clientPtr, group.Pointer, map, optionsPtr, out err);
                        return CallWithOptions(NewAlterConsumerGroupOffsetsOptions(options),
                            s_destroyAlterConsumerGroupOffsetsOptions, rpc, s_destroyAlterConsumerGroupOffsetsResult);
                    }
                }
                finally
                {
                    DestroyMap(map);
                    foreach (var p in nativePartitions)
                        DestroyTopicPartition(p);
                    foreach (var o in nativeOffsets)
                        DestroyOffsetAndMetadata(o);
                }
            }
            finally
            {
                ExitUse();
            }
        }

        /// <summary>
        /// The future for one requested partition's result. A <c>null</c> partition, or one with a
        /// null topic, yields a future already failed with an <see cref="IllegalArgumentException"/>
        /// naming the partition.
        /// </summary>
        internal static IKafkaFutureImpl<object> AlterConsumerGroupOffsetsPartitionResult(
            SafeAdminResultHandle result, TopicPartition partition, AdminFlavour flavour)
        {
            // A null partition or null topic yields a failed future rather than an exception, so
            // the caller still gets a future for that entry.
            if (partition == null || partition.Topic() == null)
            {
                var preCompleted = NewFuture<object>(flavour);
                preCompleted.CompleteWithError(new IllegalArgumentException(
                    "Alter offset for partition \"" + JavaText.ValueOf(partition)
                    + "\" was not attempted"));
                return preCompleted;
            }
            // NewResultTopicPartition repeats the topic check and also rejects a NUL in the topic,
            // which throws instead of yielding a failed future.
            var native = NewResultTopicPartition(partition);
            try
            {
                // The lambda passes the captured native partition to the per-partition result
                // lookup. That partition is destroyed in the finally as soon as StartResultFuture
                // returns.
                return StartResultFuture(result, new ResultFuture(
                    (nint res, out nint err) => s_alterConsumerGroupOffsetsPartitionResult(
                        res, native, out err)),
                    s_noValue, flavour);
            }
            finally
            {
                DestroyTopicPartition(native);
            }
        }

        /// <summary>
        /// A future for the call as a whole, separate from the per-partition futures above.
        /// </summary>
        internal static IKafkaFutureImpl<object> AlterConsumerGroupOffsetsAll(
            SafeAdminResultHandle result, AdminFlavour flavour)
            => StartResultFuture(result, s_alterConsumerGroupOffsetsAll, s_noValue, flavour);

        internal static IntPtr NewAlterConsumerGroupOffsetsOptions(AlterConsumerGroupOffsetsOptions options)
            => AdminOptionsMarshal.Build(s_newAlterConsumerGroupOffsetsOptions, options, options?.Setters,
                s_setAlterConsumerGroupOffsetsOption, s_destroyAlterConsumerGroupOffsetsOptions);

        internal static void FreeAlterConsumerGroupOffsetsOptions(IntPtr native)
            => AdminOptionsMarshal.Free(native, s_destroyAlterConsumerGroupOffsetsOptions);

        private static void SetAlterConsumerGroupOffsetsOption(IntPtr native, AlterConsumerGroupOffsetsOptions options,
            string setter, ref IntPtr outErr)
        {
            switch (setter)
            {
                case nameof(AlterConsumerGroupOffsetsOptions.TimeoutMs):
                    NativeMethods.AlterConsumerGroupOffsetsOptionsSetTimeoutMs(
                        native, ToNativeTimeoutMs(options.TimeoutMs()), ref outErr);
                    break;
                default:
                    throw new InvalidOperationException(
                        $"{nameof(AlterConsumerGroupOffsetsOptions)} has no C setter for {setter}.");
            }
        }

        private static IntPtr NewNativeOffsetAndMetadata(OffsetAndMetadata value)
        {
            IntPtr error = IntPtr.Zero;
            IntPtr created;
            // Null metadata is sent as an empty string and a missing leader epoch as -1. For
            // example, offset 42 with neither set becomes the native arguments 42, -1 and "".
            using (var metadata = Utf8Marshal.Pin(value.Metadata() ?? string.Empty))
                created = NativeMethods.OffsetAndMetadataWithLeaderEpochMetadata(
                    value.Offset(), value.LeaderEpoch() ?? -1,
                    metadata.Pointer, ref error);
            // The error is checked after the pin is released, since the pinned metadata is needed
            // only during the native call.
            KafkaException.ThrowIfFfiFailed(ref error);
            return created;
        }

        private static void DestroyOffsetAndMetadata(IntPtr value)
        {
            if (value == IntPtr.Zero)
                return;
            IntPtr error = IntPtr.Zero;
            NativeMethods.OffsetAndMetadataDestroy(value, ref error);
            ReleaseError(error);
        }

        /// <summary>
        /// A native <c>TopicPartition</c> used to look up one partition's result, after checking
        /// the partition's topic.
        /// </summary>
        private static IntPtr NewResultTopicPartition(TopicPartition partition)
        {
            // The topic is checked here as well as by callers, so this helper never builds a
            // native partition from a null topic.
            if (partition.Topic() == null)
                throw new ArgumentNullException(nameof(partition), "partition must not have a null topic");
            NativeStrings.Validate(partition.Topic(),
                "An admin request string must not contain a NUL character: such a string cannot be passed to the native client unchanged.",
                nameof(partition));
            return NewNativeTopicPartition(partition);
        }
        #endregion

        #region Delete consumer group offsets

        /// <summary>
        /// The native <c>DeleteConsumerGroupOffsets</c> call for one group.
        /// </summary>
        internal SafeAdminResultHandle DeleteConsumerGroupOffsets(
            string groupId, IReadOnlyCollection<TopicPartition> partitions, DeleteConsumerGroupOffsetsOptions options)
        {
            EnterUse();
            try
            {
                if (groupId == null)
                    throw new ArgumentNullException(nameof(groupId));
                NativeStrings.Validate(groupId,
                    "An admin request string must not contain a NUL character: such a string cannot be passed to the native client unchanged.",
                    nameof(groupId));
                if (partitions == null)
                    throw new ArgumentNullException(nameof(partitions));
                // Partitions are checked and de-duplicated in one pass. A repeated partition is
                // still checked before it is dropped.
                var requested = new List<TopicPartition>(partitions.Count);
                // Relies on TopicPartition's own equality. For example, a-0, b-1, a-0 produces the
                // request a-0, b-1.
                var seen = new HashSet<TopicPartition>();
                foreach (var partition in partitions)
                {
                    if (partition == null)
                        throw new ArgumentNullException(nameof(partitions), "partitions must not contain null");
                    if (partition.Topic() == null)
                        throw new ArgumentNullException(nameof(partitions),
                            "partitions must not contain a TopicPartition with a null topic");
                    NativeStrings.Validate(partition.Topic(),
                        "An admin request string must not contain a NUL character: such a string cannot be passed to the native client unchanged.",
                        nameof(partitions));
                    // A partition requested more than once is sent once, at its first position.
                    if (seen.Add(partition))
                        requested.Add(partition);
                }

                // Entries stay zero until they are built, and the finally passes every entry,
                // built or not, to DestroyTopicPartition.
                var nativePartitions = new IntPtr[requested.Count];
                IntPtr list = IntPtr.Zero;
                try
                {
                    for (int i = 0; i < nativePartitions.Length; i++)
                        nativePartitions[i] = NewNativeTopicPartition(requested[i]);
                    // The list is built only after every partition has been created, so list is
                    // still zero in the finally if a partition fails.
                    list = NewList(nativePartitions);
                    using (var group = Utf8Marshal.Pin(groupId))
                    {
                        RpcWithOptions rpc = (clientPtr, optionsPtr, out err) =>
                            NativeMethods.DeleteConsumerGroupOffsets(
                                clientPtr, group.Pointer, list, optionsPtr, out err);
                        // The handle is returned directly. The pin is released when the using
                        // block exits, before the finally frees the list and partitions.
                        return CallWithOptions(NewDeleteConsumerGroupOffsetsOptions(options),
                            s_destroyDeleteConsumerGroupOffsetsOptions, rpc, s_destroyDeleteConsumerGroupOffsetsResult);
                    }
                }
                finally
                {
                    // The list and its partitions are released once the call has been made.
                    DestroyList(list);
                    foreach (var p in nativePartitions)
                        DestroyTopicPartition(p);
                }
            }
            finally
            {
                ExitUse();
            }
        }
        #endregion
    }
}
