/*
 * Runs native admin operations for listing, describing and deleting topics, describing the cluster
 * and describing producers, and holds the helpers that build and free the native lists, topic
 * collections, UUIDs and errors they need. Each operation brackets its work with EnterUse and
 * ExitUse. It builds a native options object through AdminOptionsMarshal.Build and a per-type
 * setter switch, then passes it to CallWithOptions, which runs the native call, frees the options
 * and wraps the raw result in a SafeAdminResultHandle. Futures are started from that handle
 * through accessor delegates, and the handle is returned to the caller with them. Temporary native
 * inputs are freed in finally blocks once the call has returned.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Confluent.Kafka.Admin;
using Confluent.Kafka.Common;
using Confluent.Kafka.Common.Acl;
using Confluent.Kafka.Internal.Interop;


namespace Confluent.Kafka.Internal
{
    internal sealed partial class NativeAdminClient : System.IDisposable
    {
        /// <summary>
        /// Creates a native list and appends each pointer in array order. If an append fails, the
        /// partly built list is destroyed before the exception propagates, so a caller only ever
        /// receives a complete list. An empty array yields an empty list. Callers still destroy the
        /// element objects themselves, as NewNativeTopicCollection and DescribeProducers do after
        /// DestroyList.
        /// </summary>
        private static IntPtr NewList(IntPtr[] elements)
        {
            IntPtr error = IntPtr.Zero;
            IntPtr list = NativeMethods.ListNew(ref error);
            // A failure here throws before the try block is entered, so there is no list to
            // destroy.
            KafkaException.ThrowIfFfiFailed(ref error);

            try
            {
                foreach (IntPtr element in elements)
                {
                    NativeMethods.ListAdd(list, element, ref error);
                    KafkaException.ThrowIfFfiFailed(ref error);
                }

                return list;
            }
            catch
            {
                DestroyList(list);
                throw;
            }
        }

        /// <summary>
        /// Ignores a zero pointer so that finally blocks can call it whether or not the list was
        /// built. A native error from the destroy is freed rather than thrown, so cleanup never
        /// replaces an exception that is already propagating.
        /// </summary>
        private static void DestroyList(IntPtr list)
        {
            if (list == IntPtr.Zero) return;
            IntPtr error = IntPtr.Zero;
            NativeMethods.ListDestroy(list, ref error);
            ReleaseError(error);
        }

        /// <summary>
        /// Follows the same pattern as DestroyList: a zero map is ignored and a destroy error is
        /// freed, not thrown.
        /// </summary>
        private static void DestroyMap(IntPtr map)
        {
            if (map == IntPtr.Zero) return;
            IntPtr error = IntPtr.Zero;
            NativeMethods.MapDestroy(map, ref error);
            ReleaseError(error);
        }

        /// <summary>
        /// Internal, unlike the other destroy helpers; it also ignores zero and swallows the native
        /// error object.
        /// </summary>
        internal static void DestroyNewTopic(IntPtr topic)
        {
            if (topic == IntPtr.Zero) return;
            IntPtr error = IntPtr.Zero;
            NativeMethods.NewTopicDestroy(topic, out error);
            ReleaseError(error);
        }

        /// <summary>
        /// Zero means no error was reported. Otherwise the error object is freed without being
        /// read.
        /// </summary>
        private static void ReleaseError(IntPtr error)
        {
            if (error != IntPtr.Zero) NativeMethods.ErrorDestroy(error);
        }

        /// <summary>
        /// Returns the listings future together with the result handle it reads from. If starting
        /// the future fails, StartOwnedFuture disposes the handle before rethrowing.
        /// </summary>
        internal (IKafkaFutureImpl<IReadOnlyDictionary<string, TopicListing>>, SafeAdminResultHandle) ListTopics(ListTopicsOptions options)
        {
            // Every operation here pairs EnterUse with ExitUse in a finally block, so whatever
            // EnterUse records is undone even when option building or the native call throws.
            EnterUse();
            try
            {
                // The options object is built inline and handed over to CallWithOptions, which
                // frees it whether the call succeeds or fails.
                SafeAdminResultHandle result = CallWithOptions(NewListTopicsOptions(options), s_destroyListTopicsOptions, s_adminListTopicsWithOptions, s_destroyListTopicsResult);
                return (StartOwnedFuture<IReadOnlyDictionary<string, TopicListing>>(result, s_listTopicsNamesToListings, s_copyOutTopicListings), result);
            }
            finally { ExitUse(); }
        }

        /// <summary>
        /// Null options pass null setters to Build. Each recorded setter name is applied through
        /// SetListTopicsOption.
        /// </summary>
        internal static IntPtr NewListTopicsOptions(ListTopicsOptions options) => AdminOptionsMarshal.Build(s_newListTopicsOptions, options, options?.Setters, s_setListTopicsOption, s_destroyListTopicsOptions);
        internal static void FreeListTopicsOptions(IntPtr native) => AdminOptionsMarshal.Free(native, s_destroyListTopicsOptions);

        /// <summary>
        /// Called once for each setter name recorded on the managed options. Any name without a
        /// case throws InvalidOperationException, so a new managed option also needs a case here.
        /// Booleans are sent as sbyte 1 or 0.
        /// </summary>
        private static void SetListTopicsOption(IntPtr native, ListTopicsOptions options, string setter, ref IntPtr outErr)
        {
            switch (setter)
            {
                case "TimeoutMs":
                    NativeMethods.ListTopicsOptionsSetTimeoutMs(native, ToNativeTimeoutMs(options.TimeoutMs()), out outErr);
                    return;
                case "ListInternal":
                    NativeMethods.ListTopicsOptionsSetListInternal(native, options.ShouldListInternal() ? (sbyte)1 : (sbyte)0, out outErr);
                    return;
                default:
                    throw new System.InvalidOperationException("ListTopicsOptions has no C setter for " + setter + ".");
            }
        }

        /// <summary>
        /// Starts four futures from the same result handle, in the order nodes, controller, cluster
        /// id, authorized operations. If any of them fails to start, the shared handle is disposed
        /// and the exception propagates, so no tuple is returned.
        /// </summary>
        internal (IKafkaFutureImpl<IReadOnlyCollection<Node>>, IKafkaFutureImpl<Node>, IKafkaFutureImpl<string>, IKafkaFutureImpl<IReadOnlyCollection<AclOperation>>, SafeAdminResultHandle) DescribeCluster(DescribeClusterOptions options)
        {
            EnterUse();
            try
            {
                SafeAdminResultHandle result = CallWithOptions(NewDescribeClusterOptions(options), s_destroyDescribeClusterOptions, s_adminDescribeClusterWithOptions, s_destroyDescribeClusterResult);
                return (StartOwnedFuture<IReadOnlyCollection<Node>>(result, s_describeClusterNodes, s_copyOutNodes),
                        StartOwnedFuture<Node>(result, s_describeClusterController, s_copyOutController),
                        StartOwnedFuture<string>(result, s_describeClusterClusterId, s_copyOutClusterId),
                        StartOwnedFuture<IReadOnlyCollection<AclOperation>>(result, s_describeClusterAuthorizedOperations, s_copyOutAuthorizedOperations),
                        result);
            }
            finally { ExitUse(); }
        }

        internal static IntPtr NewDescribeClusterOptions(DescribeClusterOptions options) => AdminOptionsMarshal.Build(s_newDescribeClusterOptions, options, options?.Setters, s_setDescribeClusterOption, s_destroyDescribeClusterOptions);
        internal static void FreeDescribeClusterOptions(IntPtr native) => AdminOptionsMarshal.Free(native, s_destroyDescribeClusterOptions);

        /// <summary>
        /// Maps the three recognised setter names to native calls. Booleans become sbyte 1 or 0,
        /// and an unknown name throws.
        /// </summary>
        private static void SetDescribeClusterOption(IntPtr native, DescribeClusterOptions options, string setter, ref IntPtr outErr)
        {
            switch (setter)
            {
                case "TimeoutMs":
                    NativeMethods.DescribeClusterOptionsSetTimeoutMs(native, ToNativeTimeoutMs(options.TimeoutMs()), out outErr);
                    return;
                case "IncludeAuthorizedOperations":
                    NativeMethods.DescribeClusterOptionsSetIncludeAuthorizedOperations(native, options.IncludeAuthorizedOperations() ? (sbyte)1 : (sbyte)0, out outErr);
                    return;
                case "IncludeFencedBrokers":
                    NativeMethods.DescribeClusterOptionsSetIncludeFencedBrokers(native, options.IncludeFencedBrokers() ? (sbyte)1 : (sbyte)0, out outErr);
                    return;
                default:
                    throw new System.InvalidOperationException("DescribeClusterOptions has no C setter for " + setter + ".");
            }
        }

        /// <summary>
        /// The native topic collection is destroyed right after the RPC call, whether it succeeded
        /// or not. For an id collection only the Uuid-keyed dictionary is filled; otherwise only
        /// the string-keyed one is, and the unused slot is null.
        /// </summary>
        internal (IReadOnlyDictionary<string, IKafkaFutureImpl<object>>, IReadOnlyDictionary<Uuid, IKafkaFutureImpl<object>>, SafeAdminResultHandle) DeleteTopics(TopicCollection topics, DeleteTopicsOptions options)
        {
            EnterUse();
            try
            {
                // Throws IllegalArgumentException for any TopicCollection that is neither a name
                // nor an id collection, before any native call is made.
                IntPtr collection = NewNativeTopicCollection(topics, "deleteTopics");
                SafeAdminResultHandle result;
                try
                {
                    result = CallWithOptions(NewDeleteTopicsOptions(options), s_destroyDeleteTopicsOptions,
                        delegate(SafeAdminClientHandle handle, IntPtr native, out IntPtr e) { return NativeMethods.AdminDeleteTopicsWithOptions(handle, collection, native, out e); },
                        s_destroyDeleteTopicsResult);
                }
                finally { DestroyTopicCollection(collection); }
                // For example, an id collection yields (null, futures keyed by Uuid, result),
                // while a name collection yields (futures keyed by name with ordinal comparison,
                // null, result).
                return topics is TopicCollection.TopicIdCollection
                    ? (null, StartMapFutures(result, s_deleteTopicsTopicIdValues, s_uuidKey, EqualityComparer<Uuid>.Default, s_noValue), result)
                    : (StartMapFutures(result, s_deleteTopicsTopicNameValues, s_stringKey, StringComparer.Ordinal, s_noValue), null, result);
            }
            finally { ExitUse(); }
        }

        /// <summary>
        /// The list holds raw pointers into pinned UTF-8 buffers. The pins are therefore released
        /// only after the RPC call, in the same finally block that destroys the list.
        /// </summary>
        internal (IReadOnlyDictionary<string, IKafkaFutureImpl<object>>, IReadOnlyDictionary<Uuid, IKafkaFutureImpl<object>>, SafeAdminResultHandle) DeleteTopics(IReadOnlyCollection<string> topics, DeleteTopicsOptions options)
        {
            EnterUse();
            try
            {
                // Zero until built, so DestroyList in the finally block does nothing when NewTopicNameList throws.
                IntPtr list = IntPtr.Zero;
                // Capacity is taken from the input count. NewTopicNameList adds one pin per name
                // returned by DistinctNames.
                var pins = new List<Utf8Marshal.PinnedUtf8String>(topics.Count);
                SafeAdminResultHandle result;
                try
                {
                    // nameof(topics) is passed to DistinctNames as the parameter name.
                    list = NewTopicNameList(topics, nameof(topics), pins);
                    result = CallWithOptions(NewDeleteTopicsOptions(options), s_destroyDeleteTopicsOptions,
                        delegate(SafeAdminClientHandle handle, IntPtr native, out IntPtr e) { return NativeMethods.AdminDeleteTopics(handle, list, native, out e); },
                        s_destroyDeleteTopicsResult);
                }
                finally { DestroyList(list); ReleasePins(pins); }
                return (StartMapFutures(result, s_deleteTopicsTopicNameValues, s_stringKey, StringComparer.Ordinal, s_noValue), null, result);
            }
            finally { ExitUse(); }
        }

        internal static IntPtr NewDeleteTopicsOptions(DeleteTopicsOptions options) => AdminOptionsMarshal.Build(s_newDeleteTopicsOptions, options, options?.Setters, s_setDeleteTopicsOption, s_destroyDeleteTopicsOptions);
        internal static void FreeDeleteTopicsOptions(IntPtr native) => AdminOptionsMarshal.Free(native, s_destroyDeleteTopicsOptions);

        private static void SetDeleteTopicsOption(IntPtr native, DeleteTopicsOptions options, string setter, ref IntPtr outErr)
        {
            switch (setter)
            {
                case "TimeoutMs":
                    NativeMethods.DeleteTopicsOptionsSetTimeoutMs(native, ToNativeTimeoutMs(options.TimeoutMs()), out outErr);
                    return;
                case "RetryOnQuotaViolation":
                    NativeMethods.DeleteTopicsOptionsSetRetryOnQuotaViolation(native, options.ShouldRetryOnQuotaViolation() ? (sbyte)1 : (sbyte)0, out outErr);
                    return;
                default:
                    throw new System.InvalidOperationException("DeleteTopicsOptions has no C setter for " + setter + ".");
            }
        }

        /// <summary>
        /// Same flow as the TopicCollection overload of DeleteTopics, except that the futures come
        /// from StartDescribeTopicsFutures and carry TopicDescription values.
        /// </summary>
        internal (IReadOnlyDictionary<string, IKafkaFutureImpl<TopicDescription>>, IReadOnlyDictionary<Uuid, IKafkaFutureImpl<TopicDescription>>, SafeAdminResultHandle) DescribeTopics(TopicCollection topics, DescribeTopicsOptions options)
        {
            EnterUse();
            try
            {
                IntPtr collection = NewNativeTopicCollection(topics, "describeTopics");
                SafeAdminResultHandle result;
                try
                {
                    result = CallWithOptions(NewDescribeTopicsOptions(options), s_destroyDescribeTopicsOptions,
                        delegate(SafeAdminClientHandle handle, IntPtr native, out IntPtr e) { return NativeMethods.AdminDescribeTopicsWithOptions(handle, collection, native, out e); },
                        s_destroyDescribeTopicsResult);
                }
                finally { DestroyTopicCollection(collection); }
                return StartDescribeTopicsFutures(result, topics is TopicCollection.TopicIdCollection);
            }
            finally { ExitUse(); }
        }

        /// <summary>
        /// A plain name collection is always keyed by name, so byId is false. The pins outlive the
        /// call for the same reason as in DeleteTopics.
        /// </summary>
        internal (IReadOnlyDictionary<string, IKafkaFutureImpl<TopicDescription>>, IReadOnlyDictionary<Uuid, IKafkaFutureImpl<TopicDescription>>, SafeAdminResultHandle) DescribeTopics(IReadOnlyCollection<string> topicNames, DescribeTopicsOptions options)
        {
            EnterUse();
            try
            {
                var pins = new List<Utf8Marshal.PinnedUtf8String>(topicNames.Count);
                IntPtr list = IntPtr.Zero;
                SafeAdminResultHandle result;
                try
                {
                    list = NewTopicNameList(topicNames, nameof(topicNames), pins);
                    result = CallWithOptions(NewDescribeTopicsOptions(options), s_destroyDescribeTopicsOptions,
                        delegate(SafeAdminClientHandle handle, IntPtr native, out IntPtr e) { return NativeMethods.AdminDescribeTopics(handle, list, native, out e); },
                        s_destroyDescribeTopicsResult);
                }
                finally { DestroyList(list); ReleasePins(pins); }
                return StartDescribeTopicsFutures(result, false);
            }
            finally { ExitUse(); }
        }

        internal static IntPtr NewDescribeTopicsOptions(DescribeTopicsOptions options) => AdminOptionsMarshal.Build(s_newDescribeTopicsOptions, options, options?.Setters, s_setDescribeTopicsOption, s_destroyDescribeTopicsOptions);
        internal static void FreeDescribeTopicsOptions(IntPtr native) => AdminOptionsMarshal.Free(native, s_destroyDescribeTopicsOptions);

        /// <summary>
        /// PartitionSizeLimitPerResponse is passed through unchanged. TimeoutMs goes through
        /// ToNativeTimeoutMs, and booleans become sbyte 1 or 0.
        /// </summary>
        private static void SetDescribeTopicsOption(IntPtr native, DescribeTopicsOptions options, string setter, ref IntPtr outErr)
        {
            switch (setter)
            {
                case "TimeoutMs":
                    NativeMethods.DescribeTopicsOptionsSetTimeoutMs(native, ToNativeTimeoutMs(options.TimeoutMs()), out outErr);
                    return;
                case "IncludeAuthorizedOperations":
                    NativeMethods.DescribeTopicsOptionsSetIncludeAuthorizedOperations(native, options.IncludeAuthorizedOperations() ? (sbyte)1 : (sbyte)0, out outErr);
                    return;
                case "PartitionSizeLimitPerResponse":
                    NativeMethods.DescribeTopicsOptionsSetPartitionSizeLimitPerResponse(native, options.PartitionSizeLimitPerResponse(), out outErr);
                    return;
                default:
                    throw new System.InvalidOperationException("DescribeTopicsOptions has no C setter for " + setter + ".");
            }
        }

        /// <summary>
        /// Fills exactly one dictionary: by Uuid with the default equality comparer when byId is
        /// set, otherwise by name with ordinal comparison. Both use s_copyOutTopicDescription to
        /// convert values.
        /// </summary>
        private (IReadOnlyDictionary<string, IKafkaFutureImpl<TopicDescription>>, IReadOnlyDictionary<Uuid, IKafkaFutureImpl<TopicDescription>>, SafeAdminResultHandle) StartDescribeTopicsFutures(SafeAdminResultHandle result, bool byId)
        {
            if (!byId) return (StartMapFutures(result, s_describeTopicsTopicNameValues, s_stringKey, StringComparer.Ordinal, s_copyOutTopicDescription), null, result);
            return (null, StartMapFutures(result, s_describeTopicsTopicIdValues, s_uuidKey, EqualityComparer<Uuid>.Default, s_copyOutTopicDescription), result);
        }

        /// <summary>
        /// Validates only id collections and returns the same instance it was given. ThrowIfClosed
        /// runs before the element scan, so a closed client is reported ahead of any null id. Name
        /// collections are not checked here.
        /// </summary>
        internal TopicCollection CheckTopicIds(TopicCollection topics)
        {
            if (topics is TopicCollection.TopicIdCollection idCollection)
            {
                ThrowIfClosed();
                foreach (Uuid topicId in idCollection.TopicIds())
                {
                    if (topicId == null) throw new System.ArgumentNullException(nameof(topics), "topics must not contain null");
                }
            }

            return topics;
        }

        /// <summary>
        /// Builds a native collection from either names or ids. The intermediate list and the pins
        /// or UUIDs are freed in finally blocks even on success, which leaves only the returned
        /// collection for the caller to destroy with DestroyTopicCollection.
        /// </summary>
        private static IntPtr NewNativeTopicCollection(TopicCollection topics, string operation)
        {
            if (topics is TopicCollection.TopicNameCollection names)
            {
                var pins = new List<Utf8Marshal.PinnedUtf8String>();
                IntPtr list = IntPtr.Zero;
                try
                {
                    list = NewTopicNameList(names.TopicNames(), nameof(topics), pins);
                    var error = IntPtr.Zero;
                    IntPtr collection = NativeMethods.TopicCollectionOfTopicNames(list, out error);
                    KafkaException.ThrowIfFfiFailed(ref error);
                    return collection;
                }
                finally { DestroyList(list); ReleasePins(pins); }
            }

            if (topics is TopicCollection.TopicIdCollection idCollection)
            {
                // Slots for UUIDs not yet created stay zero, and DestroyUuid skips zero. The
                // finally loop can therefore run over the whole array after a failure partway
                // through.
                IntPtr[] uuids = new IntPtr[idCollection.TopicIds().Count];
                IntPtr list = IntPtr.Zero;
                try
                {
                    int index = 0;
                    foreach (Uuid id in idCollection.TopicIds())
                    {
                        var uuidError = IntPtr.Zero;
                        // Casting the signed halves to ulong keeps their bit pattern in the
                        // default unchecked context; for example, -1 becomes 0xFFFFFFFFFFFFFFFF.
                        uuids[index++] = NativeMethods.UuidNew((ulong)id.GetMostSignificantBits(), (ulong)id.GetLeastSignificantBits(), out uuidError);
                        KafkaException.ThrowIfFfiFailed(ref uuidError);
                    }

                    list = NewList(uuids);
                    var error = IntPtr.Zero;
                    IntPtr collection = NativeMethods.TopicCollectionOfTopicIds(list, out error);
                    KafkaException.ThrowIfFfiFailed(ref error);
                    return collection;
                }
                finally
                {
                    DestroyList(list);
                    foreach (IntPtr uuid in uuids) DestroyUuid(uuid);
                }
            }

            // Reached for null topics or any other TopicCollection subclass. The operation name is
            // appended to the message.
            throw new IllegalArgumentException("The TopicCollection: null provided did not match any supported classes for " + operation + ".");
        }

        /// <summary>
        /// Sizes the pointer array from what DistinctNames returns. Each name is pinned as UTF-8
        /// and its pointer is added to a new native list.
        /// </summary>
        private static IntPtr NewTopicNameList(IReadOnlyCollection<string> topicNames, string parameterName, List<Utf8Marshal.PinnedUtf8String> pins)
        {
            var distinctNames = DistinctNames(topicNames, parameterName);
            IntPtr[] pointers = new IntPtr[distinctNames.Count];
            for (int i = 0; i < pointers.Length; i++)
            {
                var pinned = Utf8Marshal.Pin(distinctNames[i]);
                // The pin joins the caller's list before anything else can fail. If a later Pin or
                // NewList throws, the caller's finally block still disposes it.
                pins.Add(pinned);
                pointers[i] = pinned.Pointer;
            }

            return NewList(pointers);
        }

        private static void ReleasePins(List<Utf8Marshal.PinnedUtf8String> pins)
        {
            foreach (var pin in pins) pin.Dispose();
        }

        /// <summary>
        /// Ignores zero, and a destroy error is freed rather than thrown, matching the other
        /// destroy helpers.
        /// </summary>
        private static void DestroyTopicCollection(IntPtr collection)
        {
            if (collection != IntPtr.Zero)
            {
                var error = IntPtr.Zero;
                NativeMethods.TopicCollectionDestroy(collection, out error);
                ReleaseError(error);
            }
        }

        private static void DestroyUuid(IntPtr uuid)
        {
            if (uuid != IntPtr.Zero)
            {
                var error = IntPtr.Zero;
                NativeMethods.UuidDestroy(uuid, out error);
                ReleaseError(error);
            }
        }

        /// <summary>
        /// Wraps the accessor's future as an owned handle. On any failure, including from
        /// CallAccessor, the result handle is disposed before rethrowing.
        /// </summary>
        private IKafkaFutureImpl<T> StartOwnedFuture<T>(SafeAdminResultHandle result, ResultFuture accessor, Func<IntPtr, T> convert)
        {
            try
            {
                return NativeFutureSource<T>.Start(SafeKafkaFutureHandle.Owned(CallAccessor(result, accessor)), convert, _flavour);
            }
            catch
            {
                result.Dispose();
                throw;
            }
        }

        /// <summary>
        /// Differs from StartOwnedFuture only in passing the result handle to
        /// SafeKafkaFutureHandle.Borrowed together with the future pointer.
        /// </summary>
        private IKafkaFutureImpl<T> StartBorrowedFuture<T>(SafeAdminResultHandle result, ResultFuture accessor, Func<IntPtr, T> convert)
        {
            try
            {
                return NativeFutureSource<T>.Start(SafeKafkaFutureHandle.Borrowed(CallAccessor(result, accessor), result), convert, _flavour);
            }
            catch
            {
                result.Dispose();
                throw;
            }
        }

        /// <summary>
        /// DangerousAddRef stops the SafeHandle from being released while the accessor uses its raw
        /// pointer, and throws if the handle is already closed. The matching release runs only if
        /// the add succeeded.
        /// </summary>
        internal static IntPtr CallAccessor(SafeAdminResultHandle result, ResultFuture accessor)
        {
            bool added = false;
            try
            {
                result.DangerousAddRef(ref added);
                IntPtr error = IntPtr.Zero;
                IntPtr future = accessor(result.DangerousGetHandle(), out error);
                KafkaException.ThrowIfFfiFailed(ref error);
                return future;
            }
            finally { if (added) result.DangerousRelease(); }
        }

        /// <summary>
        /// Keyed variant of CallAccessor with the same reference-count bracketing; the key pointer
        /// is passed through to the accessor.
        /// </summary>
        internal static IntPtr CallAccessor(SafeAdminResultHandle result, KeyedResultFuture accessor, IntPtr key)
        {
            bool added = false;
            try
            {
                result.DangerousAddRef(ref added);
                IntPtr error = IntPtr.Zero;
                IntPtr future = accessor(result.DangerousGetHandle(), key, out error);
                KafkaException.ThrowIfFfiFailed(ref error);
                return future;
            }
            finally { if (added) result.DangerousRelease(); }
        }

        /// <summary>
        /// Takes ownership of options, which are freed in the finally block whether the call
        /// succeeds or throws. The raw result is wrapped in a SafeAdminResultHandle only after a
        /// successful call, so a failed call leaves no handle behind.
        /// </summary>
        private SafeAdminResultHandle CallWithOptions(IntPtr options, AdminOptionsMarshal.Destroy destroyOptions, RpcWithOptions call, SafeAdminResultHandle.Destroy destroyResult)
        {
            IntPtr result;
            try
            {
                IntPtr error = IntPtr.Zero;
                // The call delegates for DeleteTopics, DescribeTopics and DescribeProducers close
                // over lists built by their callers, which must stay alive until this returns.
                result = call(_handle, options, out error);
                KafkaException.ThrowIfFfiFailed(ref error);
            }
            finally
            {
                AdminOptionsMarshal.Free(options, destroyOptions);
            }

            return new SafeAdminResultHandle(result, destroyResult);
        }

        internal (IReadOnlyDictionary<TopicPartition, IKafkaFutureImpl<DescribeProducersResult.PartitionProducerState>>, SafeAdminResultHandle)
        DescribeProducers(IReadOnlyCollection<TopicPartition> partitions, DescribeProducersOptions options)
        {
            EnterUse();
            try
            {
                // The null check sits inside the try block, so ExitUse still runs when it throws.
                if (partitions == null) throw new ArgumentNullException(nameof(partitions));
                var distinct = DistinctPartitions(partitions, nameof(partitions));
                IntPtr[] nativePartitions = new IntPtr[distinct.Count];
                IntPtr list = IntPtr.Zero;
                try
                {
                    // Slots not yet filled stay zero if creating a partition throws partway
                    // through the loop.
                    for (int i = 0; i < distinct.Count; i++) nativePartitions[i] = NewNativeTopicPartition(distinct[i]);
                    list = NewList(nativePartitions);
                    var result = CallWithOptions(NewDescribeProducersOptions(options), s_destroyDescribeProducersOptions, delegate(SafeAdminClientHandle handle, IntPtr native, out IntPtr e) { return NativeMethods.AdminDescribeProducers(handle, list, native, out e); }, s_destroyDescribeProducersResult);
                    // The return value is evaluated before the finally block runs, so
                    // StartPartitionProducerStates sees the native partitions while they still
                    // exist. They are destroyed only afterwards.
                    return (StartPartitionProducerStates(result, distinct, nativePartitions), result);
                }
                finally
                {
                    DestroyList(list);
                    foreach (IntPtr p in nativePartitions) DestroyTopicPartition(p);
                }
            }
            finally { ExitUse(); }
        }

        /// <summary>
        /// Follows the same pattern as the other option builders, applying recorded setters through
        /// s_setDescribeProducersOption.
        /// </summary>
        internal static IntPtr NewDescribeProducersOptions(DescribeProducersOptions options) => AdminOptionsMarshal.Build(s_newDescribeProducersOptions, options, options?.Setters, s_setDescribeProducersOption, s_destroyDescribeProducersOptions);
        internal static void FreeDescribeProducersOptions(IntPtr native) => AdminOptionsMarshal.Free(native, s_destroyDescribeProducersOptions);
    }
}
