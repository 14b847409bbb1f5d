/*
 * Turns admin requests for ACLs and configuration resources into native C calls and returns
 * futures for their results. Each request method first checks its input: it rejects nulls and
 * strings that contain NUL characters, and it drops duplicates while keeping first-seen order.
 * This means bad input throws before any native object is allocated or any request is submitted.
 * The method then builds native copies of the input, submits them with natively built options
 * through CallWithOptions, and frees the native input copies in a finally block once that call
 * returns. Futures are started on the returned result handle, either one per distinct input key or
 * one for the whole result, and the handle is returned alongside them.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text.Json;
using Confluent.Kafka.Admin;
using Confluent.Kafka.Common;
using Confluent.Kafka.Common.Acl;
using Confluent.Kafka.Common.Config;
using Confluent.Kafka.Internal.Interop;

namespace Confluent.Kafka.Internal
{
    /// <summary>
    /// An AdminClient bound to the C library. Each request method submits a C op
    /// with its options and an event queue; the request call returns immediately
    /// and hands back the future(s) together with the result handle.
    /// </summary>
    internal sealed partial class NativeAdminClient : IDisposable
    {
        private const int UnsetTimeoutMs = -1;
        private const string SyncDrainThreadName = "kafka-admin-client-thread";
        private const string AsyncDrainThreadName = "confluent-kafka-admin-pump";
        private const string CloseNegativeTimeoutMessage = "The timeout cannot be negative.";
        private const string ClosedMessage = "Cannot accept new calls when AdminClient is closing.";
        private readonly SafeAdminClientHandle _handle;
        private readonly CompletionThread _completion;
        private readonly bool _isMock;
        private readonly AdminFlavour _flavour;
        private int _closed;

        #region Create ACLs
        /// <summary>
        /// Submits a native create-ACLs request.  Submission returns immediately; each
        /// distinct input binding in the returned map yields a future.
        /// </summary>
        internal (IReadOnlyDictionary<AclBinding, IKafkaFutureImpl<object>> futures, SafeAdminResultHandle result)
            CreateAcls(IEnumerable<AclBinding> acls, CreateAclsOptions options)
        {
            // EnterUse runs before the argument checks, and ExitUse sits in the outer finally. So
            // even an ArgumentNullException from the null check leaves through ExitUse, and the
            // pair stays balanced on every exit path.
            EnterUse();
            try
            {
                if (acls == null) throw new ArgumentNullException(nameof(acls));

                // Validation and de-duplication happen before any native allocation. A null
                // binding, or a NUL in a pattern name, principal or host, throws here while
                // nothing native exists to free. For input [A, B, A], unique is [A, B], so two
                // native bindings are built and two futures come back.
                var unique = DistinctBindings(acls, nameof(acls));
                // The array is sized from the de-duplicated list, so the native list carries each
                // binding once. Slots not yet filled stay IntPtr.Zero if building stops part way.
                var natives = new IntPtr[unique.Count];
                var list = IntPtr.Zero;
                SafeAdminResultHandle handle;
                try
                {
                    for (int i = 0; i < natives.Length; i++)
                    {
                        // Bindings are built in the order of unique, so the native list follows
                        // first-seen input order.
                        natives[i] = AclMarshal.NewBinding(unique[i]);
                    }
                    list = NewList(natives);
                    // The options are built natively at the call site. CallWithOptions receives
                    // the destroy delegates for both the options and the result. The lambda
                    // captures list, so the native list is only read while this call runs.
                    handle = CallWithOptions(
                        NewCreateAclsOptions(options), s_destroyCreateAclsOptions,
                        (admin, opts, out err) =>
                            NativeMethods.ffi_admin_create_acls(admin, list, opts, out err),
                        s_destroyCreateAclsResult);
                }
                finally
                {
                    // This runs whether submission succeeded or threw. The list is destroyed
                    // before the bindings it was built from, and no pointer to either is kept
                    // afterwards.
                    DestroyList(list);
                    foreach (var native in natives) AclMarshal.DestroyBinding(native);
                }

                // Futures are keyed by the de-duplicated bindings under default equality, with
                // s_noValue as the value copier to match the object-typed futures.
                var futures = StartMapFutures(handle, s_createAclsValues, s_aclBindingKey,
                    EqualityComparer<AclBinding>.Default, s_noValue);
                return (futures, handle);
            }
            finally
            {
                ExitUse();
            }
        }

        /// <summary>
        /// A null options object gives a null setter list through the ?. operator, and Build
        /// receives that unchanged together with the constructor, the setter callback and the
        /// destroy delegate.
        /// </summary>
        internal static IntPtr NewCreateAclsOptions(CreateAclsOptions options)
            => AdminOptionsMarshal.Build(s_newCreateAclsOptions, options, options?.Setters,
                s_setCreateAclsOption, s_destroyCreateAclsOptions);

        internal static void FreeCreateAclsOptions(IntPtr native)
            => AdminOptionsMarshal.Free(native, s_destroyCreateAclsOptions);

        /// <summary>
        /// This is called with one recorded setter name at a time, and names are matched with
        /// nameof. Only TimeoutMs has a native setter here, and any other name throws
        /// InvalidOperationException. Native failures travel back through outErr instead of being
        /// thrown here.
        /// </summary>
        private static void SetCreateAclsOption(IntPtr native, CreateAclsOptions options, string setter, ref IntPtr outErr)
        {
            if (setter == nameof(CreateAclsOptions.TimeoutMs))
            {
                // ToNativeTimeoutMs converts the managed timeout before it is passed to the C
                // setter.
                NativeMethods.CreateAclsOptionsSetTimeoutMs(native, ToNativeTimeoutMs(options.TimeoutMs()), ref outErr);
            }
            else
            {
                throw new InvalidOperationException($"CreateAclsOptions has no C setter for {setter}.");
            }
        }
        #endregion

        #region Describe collection ACL bindings
        /// <summary>
        /// Submits a native describe-ACL-bindings request for the single filter and
        /// operation-level options.  Submission returns immediately.  The returned future
        /// completes with the collection of ACL bindings copied out of the result.
        /// </summary>
        internal (IKafkaFutureImpl<IReadOnlyCollection<AclBinding>> future, SafeAdminResultHandle result)
            DescribeAcls(AclBindingFilter filter, DescribeAclsOptions options)
        {
            EnterUse();
            try
            {
                if (filter == null) throw new ArgumentNullException(nameof(filter));
                // The pattern name, principal and host are all checked before the native filter is
                // built. A NUL character therefore throws before any native memory or request
                // exists.
                NativeStrings.Validate(filter.PatternFilter().Name(),
                    "An admin request string must not contain a NUL character: such a " +
                    "string cannot be passed to the native client unchanged.", nameof(filter));
                NativeStrings.Validate(filter.EntryFilter().Principal(),
                    "An admin request string must not contain a NUL character: such a " +
                    "string cannot be passed to the native client unchanged.", nameof(filter));
                NativeStrings.Validate(filter.EntryFilter().Host(),
                    "An admin request string must not contain a NUL character: such a " +
                    "string cannot be passed to the native client unchanged.", nameof(filter));

                // native starts as IntPtr.Zero. If NewFilter itself throws, the finally passes
                // that zero pointer to DestroyFilter.
                IntPtr native = IntPtr.Zero;
                SafeAdminResultHandle handle;
                try
                {
                    native = AclMarshal.NewFilter(filter);
                    handle = CallWithOptions(
                        NewDescribeAclsOptions(options), s_destroyDescribeAclsOptions,
                        (admin, opts, out err) =>
                            NativeMethods.ffi_admin_describe_acls(admin, native, opts, out err),
                        s_destroyDescribeAclsResult);
                }
                finally
                {
                    AclMarshal.DestroyFilter(native);
                }

                // One future covers the whole filter. s_copyOutAclBindings produces its value from
                // the result held by handle.
                return (StartBorrowedFuture(handle, s_describeAclsValues, s_copyOutAclBindings),
                    handle);
            }
            finally
            {
                ExitUse();
            }
        }

        internal static IntPtr NewDescribeAclsOptions(DescribeAclsOptions options)
            => AdminOptionsMarshal.Build(s_newDescribeAclsOptions, options, options?.Setters,
                s_setDescribeAclsOption, s_destroyDescribeAclsOptions);

        internal static void FreeDescribeAclsOptions(IntPtr native)
            => AdminOptionsMarshal.Free(native, s_destroyDescribeAclsOptions);

        /// <summary>
        /// This uses the same dispatch as the create-ACLs setter: TimeoutMs is the only name
        /// accepted, and any other name throws InvalidOperationException.
        /// </summary>
        private static void SetDescribeAclsOption(IntPtr native, DescribeAclsOptions options, string setter, ref IntPtr outErr)
        {
            if (setter == nameof(DescribeAclsOptions.TimeoutMs))
            {
                NativeMethods.DescribeAclsOptionsSetTimeoutMs(native, ToNativeTimeoutMs(options.TimeoutMs()), ref outErr);
            }
            else
            {
                throw new InvalidOperationException($"DescribeAclsOptions has no C setter for {setter}.");
            }
        }
        #endregion

        #region Delete ACLs
        /// <summary>
        /// Submits native filtered ACL deletion over an ordered unique filter collection.
        /// Each distinct input filter has its collection future in the returned map.
        /// No native request is submitted for an invalid input set.
        /// </summary>
        internal (IReadOnlyDictionary<AclBindingFilter, IKafkaFutureImpl<DeleteAclsResult.FilterResults>> futures,
            SafeAdminResultHandle result) DeleteAcls(IEnumerable<AclBindingFilter> filters, DeleteAclsOptions options)
        {
            EnterUse();
            try
            {
                if (filters == null) throw new ArgumentNullException(nameof(filters));
                // The rules match the create path: nulls and NUL characters throw, and repeated
                // filters collapse to their first occurrence, so the native request never carries
                // the same filter twice.
                var unique = DistinctFilters(filters, nameof(filters));
                var natives = new IntPtr[unique.Count];
                var list = IntPtr.Zero;
                SafeAdminResultHandle handle;
                try
                {
                    for (int i = 0; i < natives.Length; i++)
                    {
                        // Each filter is built in first-seen order. If one throws, the finally
                        // destroys the earlier ones and passes Zero for the slots not reached.
                        natives[i] = AclMarshal.NewFilter(unique[i]);
                    }
                    list = NewList(natives);
                    handle = CallWithOptions(
                        NewDeleteAclsOptions(options), s_destroyDeleteAclsOptions,
                        (admin, opts, out err) =>
                            NativeMethods.ffi_admin_delete_acls(admin, list, opts, out err),
                        s_destroyDeleteAclsResult);
                }
                finally
                {
                    // The list is destroyed before the filters it references, on both the success
                    // path and the failure path.
                    DestroyList(list);
                    foreach (var native in natives) AclMarshal.DestroyFilter(native);
                }

                // Each distinct filter gets a future keyed under default filter equality. Its
                // value is produced from the result by s_copyOutFilterResults.
                var futures = StartMapFutures(handle, s_deleteAclsValues, s_aclBindingFilterKey,
                    EqualityComparer<AclBindingFilter>.Default, s_copyOutFilterResults);
                return (futures, handle);
            }
            finally
            {
                ExitUse();
            }
        }

        internal static IntPtr NewDeleteAclsOptions(DeleteAclsOptions options)
            => AdminOptionsMarshal.Build(s_newDeleteAclsOptions, options, options?.Setters,
                s_setDeleteAclsOption, s_destroyDeleteAclsOptions);

        internal static void FreeDeleteAclsOptions(IntPtr native)
            => AdminOptionsMarshal.Free(native, s_destroyDeleteAclsOptions);

        private static void SetDeleteAclsOption(IntPtr native, DeleteAclsOptions options, string setter, ref IntPtr outErr)
        {
            // Only TimeoutMs maps to a native setter; any other recorded name throws.
            if (setter == nameof(DeleteAclsOptions.TimeoutMs))
            {
                NativeMethods.DeleteAclsOptionsSetTimeoutMs(native, ToNativeTimeoutMs(options.TimeoutMs()), ref outErr);
            }
            else
            {
                throw new InvalidOperationException($"DeleteAclsOptions has no C setter for {setter}.");
            }
        }

        /// <summary>
        /// Walks the input once and validates every element, including later duplicates, before the
        /// duplicate check. The HashSet decides membership while the List keeps first-seen order.
        /// An empty input yields an empty list, and a null element throws with the given parameter
        /// name.
        /// </summary>
        private static List<AclBinding> DistinctBindings(IEnumerable<AclBinding> acls, string parameterName)
        {
            var list = new List<AclBinding>();
            var seen = new HashSet<AclBinding>();
            foreach (var acl in acls)
            {
                if (acl == null) throw new ArgumentNullException(parameterName, parameterName + " must not contain null");
                NativeStrings.Validate(acl.Pattern().Name(),
                    "An admin request string must not contain a NUL character: such a " +
                    "string cannot be passed to the native client unchanged.", parameterName);
                NativeStrings.Validate(acl.Entry().Principal(),
                    "An admin request string must not contain a NUL character: such a " +
                    "string cannot be passed to the native client unchanged.", parameterName);
                NativeStrings.Validate(acl.Entry().Host(),
                    "An admin request string must not contain a NUL character: such a " +
                    "string cannot be passed to the native client unchanged.", parameterName);
                if (seen.Add(acl)) list.Add(acl);
            }
            return list;
        }

        /// <summary>
        /// Works like DistinctBindings but for filters: every element is validated, and only the
        /// first of equal filters is kept, in input order.
        /// </summary>
        private static List<AclBindingFilter> DistinctFilters(IEnumerable<AclBindingFilter> filters, string parameterName)
        {
            var list = new List<AclBindingFilter>();
            var seen = new HashSet<AclBindingFilter>();
            foreach (var filter in filters)
            {
                if (filter == null) throw new ArgumentNullException(parameterName, parameterName + " must not contain null");
                NativeStrings.Validate(filter.PatternFilter().Name(),
                    "An admin request string must not contain a NUL character: such a " +
                    "string cannot be passed to the native client unchanged.", parameterName);
                NativeStrings.Validate(filter.EntryFilter().Principal(),
                    "An admin request string must not contain a NUL character: such a " +
                    "string cannot be passed to the native client unchanged.", parameterName);
                NativeStrings.Validate(filter.EntryFilter().Host(),
                    "An admin request string must not contain a NUL character: such a " +
                    "string cannot be passed to the native client unchanged.", parameterName);
                if (seen.Add(filter)) list.Add(filter);
            }
            return list;
        }
        #endregion

        #region Describe configs
        /// <summary>
        /// Submits a request for a duplicate-free set of <see cref="ConfigResource"/>s.
        /// Submission returns immediately. Every requested resource has its own
        /// <see cref="Admin.Config"/> future. No request is submitted until every
        /// native resource is built.
        /// </summary>
        internal (IReadOnlyDictionary<ConfigResource, IKafkaFutureImpl<Admin.Config>> futures,
            SafeAdminResultHandle result) DescribeConfigs(
            IReadOnlyCollection<ConfigResource> resources, DescribeConfigsOptions options)
        {
            EnterUse();
            try
            {
                if (resources == null) throw new ArgumentNullException(nameof(resources));
                // s_configResourceComparer is used here and again for the futures map, so
                // de-duplication and future lookup agree on what counts as the same resource.
                var unique = DistinctResources(resources, nameof(resources));
                var natives = new IntPtr[unique.Count];
                var list = IntPtr.Zero;
                SafeAdminResultHandle handle;
                try
                {
                    for (int i = 0; i < natives.Length; i++)
                    {
                        // Every native resource is built before the list or the request exists. If
                        // Build throws part way, the finally still destroys the resources already
                        // made.
                        natives[i] = ConfigResourceMarshal.Build(unique[i]);
                    }
                    list = NewList(natives);
                    handle = CallWithOptions(
                        NewDescribeConfigsOptions(options), s_destroyDescribeConfigsOptions,
                        (admin, opts, out err) =>
                            NativeMethods.ffi_admin_describe_configs(admin, list, opts, out err),
                        s_destroyDescribeConfigsResult);
                }
                finally
                {
                    // The list is freed before the resources it holds, then each native resource
                    // is destroyed.
                    DestroyList(list);
                    foreach (var native in natives) ConfigResourceMarshal.Destroy(native);
                }

                // One Config future per distinct resource, keyed with the same comparer used for
                // de-duplication. Each future's value comes from s_copyOutConfig.
                var futures = StartMapFutures(handle, s_describeConfigsValues, s_configResourceKey,
                    s_configResourceComparer, s_copyOutConfig);
                return (futures, handle);
            }
            finally
            {
                ExitUse();
            }
        }

        internal static IntPtr NewDescribeConfigsOptions(DescribeConfigsOptions options)
            => AdminOptionsMarshal.Build(s_newDescribeConfigsOptions, options, options?.Setters,
                s_setDescribeConfigsOption, s_destroyDescribeConfigsOptions);

        internal static void FreeDescribeConfigsOptions(IntPtr native)
            => AdminOptionsMarshal.Free(native, s_destroyDescribeConfigsOptions);

        private static void SetDescribeConfigsOption(IntPtr native, DescribeConfigsOptions options,
            string setter, ref IntPtr outErr)
        {
            // Each case returns right after its native call. Only the default case throws, for a
            // name with no matching C setter.
            switch (setter)
            {
                case nameof(DescribeConfigsOptions.TimeoutMs):
                    NativeMethods.DescribeConfigsOptionsSetTimeoutMs(
                        native, ToNativeTimeoutMs(options.TimeoutMs()), ref outErr);
                    return;
                case nameof(DescribeConfigsOptions.IncludeSynonyms):
                    // Only a value equal to true is sent as 1; every other value is sent as 0.
                    NativeMethods.DescribeConfigsOptionsSetIncludeSynonyms(
                        native, options.IncludeSynonyms() == true ? (sbyte)1 : (sbyte)0, ref outErr);
                    return;
                case nameof(DescribeConfigsOptions.IncludeDocumentation):
                    // The same true-only mapping as for synonyms is applied to the documentation
                    // flag.
                    NativeMethods.DescribeConfigsOptionsSetIncludeDocumentation(
                        native, options.IncludeDocumentation() == true ? (sbyte)1 : (sbyte)0, ref outErr);
                    return;
                default:
                    throw new InvalidOperationException($"DescribeConfigsOptions has no C setter for {setter}.");
            }
        }
        #endregion

        #region Incremental alter configs
        /// <summary>
        /// Submits native incremental alteration over an ordered dictionary of resources,
        /// including resources with no operations.  Submission returns immediately.  Every
        /// input resource has its future in the returned map.  Duplicate resources coalesce
        /// before the request.  No native request is submitted for invalid input.
        /// </summary>
        internal (IReadOnlyDictionary<ConfigResource, IKafkaFutureImpl<object>> futures, SafeAdminResultHandle result)
            IncrementalAlterConfigs(IReadOnlyDictionary<ConfigResource, IReadOnlyCollection<AlterConfigOp>> configs,
                AlterConfigsOptions options)
        {
            EnterUse();
            try
            {
                if (configs == null) throw new ArgumentNullException(nameof(configs));
                // resources keeps first-seen order for building the request. operations maps each
                // resource, under s_configResourceComparer, to the operations gathered for it.
                var resources = new List<ConfigResource>(configs.Count);
                var operations = new Dictionary<ConfigResource, List<AlterConfigOp>>(
                    configs.Count, s_configResourceComparer);
                foreach (var resourceOps in configs)
                {
                    // Keys, values and operations are checked in turn. A failure anywhere throws
                    // before the native map is created.
                    if (resourceOps.Key == null)
                        throw new ArgumentNullException(nameof(configs), "configs must not contain null");
                    NativeStrings.Validate(resourceOps.Key.Name(),
                        "An admin request string must not contain a NUL character: such a " +
                        "string cannot be passed to the native client unchanged.", nameof(configs));
                    if (resourceOps.Value == null)
                        throw new ArgumentNullException(nameof(configs), "configs must not contain null");
                    List<AlterConfigOp> queue;
                    // Resources that are equal under the comparer share one queue. For entries
                    // R1:[a], R2:[], R1b:[b] with R1b equal to R1, resources becomes [R1, R2] and
                    // R1's queue becomes [a, b]. R2 still gets an empty queue, and so its own
                    // future.
                    if (!operations.TryGetValue(resourceOps.Key, out queue))
                    {
                        queue = new List<AlterConfigOp>(resourceOps.Value.Count);
                        operations.Add(resourceOps.Key, queue);
                        resources.Add(resourceOps.Key);
                    }
                    foreach (var op in resourceOps.Value)
                    {
                        if (op == null)
                            throw new ArgumentNullException(nameof(configs), "configs must not contain null");
                        // Both the name and the value of each entry are validated. The op is
                        // queued only after both pass.
                        NativeStrings.Validate(op.ConfigEntry().Name(),
                            "An admin request string must not contain a NUL character: such a " +
                            "string cannot be passed to the native client unchanged.", nameof(configs));
                        NativeStrings.Validate(op.ConfigEntry().Value(),
                            "An admin request string must not contain a NUL character: such a " +
                            "string cannot be passed to the native client unchanged.", nameof(configs));
                        queue.Add(op);
                    }
                }

                // NewAlterConfigOp appends to pins and entries as it builds each op, so every
                // pinned string and native config entry it creates can be released in the finally.
                var pins = new List<Utf8Marshal.PinnedUtf8String>();
                var entries = new List<IntPtr>();
                var natives = new List<IntPtr>();
                // Both arrays are sized by the number of distinct resources. Slots not reached
                // when building stops stay IntPtr.Zero.
                var resourceNatives = new IntPtr[resources.Count];
                var queueNatives = new IntPtr[resources.Count];
                var map = IntPtr.Zero;
                SafeAdminResultHandle handle;
                try
                {
                    map = NewMap();
                    for (int i = 0; i < resources.Count; i++)
                    {
                        resourceNatives[i] = ConfigResourceMarshal.Build(resources[i]);
                        // Each resource gets its own list, created empty even when it has no
                        // operations, so the resource still appears in the native map.
                        queueNatives[i] = NewList(Array.Empty<IntPtr>());
                        foreach (var op in operations[resources[i]])
                        {
                            var native = NewAlterConfigOp(op, pins, entries);
                            // The op is recorded in natives before it is appended, so it is
                            // destroyed even if ListAdd throws.
                            natives.Add(native);
                            ListAdd(queueNatives[i], native);
                        }
                        // The pair is put into the map only after all of the resource's ops are in
                        // its list.
                        MapPut(map, resourceNatives[i], queueNatives[i]);
                    }
                    handle = CallWithOptions(
                        NewAlterConfigsOptions(options), s_destroyAlterConfigsOptions,
                        (admin, opts, out err) =>
                            NativeMethods.ffi_admin_incremental_alter_configs(
                                admin, map, opts, out err),
                        s_destroyAlterConfigsResult);
                }
                finally
                {
                    // Teardown runs in this order: the map first, then each resource's list and
                    // resource, then the ops, then the config entries. The pinned strings come
                    // last, after every native object built while they were pinned is gone.
                    DestroyMap(map);
                    for (int i = 0; i < resources.Count; i++)
                    {
                        DestroyList(queueNatives[i]);
                        ConfigResourceMarshal.Destroy(resourceNatives[i]);
                    }
                    foreach (var native in natives) DestroyAlterConfigOp(native);
                    foreach (var native in entries) DestroyConfigEntry(native);
                    ReleasePins(pins);
                }
                // Futures are keyed the same way as the coalescing above, so a resource listed
                // twice in the input still has exactly one future.
                var futures = StartMapFutures(handle, s_alterConfigsValues, s_configResourceKey,
                    s_configResourceComparer, s_noValue);
                return (futures, handle);
            }
            finally
            {
                ExitUse();
            }
        }

        internal static IntPtr NewAlterConfigsOptions(AlterConfigsOptions options)
            => AdminOptionsMarshal.Build(s_newAlterConfigsOptions, options, options?.Setters,
                s_setAlterConfigsOption, s_destroyAlterConfigsOptions);

        internal static void FreeAlterConfigsOptions(IntPtr native)
            => AdminOptionsMarshal.Free(native, s_destroyAlterConfigsOptions);

        private static void SetAlterConfigsOption(IntPtr native, AlterConfigsOptions options,
            string setter, ref IntPtr outErr)
        {
            switch (setter)
            {
                case nameof(AlterConfigsOptions.TimeoutMs):
                    NativeMethods.AlterConfigsOptionsSetTimeoutMs(
                        native, ToNativeTimeoutMs(options.TimeoutMs()), ref outErr);
                    return;
                case nameof(AlterConfigsOptions.ValidateOnly):
                    NativeMethods.AlterConfigsOptionsSetValidateOnly(
                        native, options.ShouldValidateOnly() ? (sbyte)1 : (sbyte)0, ref outErr);
                    return;
                default:
                    throw new InvalidOperationException($"AlterConfigsOptions has no C setter for {setter}.");
            }
        }
        #endregion

        #region List config resources
        /// <summary>
        /// Submits a query for a duplicate-free set of resource types, or for all
        /// resources. Submission returns immediately. The all-resource form sends
        /// a null native list. The returned future completes with the copied
        /// collection of resources.
        /// </summary>
        internal (IKafkaFutureImpl<IReadOnlyCollection<ConfigResource>> future,
            SafeAdminResultHandle result) ListConfigResources(
            IReadOnlyCollection<ConfigResourceType> configResourceTypes, ListConfigResourcesOptions options)
        {
            EnterUse();
            try
            {
                // This runs before anything native is allocated. A null collection gives an empty
                // list here, and repeated types keep their first occurrence.
                var unique = DistinctTypes(configResourceTypes);
                var typeNatives = new IntPtr[unique.Count];
                for (int i = 0; i < typeNatives.Length; i++)
                {
                    // Each distinct type is converted to its native form in first-seen order.
                    typeNatives[i] = ConfigResourceMarshal.NativeType(unique[i]);
                }

                // Null and empty are treated differently. A null collection sends IntPtr.Zero, the
                // all-resources form, while an empty collection sends a non-null empty native
                // list.
                IntPtr list = configResourceTypes == null ? IntPtr.Zero : NewList(typeNatives);
                SafeAdminResultHandle handle;
                try
                {
                    handle = CallWithOptions(
                        NewListConfigResourcesOptions(options), s_destroyListConfigResourcesOptions,
                        (admin, opts, out err) =>
                            NativeMethods.ffi_admin_list_config_resources(admin, list, opts, out err),
                        s_destroyListConfigResourcesResult);
                }
                finally
                {
                    // DestroyList also receives IntPtr.Zero when the all-resources form was used.
                    DestroyList(list);
                }

                // A single future is started with s_listConfigResourcesAll, and its value comes
                // from s_copyOutConfigResources.
                return (StartOwnedFuture(handle, s_listConfigResourcesAll, s_copyOutConfigResources),
                    handle);
            }
            finally
            {
                ExitUse();
            }
        }

        internal static IntPtr NewListConfigResourcesOptions(ListConfigResourcesOptions options)
            => AdminOptionsMarshal.Build(s_newListConfigResourcesOptions, options, options?.Setters,
                s_setListConfigResourcesOption, s_destroyListConfigResourcesOptions);

        internal static void FreeListConfigResourcesOptions(IntPtr native)
            => AdminOptionsMarshal.Free(native, s_destroyListConfigResourcesOptions);

        private static void SetListConfigResourcesOption(IntPtr native, ListConfigResourcesOptions options,
            string setter, ref IntPtr outErr)
        {
            if (setter == nameof(ListConfigResourcesOptions.TimeoutMs))
            {
                // TimeoutMs is the only name with a native setter; every other name throws.
                NativeMethods.ListConfigResourcesOptionsSetTimeoutMs(
                    native, ToNativeTimeoutMs(options.TimeoutMs()), ref outErr);
            }
            else
            {
                throw new InvalidOperationException(
                    $"ListConfigResourcesOptions has no C setter for {setter}.");
            }
        }

        /// <summary>
        /// Reads the size first, then fetches each element by index. err is checked after every
        /// native call, so the first failure throws and the partial list is dropped. A size of zero
        /// returns an empty list without any ListGet call.
        /// </summary>
        internal static IReadOnlyCollection<ConfigResource> CopyOutConfigResources(IntPtr list)
        {
            var err = IntPtr.Zero;
            int count = NativeMethods.ListSize(list, ref err);
            KafkaException.ThrowIfFfiFailed(ref err);
            var resources = new List<ConfigResource>(count);
            for (int i = 0; i < count; i++)
            {
                var native = NativeMethods.ListGet(list, i, ref err);
                KafkaException.ThrowIfFfiFailed(ref err);
                // Each element is converted into a managed ConfigResource with
                // ConfigResourceMarshal.CopyOut before being added.
                resources.Add(ConfigResourceMarshal.CopyOut(native));
            }
            return resources;
        }

        private static List<ConfigResource> DistinctResources(IReadOnlyCollection<ConfigResource> resources,
            string parameterName)
        {
            // The list is sized to the input count, which is the upper bound on the result.
            // Equality comes from s_configResourceComparer, so resources it treats as equal
            // collapse to the first one seen.
            var list = new List<ConfigResource>(resources.Count);
            var seen = new HashSet<ConfigResource>(s_configResourceComparer);
            foreach (var resource in resources)
            {
                if (resource == null)
                    throw new ArgumentNullException(parameterName, parameterName + " must not contain null");
                NativeStrings.Validate(resource.Name(),
                    "An admin request string must not contain a NUL character: such a string cannot be " +
                    "passed to the native client unchanged.", parameterName);
                // Validation runs before the duplicate check, so every element's name is checked,
                // not just the first occurrences.
                if (seen.Add(resource)) list.Add(resource);
            }
            return list;
        }

        private static List<ConfigResourceType> DistinctTypes(IReadOnlyCollection<ConfigResourceType> types)
        {
            // A null collection gives capacity 0, and the early return yields an empty list.
            // ListConfigResources tells this apart from an empty input by checking the original
            // collection, not this result.
            var list = new List<ConfigResourceType>(types != null ? types.Count : 0);
            if (types == null) return list;
            var seen = new HashSet<ConfigResourceType>();
            foreach (var type in types)
            {
                // Each type goes through TypeFromId on its integer value, and de-duplication works
                // on the normalised result. Two inputs that normalise to the same type therefore
                // keep only the first.
                var normalised = ConfigResourceMarshal.TypeFromId((int)type);
                if (seen.Add(normalised)) list.Add(normalised);
            }
            return list;
        }
        #endregion
    }
}
