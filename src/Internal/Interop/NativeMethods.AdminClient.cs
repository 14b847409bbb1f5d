/*
 * Declares the P/Invoke entry points for the admin side of the confluent_kafka native library, all
 * cdecl. Most operations follow one cycle: make an options handle, set its fields, pass it with
 * the admin handle and inputs to the entry call, read the returned result handle through its
 * accessors, then release the handles through their destroy bindings. Except for the admin client
 * and the mock builder, which cross as SafeHandle types, handles are raw IntPtr values that the
 * runtime never frees, so each one has to reach its destroy binding. Every _err binding reports
 * failure through its trailing error slot.
 */
using System;
using System.Runtime.InteropServices;

namespace Confluent.Kafka.Internal.Interop
{
    /// <summary>
    ///     Bindings for the admin area of the native client core: the admin client and its callbacks, the option, entry
    ///     and result functions of each operation, the admin value objects and the mock admin client.
    /// </summary>
    /// <remarks>
    ///     The error slot is out where a function is bound to, or called for, a delegate of NativeAdminClient that
    ///     declares it out (entry calls and result future accessors); it is ref everywhere else.
    /// </remarks>
    internal static partial class NativeMethods
    {
        /// <summary>Admin client lifecycle: configuration, creation, destruction, callback draining and close (the two closers take no error slot).</summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_AdminClientConfig_new_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr AdminClientConfigNew(IntPtr configs, ref IntPtr outErr);

        /// <summary>
        /// Releases the config handle returned by AdminClientConfigNew; it is a raw IntPtr with no
        /// finalizer, so nothing else frees it.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_AdminClientConfig_destroy_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void AdminClientConfigDestroy(IntPtr adminClientConfig, ref IntPtr outErr);

        /// <summary>
        /// Takes that config handle and returns the admin client as a raw IntPtr, while the
        /// operation bindings below expect a SafeAdminClientHandle.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_AdminClient_create_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr AdminClientCreate(IntPtr config, ref IntPtr outErr);

        /// <summary>
        /// Unlike every other binding that takes the admin, this one takes the raw pointer rather
        /// than SafeAdminClientHandle, so it can be called with the value a handle wraps.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_Admin_destroy_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void AdminDestroy(IntPtr admin, ref IntPtr outErr);

        /// <summary>
        /// The NotifyCallback delegate is marshalled to a native function pointer, so the caller
        /// must keep the delegate referenced for as long as native code may call it; otherwise the
        /// garbage collector can reclaim it. The opaque pointer is handed over together with it.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_Admin_setCallbacksNotify_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void AdminSetCallbacksNotify(SafeAdminClientHandle admin, CompletionThread.NotifyCallback notify, IntPtr opaque, ref IntPtr outErr);

        /// <summary>
        /// Returns a plain int. Passing the SafeAdminClientHandle keeps the handle from being
        /// released while the call runs, as it does for every binding that takes one.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_Admin_executeCallbacks_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int AdminExecuteCallbacks(SafeAdminClientHandle admin, ref IntPtr outErr);

        /// <summary>
        /// The AdminVoidCallback delegate becomes a function pointer and must stay referenced until
        /// native code has called it back, for the same garbage-collection reason as the notify
        /// hook.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_Admin_closeCb_cb", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void AdminCloseCb(SafeAdminClientHandle admin, AdminVoidCallback callback, IntPtr opaque);

        /// <summary>
        /// Same as AdminCloseCb plus a timeout in long milliseconds, which is wider than the int
        /// timeouts taken by the options setters.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_Admin_closeWithTimeoutCb_cb", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void AdminCloseWithTimeoutCb(SafeAdminClientHandle admin, long timeoutMs, AdminVoidCallback callback, IntPtr opaque);

        /// <summary>CreateAcls: ACL bindings created from a list of AclBinding handles; options, entry call and result accessors.</summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_CreateAclsOptions_new_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr CreateAclsOptionsNew(ref IntPtr outErr);

        /// <summary>
        /// The timeout is an int of milliseconds, so the largest value is 2,147,483,647 ms, about
        /// 24.8 days; a longer TimeSpan has to be narrowed before this call.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_CreateAclsOptions_setTimeoutMs_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void CreateAclsOptionsSetTimeoutMs(IntPtr options, int timeoutMs, ref IntPtr outErr);

        /// <summary>
        /// Releases the IntPtr from CreateAclsOptionsNew; the runtime never frees raw handles like
        /// this one.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_CreateAclsOptions_destroy_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void CreateAclsOptionsDestroy(IntPtr options, ref IntPtr outErr);

        /// <summary>
        /// Entry call: acls is one list handle of AclBinding handles. The error slot is out, so the
        /// caller need not initialize it.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_Admin_createAcls_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr ffi_admin_create_acls(SafeAdminClientHandle admin, IntPtr acls, IntPtr options, out IntPtr outErr);

        /// <summary>
        /// Reads the values of the result handle returned by the entry call, through an out error
        /// slot like every result accessor here.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_CreateAclsResult_values_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr CreateAclsResultValues(IntPtr result, out IntPtr outErr);

        /// <summary>
        /// Releases the result handle; its error slot is ref, so the variable passed must already
        /// be assigned.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_CreateAclsResult_destroy_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void CreateAclsResultDestroy(IntPtr result, ref IntPtr outErr);

        /// <summary>DescribeAcls: ACL bindings matching one AclBindingFilter; options, entry call and result accessors.</summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_DescribeAclsOptions_new_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr DescribeAclsOptionsNew(ref IntPtr outErr);

        /// <summary>
        /// Same int-millisecond limit as the CreateAcls setter, about 24.8 days at most.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_DescribeAclsOptions_setTimeoutMs_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void DescribeAclsOptionsSetTimeoutMs(IntPtr options, int timeoutMs, ref IntPtr outErr);

        /// <summary>
        /// Releases the options handle from DescribeAclsOptionsNew.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_DescribeAclsOptions_destroy_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void DescribeAclsOptionsDestroy(IntPtr options, ref IntPtr outErr);

        /// <summary>
        /// Takes a single AclBindingFilter handle, whereas the create and delete calls take list
        /// handles.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_Admin_describeAcls_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr ffi_admin_describe_acls(SafeAdminClientHandle admin, IntPtr filter, IntPtr options, out IntPtr outErr);

        /// <summary>
        /// Returns the matching bindings as one handle, through an out error slot.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_DescribeAclsResult_values_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr DescribeAclsResultValues(IntPtr result, out IntPtr outErr);

        /// <summary>
        /// Releases the DescribeAcls result handle after its values have been read.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_DescribeAclsResult_destroy_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void DescribeAclsResultDestroy(IntPtr result, ref IntPtr outErr);

        /// <summary>DeleteAcls: ACL bindings deleted by a list of AclBindingFilter handles; options, entry call and result accessors.</summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_DeleteAclsOptions_new_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr DeleteAclsOptionsNew(ref IntPtr outErr);

        /// <summary>
        /// int-millisecond timeout for the DeleteAcls options.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_DeleteAclsOptions_setTimeoutMs_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void DeleteAclsOptionsSetTimeoutMs(IntPtr options, int timeoutMs, ref IntPtr outErr);

        /// <summary>
        /// Releases the DeleteAcls options handle.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_DeleteAclsOptions_destroy_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void DeleteAclsOptionsDestroy(IntPtr options, ref IntPtr outErr);

        /// <summary>
        /// filters is a list handle of AclBindingFilter handles, each one made with
        /// AclBindingFilterNew.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_Admin_deleteAcls_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr ffi_admin_delete_acls(SafeAdminClientHandle admin, IntPtr filters, IntPtr options, out IntPtr outErr);

        /// <summary>
        /// Returns the result values as one handle, with the out error slot used by result
        /// accessors.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_DeleteAclsResult_values_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr DeleteAclsResultValues(IntPtr result, out IntPtr outErr);

        /// <summary>
        /// Releases the DeleteAcls result handle.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_DeleteAclsResult_destroy_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void DeleteAclsResultDestroy(IntPtr result, ref IntPtr outErr);

        /// <summary>DescribeConfigs: configs of a list of ConfigResource handles; options, entry call and result accessors.</summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_DescribeConfigsOptions_new_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr DescribeConfigsOptionsNew(ref IntPtr outErr);

        /// <summary>
        /// The flag is an sbyte, not a marshalled bool, so it crosses as exactly one byte and a
        /// bool has to be converted first.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_DescribeConfigsOptions_setIncludeDocumentation_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void DescribeConfigsOptionsSetIncludeDocumentation(IntPtr options, sbyte includeDocumentation, ref IntPtr outErr);

        /// <summary>
        /// Same one-byte flag convention as the documentation setter.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_DescribeConfigsOptions_setIncludeSynonyms_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void DescribeConfigsOptionsSetIncludeSynonyms(IntPtr options, sbyte includeSynonyms, ref IntPtr outErr);

        /// <summary>
        /// int-millisecond timeout for DescribeConfigs.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_DescribeConfigsOptions_setTimeoutMs_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void DescribeConfigsOptionsSetTimeoutMs(IntPtr options, int timeoutMs, ref IntPtr outErr);

        /// <summary>
        /// Releases the DescribeConfigs options handle.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_DescribeConfigsOptions_destroy_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void DescribeConfigsOptionsDestroy(IntPtr options, ref IntPtr outErr);

        /// <summary>
        /// resources is one list handle of ConfigResource handles, such as those from
        /// ConfigResourceNew.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_Admin_describeConfigs_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr ffi_admin_describe_configs(SafeAdminClientHandle admin, IntPtr resources, IntPtr options, out IntPtr outErr);

        /// <summary>
        /// Returns the described configs as one handle; ConfigEntries reads the entries of a single
        /// Config handle.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_DescribeConfigsResult_values_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr DescribeConfigsResultValues(IntPtr result, out IntPtr outErr);

        /// <summary>
        /// Releases the DescribeConfigs result handle.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_DescribeConfigsResult_destroy_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void DescribeConfigsResultDestroy(IntPtr result, ref IntPtr outErr);

        /// <summary>AlterConfigs: incremental config changes, a map of ConfigResource to a list of AlterConfigOp; options, entry call and result accessors.</summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_AlterConfigsOptions_new_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr AlterConfigsOptionsNew(ref IntPtr outErr);

        /// <summary>
        /// int-millisecond timeout for the alter call.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_AlterConfigsOptions_setTimeoutMs_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void AlterConfigsOptionsSetTimeoutMs(IntPtr options, int timeoutMs, ref IntPtr outErr);

        /// <summary>
        /// Another one-byte flag; the timeout is the only other field of these options that is
        /// bound.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_AlterConfigsOptions_setValidateOnly_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void AlterConfigsOptionsSetValidateOnly(IntPtr options, sbyte validateOnly, ref IntPtr outErr);

        /// <summary>
        /// Releases the AlterConfigs options handle.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_AlterConfigsOptions_destroy_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void AlterConfigsOptionsDestroy(IntPtr options, ref IntPtr outErr);

        /// <summary>
        /// configs is one map handle pairing each ConfigResource handle with a list of
        /// AlterConfigOp handles from AlterConfigOpNew; the C# name keeps the native incremental
        /// wording.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_Admin_incrementalAlterConfigs_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr ffi_admin_incremental_alter_configs(SafeAdminClientHandle admin, IntPtr configs, IntPtr options, out IntPtr outErr);

        /// <summary>
        /// Returns the per-resource values as one handle.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_AlterConfigsResult_values_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr AlterConfigsResultValues(IntPtr result, out IntPtr outErr);

        /// <summary>
        /// Releases the AlterConfigs result handle.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_AlterConfigsResult_destroy_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void AlterConfigsResultDestroy(IntPtr result, ref IntPtr outErr);

        /// <summary>ListConfigResources: config resources, optionally restricted to a list of ConfigResourceType singletons; options, entry call and result accessors.</summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_ListConfigResourcesOptions_new_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr ListConfigResourcesOptionsNew(ref IntPtr outErr);

        /// <summary>
        /// int-millisecond timeout for ListConfigResources.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_ListConfigResourcesOptions_setTimeoutMs_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void ListConfigResourcesOptionsSetTimeoutMs(IntPtr options, int timeoutMs, ref IntPtr outErr);

        /// <summary>
        /// Releases the ListConfigResources options handle.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_ListConfigResourcesOptions_destroy_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void ListConfigResourcesOptionsDestroy(IntPtr options, ref IntPtr outErr);

        /// <summary>
        /// configResourceTypes is a list handle holding singletons of the kind
        /// ConfigResourceTypeForId returns.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_Admin_listConfigResources_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr ffi_admin_list_config_resources(SafeAdminClientHandle admin, IntPtr configResourceTypes, IntPtr options, out IntPtr outErr);

        /// <summary>
        /// The all accessor is the only reader bound for this result.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_ListConfigResourcesResult_all_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr ListConfigResourcesResultAll(IntPtr result, out IntPtr outErr);

        /// <summary>
        /// Releases the ListConfigResources result handle.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_ListConfigResourcesResult_destroy_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void ListConfigResourcesResultDestroy(IntPtr result, ref IntPtr outErr);

        /// <summary>CreateTopics: topics created from a list of NewTopic handles, with per-topic keyed accessors; options, entry call and result accessors.</summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_CreateTopicsOptions_new_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr CreateTopicsOptionsNew(ref IntPtr outErr);

        /// <summary>
        /// One-byte flag with a ref error slot, the same shape as the CreatePartitions retry
        /// setter.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_CreateTopicsOptions_setRetryOnQuotaViolation_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void CreateTopicsOptionsSetRetryOnQuotaViolation(IntPtr options, sbyte retryOnQuotaViolation, ref IntPtr outErr);

        /// <summary>
        /// int-millisecond timeout, about 24.8 days at most.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_CreateTopicsOptions_setTimeoutMs_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void CreateTopicsOptionsSetTimeoutMs(IntPtr options, int timeoutMs, ref IntPtr outErr);

        /// <summary>
        /// One-byte validate-only flag.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_CreateTopicsOptions_setValidateOnly_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void CreateTopicsOptionsSetValidateOnly(IntPtr options, sbyte validateOnly, ref IntPtr outErr);

        /// <summary>
        /// Releases the CreateTopics options handle.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_CreateTopicsOptions_destroy_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void CreateTopicsOptionsDestroy(IntPtr options, ref IntPtr outErr);

        /// <summary>
        /// newTopics is a list handle of NewTopic handles, such as those from
        /// NewTopicWithNumPartitionsReplicationFactor.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_Admin_createTopics_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr CreateTopics(SafeAdminClientHandle admin, IntPtr newTopics, IntPtr options, out IntPtr outErr);

        /// <summary>
        /// Keyed accessor: the key handle picks one entry of the result, and the out slot reports a
        /// failure of that read.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_CreateTopicsResult_config_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr CreateTopicsResultConfig(IntPtr result, IntPtr key, out IntPtr outErr);

        /// <summary>
        /// Keyed like CreateTopicsResultConfig; the partition count comes back as a handle, not as
        /// a plain int.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_CreateTopicsResult_numPartitions_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr CreateTopicsResultNumPartitions(IntPtr result, IntPtr key, out IntPtr outErr);

        /// <summary>
        /// Keyed reader; the replication factor is also returned as a handle, not as a short.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_CreateTopicsResult_replicationFactor_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr CreateTopicsResultReplicationFactor(IntPtr result, IntPtr key, out IntPtr outErr);

        /// <summary>
        /// Keyed reader of a topic id handle.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_CreateTopicsResult_topicId_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr CreateTopicsResultTopicId(IntPtr result, IntPtr key, out IntPtr outErr);

        /// <summary>
        /// Unkeyed reader that returns the whole values handle at once.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_CreateTopicsResult_values_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr CreateTopicsResultValues(IntPtr result, out IntPtr outErr);

        /// <summary>
        /// Releases the CreateTopics result handle; the keyed readers above all take this same
        /// handle.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_CreateTopicsResult_destroy_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void CreateTopicsResultDestroy(IntPtr result, ref IntPtr outErr);

        /// <summary>DeleteTopics: topics deleted by a TopicCollection or by a list of names; options, entry call and result accessors.</summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_DeleteTopicsOptions_new_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr DeleteTopicsOptionsNew(ref IntPtr outErr);

        /// <summary>
        /// Its error slot is out, while the retry setters of CreateTopics and CreatePartitions use
        /// ref, so the argument has to be passed with out here.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_DeleteTopicsOptions_setRetryOnQuotaViolation_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void DeleteTopicsOptionsSetRetryOnQuotaViolation(IntPtr options, sbyte retryOnQuotaViolation, out IntPtr outErr);

        /// <summary>
        /// Also declared with out, like every DeleteTopics setter.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_DeleteTopicsOptions_setTimeoutMs_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void DeleteTopicsOptionsSetTimeoutMs(IntPtr options, int timeoutMs, out IntPtr outErr);

        /// <summary>
        /// Releases the DeleteTopics options handle; unlike its setters, it takes the error slot by
        /// ref.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_DeleteTopicsOptions_destroy_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void DeleteTopicsOptionsDestroy(IntPtr options, ref IntPtr outErr);

        /// <summary>
        /// Takes a list handle of topic names.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_Admin_deleteTopics_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr AdminDeleteTopics(SafeAdminClientHandle admin, IntPtr topicNames, IntPtr options, out IntPtr outErr);

        /// <summary>
        /// Takes a TopicCollection handle from TopicCollectionOfTopicIds or
        /// TopicCollectionOfTopicNames instead of a plain name list.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_Admin_deleteTopicsWithOptions_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr AdminDeleteTopicsWithOptions(SafeAdminClientHandle admin, IntPtr topics, IntPtr options, out IntPtr outErr);

        /// <summary>
        /// Reader of the values keyed by topic id.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_DeleteTopicsResult_topicIdValues_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr DeleteTopicsResultTopicIdValues(IntPtr result, out IntPtr outErr);

        /// <summary>
        /// Reader of the values keyed by topic name.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_DeleteTopicsResult_topicNameValues_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr DeleteTopicsResultTopicNameValues(IntPtr result, out IntPtr outErr);

        /// <summary>
        /// Releases the DeleteTopics result handle.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_DeleteTopicsResult_destroy_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void DeleteTopicsResultDestroy(IntPtr result, ref IntPtr outErr);

        /// <summary>DescribeTopics: topics described by a TopicCollection or by a list of names; options, entry call and result accessors.</summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_DescribeTopicsOptions_new_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr DescribeTopicsOptionsNew(ref IntPtr outErr);

        /// <summary>
        /// One-byte flag whose error slot is out, as it is on every DescribeTopics setter.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_DescribeTopicsOptions_setIncludeAuthorizedOperations_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void DescribeTopicsOptionsSetIncludeAuthorizedOperations(IntPtr options, sbyte includeAuthorizedOperations, out IntPtr outErr);

        /// <summary>
        /// Plain int limit on partitions per response, set through an out error slot.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_DescribeTopicsOptions_setPartitionSizeLimitPerResponse_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void DescribeTopicsOptionsSetPartitionSizeLimitPerResponse(IntPtr options, int partitionSizeLimitPerResponse, out IntPtr outErr);

        /// <summary>
        /// int-millisecond timeout with an out error slot.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_DescribeTopicsOptions_setTimeoutMs_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void DescribeTopicsOptionsSetTimeoutMs(IntPtr options, int timeoutMs, out IntPtr outErr);

        /// <summary>
        /// Releases the DescribeTopics options handle; this binding takes ref, not out.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_DescribeTopicsOptions_destroy_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void DescribeTopicsOptionsDestroy(IntPtr options, ref IntPtr outErr);

        /// <summary>
        /// Name-list form of the describe call.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_Admin_describeTopics_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr AdminDescribeTopics(SafeAdminClientHandle admin, IntPtr topicNames, IntPtr options, out IntPtr outErr);

        /// <summary>
        /// TopicCollection form; it takes the same options handle type as the name-list form.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_Admin_describeTopicsWithOptions_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr AdminDescribeTopicsWithOptions(SafeAdminClientHandle admin, IntPtr topics, IntPtr options, out IntPtr outErr);

        /// <summary>
        /// Reader of the descriptions keyed by topic id.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_DescribeTopicsResult_topicIdValues_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr DescribeTopicsResultTopicIdValues(IntPtr result, out IntPtr outErr);

        /// <summary>
        /// Reader of the descriptions keyed by topic name.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_DescribeTopicsResult_topicNameValues_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr DescribeTopicsResultTopicNameValues(IntPtr result, out IntPtr outErr);

        /// <summary>
        /// Releases the DescribeTopics result handle.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_DescribeTopicsResult_destroy_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void DescribeTopicsResultDestroy(IntPtr result, ref IntPtr outErr);

        /// <summary>ListTopics: topic listings; options, entry call and result accessors.</summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_ListTopicsOptions_new_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr ListTopicsOptionsNew(ref IntPtr outErr);

        /// <summary>
        /// One-byte flag; the setter's error slot is out.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_ListTopicsOptions_setListInternal_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void ListTopicsOptionsSetListInternal(IntPtr options, sbyte listInternal, out IntPtr outErr);

        /// <summary>
        /// int-millisecond timeout through an out error slot.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_ListTopicsOptions_setTimeoutMs_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void ListTopicsOptionsSetTimeoutMs(IntPtr options, int timeoutMs, out IntPtr outErr);

        /// <summary>
        /// Releases the ListTopics options handle, by ref.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_ListTopicsOptions_destroy_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void ListTopicsOptionsDestroy(IntPtr options, ref IntPtr outErr);

        /// <summary>
        /// Takes only the admin and the options; there is no input list.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_Admin_listTopicsWithOptions_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr AdminListTopicsWithOptions(SafeAdminClientHandle admin, IntPtr options, out IntPtr outErr);

        /// <summary>
        /// Returns one handle that maps topic names to listings.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_ListTopicsResult_namesToListings_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr ListTopicsResultNamesToListings(IntPtr result, out IntPtr outErr);

        /// <summary>
        /// Releases the ListTopics result handle.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_ListTopicsResult_destroy_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void ListTopicsResultDestroy(IntPtr result, ref IntPtr outErr);

        /// <summary>CreatePartitions: partition increases, a map of topic name to NewPartitions; options, entry call and result accessors.</summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_CreatePartitionsOptions_new_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr CreatePartitionsOptionsNew(ref IntPtr outErr);

        /// <summary>
        /// One-byte retry flag with a ref error slot.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_CreatePartitionsOptions_setRetryOnQuotaViolation_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void CreatePartitionsOptionsSetRetryOnQuotaViolation(IntPtr options, sbyte retryOnQuotaViolation, ref IntPtr outErr);

        /// <summary>
        /// int-millisecond timeout for CreatePartitions.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_CreatePartitionsOptions_setTimeoutMs_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void CreatePartitionsOptionsSetTimeoutMs(IntPtr options, int timeoutMs, ref IntPtr outErr);

        /// <summary>
        /// One-byte validate-only flag.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_CreatePartitionsOptions_setValidateOnly_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void CreatePartitionsOptionsSetValidateOnly(IntPtr options, sbyte validateOnly, ref IntPtr outErr);

        /// <summary>
        /// Releases the CreatePartitions options handle.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_CreatePartitionsOptions_destroy_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void CreatePartitionsOptionsDestroy(IntPtr options, ref IntPtr outErr);

        /// <summary>
        /// newPartitions maps topic names to handles from NewPartitionsIncreaseTo or
        /// NewPartitionsIncreaseToWithNewAssignments.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_Admin_createPartitions_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr CreatePartitions(SafeAdminClientHandle admin, IntPtr newPartitions, IntPtr options, out IntPtr outErr);

        /// <summary>
        /// Returns the per-topic values as one handle.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_CreatePartitionsResult_values_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr CreatePartitionsResultValues(IntPtr result, out IntPtr outErr);

        /// <summary>
        /// Releases the CreatePartitions result handle.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_CreatePartitionsResult_destroy_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void CreatePartitionsResultDestroy(IntPtr result, ref IntPtr outErr);

        /// <summary>DeleteRecords: records deleted, a map of TopicPartition to RecordsToDelete; options, entry call and result accessors.</summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_DeleteRecordsOptions_new_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr DeleteRecordsOptionsNew(ref IntPtr outErr);

        /// <summary>
        /// int-millisecond timeout for DeleteRecords.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_DeleteRecordsOptions_setTimeoutMs_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void DeleteRecordsOptionsSetTimeoutMs(IntPtr options, int timeoutMs, ref IntPtr outErr);

        /// <summary>
        /// Releases the DeleteRecords options handle.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_DeleteRecordsOptions_destroy_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void DeleteRecordsOptionsDestroy(IntPtr options, ref IntPtr outErr);

        /// <summary>
        /// recordsToDelete maps TopicPartition handles to handles from RecordsToDeleteWithOffset.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_Admin_deleteRecords_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr DeleteRecords(SafeAdminClientHandle admin, IntPtr recordsToDelete, IntPtr options, out IntPtr outErr);

        /// <summary>
        /// Returns the low watermarks; DeletedRecordsLowWatermark reads one of them as a long.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_DeleteRecordsResult_lowWatermarks_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr DeleteRecordsResultLowWatermarks(IntPtr result, out IntPtr outErr);

        /// <summary>
        /// Releases the DeleteRecords result handle.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_DeleteRecordsResult_destroy_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void DeleteRecordsResultDestroy(IntPtr result, ref IntPtr outErr);

        /// <summary>ListOffsets: offsets resolved, a map of TopicPartition to OffsetSpec; options, entry call and result accessors.</summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_ListOffsetsOptions_new_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr ListOffsetsOptionsNew(ref IntPtr outErr);

        /// <summary>
        /// int-millisecond timeout for ListOffsets.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_ListOffsetsOptions_setTimeoutMs_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void ListOffsetsOptionsSetTimeoutMs(IntPtr options, int timeoutMs, ref IntPtr outErr);

        /// <summary>
        /// Releases the ListOffsets options handle.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_ListOffsetsOptions_destroy_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void ListOffsetsOptionsDestroy(IntPtr options, ref IntPtr outErr);

        /// <summary>
        /// topicPartitionOffsets maps TopicPartition handles to OffsetSpec handles, such as those
        /// from OffsetSpecEarliest, OffsetSpecLatest or OffsetSpecForTimestamp.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_Admin_listOffsets_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr ListOffsets(SafeAdminClientHandle admin, IntPtr topicPartitionOffsets, IntPtr options, out IntPtr outErr);

        /// <summary>
        /// Keyed by a TopicPartition handle; the returned info handle is read with the
        /// ListOffsetsResultInfo bindings.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_ListOffsetsResult_partitionResult_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr ListOffsetsResultPartitionResult(IntPtr result, IntPtr key, out IntPtr outErr);

        /// <summary>
        /// Releases the ListOffsets result handle.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_ListOffsetsResult_destroy_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void ListOffsetsResultDestroy(IntPtr result, ref IntPtr outErr);

        /// <summary>DescribeCluster: cluster nodes, controller, id and authorized operations; options, entry call and result accessors.</summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_DescribeClusterOptions_new_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr DescribeClusterOptionsNew(ref IntPtr outErr);

        /// <summary>
        /// One-byte flag; every DescribeCluster setter uses an out error slot.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_DescribeClusterOptions_setIncludeAuthorizedOperations_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void DescribeClusterOptionsSetIncludeAuthorizedOperations(IntPtr options, sbyte includeAuthorizedOperations, out IntPtr outErr);

        /// <summary>
        /// One-byte flag, also with an out slot.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_DescribeClusterOptions_setIncludeFencedBrokers_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void DescribeClusterOptionsSetIncludeFencedBrokers(IntPtr options, sbyte includeFencedBrokers, out IntPtr outErr);

        /// <summary>
        /// int-millisecond timeout with an out error slot.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_DescribeClusterOptions_setTimeoutMs_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void DescribeClusterOptionsSetTimeoutMs(IntPtr options, int timeoutMs, out IntPtr outErr);

        /// <summary>
        /// Releases the DescribeCluster options handle, by ref.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_DescribeClusterOptions_destroy_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void DescribeClusterOptionsDestroy(IntPtr options, ref IntPtr outErr);

        /// <summary>
        /// Besides the admin, the options are the only input.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_Admin_describeClusterWithOptions_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr AdminDescribeClusterWithOptions(SafeAdminClientHandle admin, IntPtr options, out IntPtr outErr);

        /// <summary>
        /// One of four readers that all take the same result handle; each can be called on its own.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_DescribeClusterResult_authorizedOperations_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr DescribeClusterResultAuthorizedOperations(IntPtr result, out IntPtr outErr);

        /// <summary>
        /// Reader of the cluster id, returned as a handle.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_DescribeClusterResult_clusterId_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr DescribeClusterResultClusterId(IntPtr result, out IntPtr outErr);

        /// <summary>
        /// Reader of the controller, returned as a handle.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_DescribeClusterResult_controller_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr DescribeClusterResultController(IntPtr result, out IntPtr outErr);

        /// <summary>
        /// Reader of the node list handle.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_DescribeClusterResult_nodes_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr DescribeClusterResultNodes(IntPtr result, out IntPtr outErr);

        /// <summary>
        /// Releases the DescribeCluster result handle.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_DescribeClusterResult_destroy_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void DescribeClusterResultDestroy(IntPtr result, ref IntPtr outErr);

        /// <summary>DescribeFeatures: feature metadata; options, entry call and result accessors.</summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_DescribeFeaturesOptions_new_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr DescribeFeaturesOptionsNew(ref IntPtr outErr);

        /// <summary>
        /// nodeId is a plain int, not a handle.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_DescribeFeaturesOptions_setNodeId_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void DescribeFeaturesOptionsSetNodeId(IntPtr options, int nodeId, ref IntPtr outErr);

        /// <summary>
        /// int-millisecond timeout for DescribeFeatures.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_DescribeFeaturesOptions_setTimeoutMs_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void DescribeFeaturesOptionsSetTimeoutMs(IntPtr options, int timeoutMs, ref IntPtr outErr);

        /// <summary>
        /// Releases the DescribeFeatures options handle.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_DescribeFeaturesOptions_destroy_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void DescribeFeaturesOptionsDestroy(IntPtr options, ref IntPtr outErr);

        /// <summary>
        /// There is no input besides the options.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_Admin_describeFeatures_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr AdminDescribeFeatures(SafeAdminClientHandle admin, IntPtr options, out IntPtr outErr);

        /// <summary>
        /// Returns a FeatureMetadata handle, which the FeatureMetadata bindings in the feature
        /// section read.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_DescribeFeaturesResult_featureMetadata_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr DescribeFeaturesResultFeatureMetadata(IntPtr result, out IntPtr outErr);

        /// <summary>
        /// Releases the DescribeFeatures result handle.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_DescribeFeaturesResult_destroy_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void DescribeFeaturesResultDestroy(IntPtr result, ref IntPtr outErr);

        /// <summary>UpdateFeatures: feature updates, a map of feature name to FeatureUpdate; options, entry call and result accessors.</summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_UpdateFeaturesOptions_new_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr UpdateFeaturesOptionsNew(ref IntPtr outErr);

        /// <summary>
        /// int-millisecond timeout for UpdateFeatures.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_UpdateFeaturesOptions_setTimeoutMs_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void UpdateFeaturesOptionsSetTimeoutMs(IntPtr options, int timeoutMs, ref IntPtr outErr);

        /// <summary>
        /// One-byte validate-only flag.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_UpdateFeaturesOptions_setValidateOnly_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void UpdateFeaturesOptionsSetValidateOnly(IntPtr options, sbyte validateOnly, ref IntPtr outErr);

        /// <summary>
        /// Releases the UpdateFeatures options handle.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_UpdateFeaturesOptions_destroy_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void UpdateFeaturesOptionsDestroy(IntPtr options, ref IntPtr outErr);

        /// <summary>
        /// featureUpdates maps feature names to handles from FeatureUpdateNew.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_Admin_updateFeatures_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr UpdateFeatures(SafeAdminClientHandle admin, IntPtr featureUpdates, IntPtr options, out IntPtr outErr);

        /// <summary>
        /// Returns the per-feature values as one handle.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_UpdateFeaturesResult_values_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr UpdateFeaturesResultValues(IntPtr result, out IntPtr outErr);

        /// <summary>
        /// Releases the UpdateFeatures result handle.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_UpdateFeaturesResult_destroy_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void UpdateFeaturesResultDestroy(IntPtr result, ref IntPtr outErr);

        /// <summary>UnregisterController: unregistering a controller replica by id; options, entry call and result accessors.</summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_UnregisterControllerOptions_new_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr UnregisterControllerOptionsNew(ref IntPtr outErr);

        /// <summary>
        /// int-millisecond timeout for UnregisterController.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_UnregisterControllerOptions_setTimeoutMs_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void UnregisterControllerOptionsSetTimeoutMs(IntPtr options, int timeoutMs, ref IntPtr outErr);

        /// <summary>
        /// Releases the UnregisterController options handle.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_UnregisterControllerOptions_destroy_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void UnregisterControllerOptionsDestroy(IntPtr options, ref IntPtr outErr);

        /// <summary>
        /// controllerId crosses as a plain int, not as a handle.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_Admin_unregisterControllerReplicas_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr AdminUnregisterControllerReplicas(SafeAdminClientHandle admin, int controllerId, IntPtr options, out IntPtr outErr);

        /// <summary>
        /// The all accessor is the only reader bound for this result.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_UnregisterControllerResult_all_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr UnregisterControllerResultAll(IntPtr result, out IntPtr outErr);

        /// <summary>
        /// Releases the UnregisterController result handle.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_UnregisterControllerResult_destroy_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void UnregisterControllerResultDestroy(IntPtr result, ref IntPtr outErr);

        /// <summary>ListGroups: group listings, filtered by state, type and protocol type; options, entry call and result accessors.</summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_ListGroupsOptions_new_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr ListGroupsOptionsNew(ref IntPtr outErr);

        /// <summary>
        /// Each of the three filter setters takes one list handle; this one takes protocol types.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_ListGroupsOptions_withProtocolTypes_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void ListGroupsOptionsWithProtocolTypes(IntPtr options, IntPtr protocolTypes, ref IntPtr outErr);

        /// <summary>
        /// list is a handle of GroupType singletons, such as the one from GroupTypeConsumer.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_ListGroupsOptions_withTypes_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void ListGroupsOptionsWithTypes(IntPtr options, IntPtr list, ref IntPtr outErr);

        /// <summary>
        /// list is a handle of GroupState singletons, such as the one from GroupStateStable.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_ListGroupsOptions_inGroupStates_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void ListGroupsOptionsInGroupStates(IntPtr options, IntPtr list, ref IntPtr outErr);

        /// <summary>
        /// int-millisecond timeout for ListGroups.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_ListGroupsOptions_setTimeoutMs_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void ListGroupsOptionsSetTimeoutMs(IntPtr options, int timeoutMs, ref IntPtr outErr);

        /// <summary>
        /// Releases the ListGroups options handle.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_ListGroupsOptions_destroy_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void ListGroupsOptionsDestroy(IntPtr options, ref IntPtr outErr);

        /// <summary>
        /// No input besides the options; the filters travel inside them.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_Admin_listGroups_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr AdminListGroups(SafeAdminClientHandle admin, IntPtr options, out IntPtr outErr);

        /// <summary>
        /// One of three readers over the same result handle, alongside errors and valid.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_ListGroupsResult_all_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr ListGroupsResultAll(IntPtr result, out IntPtr outErr);

        /// <summary>
        /// Errors reader over the same ListGroups result handle.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_ListGroupsResult_errors_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr ListGroupsResultErrors(IntPtr result, out IntPtr outErr);

        /// <summary>
        /// Valid reader over the same ListGroups result handle.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_ListGroupsResult_valid_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr ListGroupsResultValid(IntPtr result, out IntPtr outErr);

        /// <summary>
        /// Releases the ListGroups result handle.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_ListGroupsResult_destroy_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void ListGroupsResultDestroy(IntPtr result, ref IntPtr outErr);

        /// <summary>DescribeConsumerGroups: consumer group descriptions by group id; options, entry call and result accessors.</summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_DescribeConsumerGroupsOptions_new_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr DescribeConsumerGroupsOptionsNew(ref IntPtr outErr);

        /// <summary>
        /// One-byte flag with a ref error slot.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_DescribeConsumerGroupsOptions_setIncludeAuthorizedOperations_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void DescribeConsumerGroupsOptionsSetIncludeAuthorizedOperations(IntPtr options, sbyte includeAuthorizedOperations, ref IntPtr outErr);

        /// <summary>
        /// int-millisecond timeout for DescribeConsumerGroups.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_DescribeConsumerGroupsOptions_setTimeoutMs_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void DescribeConsumerGroupsOptionsSetTimeoutMs(IntPtr options, int timeoutMs, ref IntPtr outErr);

        /// <summary>
        /// Releases the DescribeConsumerGroups options handle.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_DescribeConsumerGroupsOptions_destroy_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void DescribeConsumerGroupsOptionsDestroy(IntPtr options, ref IntPtr outErr);

        /// <summary>
        /// groupIds is a list handle of group id strings.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_Admin_describeConsumerGroupsWithOptions_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr AdminDescribeConsumerGroupsWithOptions(SafeAdminClientHandle admin, IntPtr groupIds, IntPtr options, out IntPtr outErr);

        /// <summary>
        /// Returns the described groups; each one is read with the ConsumerGroupDescription
        /// bindings.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_DescribeConsumerGroupsResult_describedGroups_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr DescribeConsumerGroupsResultDescribedGroups(IntPtr result, out IntPtr outErr);

        /// <summary>
        /// Releases the DescribeConsumerGroups result handle.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_DescribeConsumerGroupsResult_destroy_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void DescribeConsumerGroupsResultDestroy(IntPtr result, ref IntPtr outErr);

        /// <summary>DescribeClassicGroups: classic group descriptions by group id; options, entry call and result accessors.</summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_DescribeClassicGroupsOptions_new_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr DescribeClassicGroupsOptionsNew(ref IntPtr outErr);

        /// <summary>
        /// One-byte flag, the same shape as the consumer-group setter.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_DescribeClassicGroupsOptions_setIncludeAuthorizedOperations_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void DescribeClassicGroupsOptionsSetIncludeAuthorizedOperations(IntPtr options, sbyte includeAuthorizedOperations, ref IntPtr outErr);

        /// <summary>
        /// int-millisecond timeout for DescribeClassicGroups.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_DescribeClassicGroupsOptions_setTimeoutMs_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void DescribeClassicGroupsOptionsSetTimeoutMs(IntPtr options, int timeoutMs, ref IntPtr outErr);

        /// <summary>
        /// Releases the DescribeClassicGroups options handle.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_DescribeClassicGroupsOptions_destroy_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void DescribeClassicGroupsOptionsDestroy(IntPtr options, ref IntPtr outErr);

        /// <summary>
        /// groupIds is a list handle, as in the consumer-group form.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_Admin_describeClassicGroupsWithOptions_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr AdminDescribeClassicGroupsWithOptions(SafeAdminClientHandle admin, IntPtr groupIds, IntPtr options, out IntPtr outErr);

        /// <summary>
        /// Returns the described groups; each one is read with the ClassicGroupDescription
        /// bindings.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_DescribeClassicGroupsResult_describedGroups_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr DescribeClassicGroupsResultDescribedGroups(IntPtr result, out IntPtr outErr);

        /// <summary>
        /// Releases the DescribeClassicGroups result handle.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_DescribeClassicGroupsResult_destroy_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void DescribeClassicGroupsResultDestroy(IntPtr result, ref IntPtr outErr);

        /// <summary>DeleteConsumerGroups: consumer groups deleted by group id; options, entry call and result accessors.</summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_DeleteConsumerGroupsOptions_new_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr DeleteConsumerGroupsOptionsNew(ref IntPtr outErr);

        /// <summary>
        /// int-millisecond timeout for DeleteConsumerGroups.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_DeleteConsumerGroupsOptions_setTimeoutMs_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void DeleteConsumerGroupsOptionsSetTimeoutMs(IntPtr options, int timeoutMs, ref IntPtr outErr);

        /// <summary>
        /// Releases the DeleteConsumerGroups options handle.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_DeleteConsumerGroupsOptions_destroy_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void DeleteConsumerGroupsOptionsDestroy(IntPtr options, ref IntPtr outErr);

        /// <summary>
        /// groupIds is a list handle of the groups to delete.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_Admin_deleteConsumerGroupsWithOptions_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr AdminDeleteConsumerGroupsWithOptions(SafeAdminClientHandle admin, IntPtr groupIds, IntPtr options, out IntPtr outErr);

        /// <summary>
        /// Returns the per-group outcomes as one handle.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_DeleteConsumerGroupsResult_deletedGroups_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr DeleteConsumerGroupsResultDeletedGroups(IntPtr result, out IntPtr outErr);

        /// <summary>
        /// Releases the DeleteConsumerGroups result handle.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_DeleteConsumerGroupsResult_destroy_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void DeleteConsumerGroupsResultDestroy(IntPtr result, ref IntPtr outErr);

        /// <summary>ListConsumerGroupOffsets: committed offsets of one group, or of a map of group id to ListConsumerGroupOffsetsSpec; options, entry call and result accessors.</summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_ListConsumerGroupOffsetsOptions_new_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr ListConsumerGroupOffsetsOptionsNew(ref IntPtr outErr);

        /// <summary>
        /// One-byte require-stable flag.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_ListConsumerGroupOffsetsOptions_setRequireStable_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void ListConsumerGroupOffsetsOptionsSetRequireStable(IntPtr options, sbyte requireStable, ref IntPtr outErr);

        /// <summary>
        /// int-millisecond timeout for ListConsumerGroupOffsets.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_ListConsumerGroupOffsetsOptions_setTimeoutMs_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void ListConsumerGroupOffsetsOptionsSetTimeoutMs(IntPtr options, int timeoutMs, ref IntPtr outErr);

        /// <summary>
        /// Releases the ListConsumerGroupOffsets options handle.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_ListConsumerGroupOffsetsOptions_destroy_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void ListConsumerGroupOffsetsOptionsDestroy(IntPtr options, ref IntPtr outErr);

        /// <summary>
        /// Single-group form: groupId is one string handle.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_Admin_listConsumerGroupOffsets_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr ListConsumerGroupOffsets(SafeAdminClientHandle admin, IntPtr groupId, IntPtr options, out IntPtr outErr);

        /// <summary>
        /// Multi-group form: groupSpecs maps group ids to handles from
        /// ListConsumerGroupOffsetsSpecNew.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_Admin_listConsumerGroupOffsetsMany_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr ListConsumerGroupOffsetsMany(SafeAdminClientHandle admin, IntPtr groupSpecs, IntPtr options, out IntPtr outErr);

        /// <summary>
        /// The key names the group, so a result covering several groups is read one group at a
        /// time; the single-group form is read through the same accessor.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_ListConsumerGroupOffsetsResult_partitionsToOffsetAndMetadataWithGroupId_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr ListConsumerGroupOffsetsResultPartitionsToOffsetAndMetadataWithGroupId(IntPtr result, IntPtr key, out IntPtr outErr);

        /// <summary>
        /// Releases the ListConsumerGroupOffsets result handle.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_ListConsumerGroupOffsetsResult_destroy_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void ListConsumerGroupOffsetsResultDestroy(IntPtr result, ref IntPtr outErr);

        /// <summary>AlterConsumerGroupOffsets: committed offsets of one group altered, a map of TopicPartition to OffsetAndMetadata; options, entry call and result accessors.</summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_AlterConsumerGroupOffsetsOptions_new_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr AlterConsumerGroupOffsetsOptionsNew(ref IntPtr outErr);

        /// <summary>
        /// int-millisecond timeout for AlterConsumerGroupOffsets.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_AlterConsumerGroupOffsetsOptions_setTimeoutMs_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void AlterConsumerGroupOffsetsOptionsSetTimeoutMs(IntPtr options, int timeoutMs, ref IntPtr outErr);

        /// <summary>
        /// Releases the AlterConsumerGroupOffsets options handle.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_AlterConsumerGroupOffsetsOptions_destroy_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void AlterConsumerGroupOffsetsOptionsDestroy(IntPtr options, ref IntPtr outErr);

        /// <summary>
        /// Takes the group id and a map of TopicPartition handles to OffsetAndMetadata handles as
        /// separate arguments.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_Admin_alterConsumerGroupOffsets_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr AlterConsumerGroupOffsets(SafeAdminClientHandle admin, IntPtr groupId, IntPtr offsets, IntPtr options, out IntPtr outErr);

        /// <summary>
        /// Whole-result reader; partitionResult below reads one partition.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_AlterConsumerGroupOffsetsResult_all_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr AlterConsumerGroupOffsetsResultAll(IntPtr result, out IntPtr outErr);

        /// <summary>
        /// Keyed by a TopicPartition handle.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_AlterConsumerGroupOffsetsResult_partitionResult_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr AlterConsumerGroupOffsetsResultPartitionResult(IntPtr result, IntPtr key, out IntPtr outErr);

        /// <summary>
        /// Releases the AlterConsumerGroupOffsets result handle.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_AlterConsumerGroupOffsetsResult_destroy_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void AlterConsumerGroupOffsetsResultDestroy(IntPtr result, ref IntPtr outErr);

        /// <summary>DeleteConsumerGroupOffsets: committed offsets of one group deleted for a list of TopicPartition; options, entry call and result accessors.</summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_DeleteConsumerGroupOffsetsOptions_new_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr DeleteConsumerGroupOffsetsOptionsNew(ref IntPtr outErr);

        /// <summary>
        /// int-millisecond timeout for DeleteConsumerGroupOffsets.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_DeleteConsumerGroupOffsetsOptions_setTimeoutMs_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void DeleteConsumerGroupOffsetsOptionsSetTimeoutMs(IntPtr options, int timeoutMs, ref IntPtr outErr);

        /// <summary>
        /// Releases the DeleteConsumerGroupOffsets options handle.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_DeleteConsumerGroupOffsetsOptions_destroy_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void DeleteConsumerGroupOffsetsOptionsDestroy(IntPtr options, ref IntPtr outErr);

        /// <summary>
        /// Takes the group id and a list handle of TopicPartition handles.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_Admin_deleteConsumerGroupOffsets_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr DeleteConsumerGroupOffsets(SafeAdminClientHandle admin, IntPtr groupId, IntPtr partitions, IntPtr options, out IntPtr outErr);

        /// <summary>
        /// Whole-result reader.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_DeleteConsumerGroupOffsetsResult_all_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr DeleteConsumerGroupOffsetsResultAll(IntPtr result, out IntPtr outErr);

        /// <summary>
        /// Keyed by a TopicPartition handle, like the alter form.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_DeleteConsumerGroupOffsetsResult_partitionResult_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr DeleteConsumerGroupOffsetsResultPartitionResult(IntPtr result, IntPtr key, out IntPtr outErr);

        /// <summary>
        /// Releases the DeleteConsumerGroupOffsets result handle.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_DeleteConsumerGroupOffsetsResult_destroy_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void DeleteConsumerGroupOffsetsResultDestroy(IntPtr result, ref IntPtr outErr);

        /// <summary>RemoveMembersFromConsumerGroup: members removed from one group; options, entry call and result accessors.</summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_RemoveMembersFromConsumerGroupOptions_new_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr RemoveMembersFromConsumerGroupOptionsNew(ref IntPtr outErr);

        /// <summary>
        /// Takes no options handle and returns a new one built around the members list, so it
        /// stands in for RemoveMembersFromConsumerGroupOptionsNew; members holds handles from
        /// MemberToRemoveNew.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_RemoveMembersFromConsumerGroupOptions_withMembers_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr RemoveMembersFromConsumerGroupOptionsWithMembers(IntPtr members, ref IntPtr outErr);

        /// <summary>
        /// The reason is a string handle.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_RemoveMembersFromConsumerGroupOptions_setReason_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void RemoveMembersFromConsumerGroupOptionsSetReason(IntPtr options, IntPtr reason, ref IntPtr outErr);

        /// <summary>
        /// int-millisecond timeout for RemoveMembersFromConsumerGroup.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_RemoveMembersFromConsumerGroupOptions_setTimeoutMs_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void RemoveMembersFromConsumerGroupOptionsSetTimeoutMs(IntPtr options, int timeoutMs, ref IntPtr outErr);

        /// <summary>
        /// Releases the options handle, whichever of the two constructors made it.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_RemoveMembersFromConsumerGroupOptions_destroy_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void RemoveMembersFromConsumerGroupOptionsDestroy(IntPtr options, ref IntPtr outErr);

        /// <summary>
        /// Takes only the group id besides the options, because the members travel inside the
        /// options.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_Admin_removeMembersFromConsumerGroupWithOptions_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr AdminRemoveMembersFromConsumerGroupWithOptions(SafeAdminClientHandle admin, IntPtr groupId, IntPtr options, out IntPtr outErr);

        /// <summary>
        /// Whole-result reader.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_RemoveMembersFromConsumerGroupResult_all_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr RemoveMembersFromConsumerGroupResultAll(IntPtr result, out IntPtr outErr);

        /// <summary>
        /// Keyed reader for one member's outcome.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_RemoveMembersFromConsumerGroupResult_memberResult_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr RemoveMembersFromConsumerGroupResultMemberResult(IntPtr result, IntPtr key, out IntPtr outErr);

        /// <summary>
        /// Releases the RemoveMembersFromConsumerGroup result handle.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_RemoveMembersFromConsumerGroupResult_destroy_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void RemoveMembersFromConsumerGroupResultDestroy(IntPtr result, ref IntPtr outErr);

        /// <summary>DescribeLogDirs: log directories of a list of broker ids; options, entry call and result accessors.</summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_DescribeLogDirsOptions_new_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr DescribeLogDirsOptionsNew(ref IntPtr outErr);

        /// <summary>
        /// int-millisecond timeout for DescribeLogDirs.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_DescribeLogDirsOptions_setTimeoutMs_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void DescribeLogDirsOptionsSetTimeoutMs(IntPtr options, int timeoutMs, ref IntPtr outErr);

        /// <summary>
        /// Releases the DescribeLogDirs options handle.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_DescribeLogDirsOptions_destroy_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void DescribeLogDirsOptionsDestroy(IntPtr options, ref IntPtr outErr);

        /// <summary>
        /// brokers is a list handle of broker ids.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_Admin_describeLogDirsWithOptions_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr AdminDescribeLogDirsWithOptions(SafeAdminClientHandle admin, IntPtr brokers, IntPtr options, out IntPtr outErr);

        /// <summary>
        /// Returns the descriptions; each directory is read with the LogDirDescription bindings.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_DescribeLogDirsResult_descriptions_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr DescribeLogDirsResultDescriptions(IntPtr result, out IntPtr outErr);

        /// <summary>
        /// Releases the DescribeLogDirs result handle.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_DescribeLogDirsResult_destroy_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void DescribeLogDirsResultDestroy(IntPtr result, ref IntPtr outErr);

        /// <summary>AlterReplicaLogDirs: replica moves, a map of TopicPartitionReplica to a directory path; options, entry call and result accessors.</summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_AlterReplicaLogDirsOptions_new_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr AlterReplicaLogDirsOptionsNew(ref IntPtr outErr);

        /// <summary>
        /// int-millisecond timeout for AlterReplicaLogDirs.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_AlterReplicaLogDirsOptions_setTimeoutMs_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void AlterReplicaLogDirsOptionsSetTimeoutMs(IntPtr options, int timeoutMs, ref IntPtr outErr);

        /// <summary>
        /// Releases the AlterReplicaLogDirs options handle.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_AlterReplicaLogDirsOptions_destroy_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void AlterReplicaLogDirsOptionsDestroy(IntPtr options, ref IntPtr outErr);

        /// <summary>
        /// replicaAssignment maps handles from TopicPartitionReplicaNew to directory path strings.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_Admin_alterReplicaLogDirs_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr AlterReplicaLogDirs(SafeAdminClientHandle admin, IntPtr replicaAssignment, IntPtr options, out IntPtr outErr);

        /// <summary>
        /// Returns the per-replica values as one handle.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_AlterReplicaLogDirsResult_values_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr AlterReplicaLogDirsResultValues(IntPtr result, out IntPtr outErr);

        /// <summary>
        /// Releases the AlterReplicaLogDirs result handle.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_AlterReplicaLogDirsResult_destroy_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void AlterReplicaLogDirsResultDestroy(IntPtr result, ref IntPtr outErr);

        /// <summary>DescribeReplicaLogDirs: replica log directories of a list of TopicPartitionReplica; options, entry call and result accessors.</summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_DescribeReplicaLogDirsOptions_new_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr DescribeReplicaLogDirsOptionsNew(ref IntPtr outErr);

        /// <summary>
        /// int-millisecond timeout for DescribeReplicaLogDirs.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_DescribeReplicaLogDirsOptions_setTimeoutMs_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void DescribeReplicaLogDirsOptionsSetTimeoutMs(IntPtr options, int timeoutMs, ref IntPtr outErr);

        /// <summary>
        /// Releases the DescribeReplicaLogDirs options handle.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_DescribeReplicaLogDirsOptions_destroy_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void DescribeReplicaLogDirsOptionsDestroy(IntPtr options, ref IntPtr outErr);

        /// <summary>
        /// replicas is a list handle of TopicPartitionReplica handles.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_Admin_describeReplicaLogDirs_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr DescribeReplicaLogDirs(SafeAdminClientHandle admin, IntPtr replicas, IntPtr options, out IntPtr outErr);

        /// <summary>
        /// Returns the values; each entry is read with the ReplicaLogDirInfo bindings.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_DescribeReplicaLogDirsResult_values_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr DescribeReplicaLogDirsResultValues(IntPtr result, out IntPtr outErr);

        /// <summary>
        /// Releases the DescribeReplicaLogDirs result handle.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_DescribeReplicaLogDirsResult_destroy_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void DescribeReplicaLogDirsResultDestroy(IntPtr result, ref IntPtr outErr);

        /// <summary>DescribeClientQuotas: client quotas matching one ClientQuotaFilter; options, entry call and result accessors.</summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_DescribeClientQuotasOptions_new_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr DescribeClientQuotasOptionsNew(ref IntPtr outErr);

        /// <summary>
        /// int-millisecond timeout for DescribeClientQuotas.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_DescribeClientQuotasOptions_setTimeoutMs_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void DescribeClientQuotasOptionsSetTimeoutMs(IntPtr options, int timeoutMs, ref IntPtr outErr);

        /// <summary>
        /// Releases the DescribeClientQuotas options handle.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_DescribeClientQuotasOptions_destroy_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void DescribeClientQuotasOptionsDestroy(IntPtr options, ref IntPtr outErr);

        /// <summary>
        /// filter is one handle from ClientQuotaFilterContains or ClientQuotaFilterContainsOnly.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_Admin_describeClientQuotas_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr DescribeClientQuotas(SafeAdminClientHandle admin, IntPtr filter, IntPtr options, out IntPtr outErr);

        /// <summary>
        /// Returns the matched entities as one handle.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_DescribeClientQuotasResult_entities_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr DescribeClientQuotasResultEntities(IntPtr result, out IntPtr outErr);

        /// <summary>
        /// Releases the DescribeClientQuotas result handle.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_DescribeClientQuotasResult_destroy_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void DescribeClientQuotasResultDestroy(IntPtr result, ref IntPtr outErr);

        /// <summary>AlterClientQuotas: client quota changes, a list of ClientQuotaAlteration; options, entry call and result accessors.</summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_AlterClientQuotasOptions_new_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr AlterClientQuotasOptionsNew(ref IntPtr outErr);

        /// <summary>
        /// int-millisecond timeout for AlterClientQuotas.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_AlterClientQuotasOptions_setTimeoutMs_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void AlterClientQuotasOptionsSetTimeoutMs(IntPtr options, int timeoutMs, ref IntPtr outErr);

        /// <summary>
        /// One-byte validate-only flag.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_AlterClientQuotasOptions_setValidateOnly_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void AlterClientQuotasOptionsSetValidateOnly(IntPtr options, sbyte validateOnly, ref IntPtr outErr);

        /// <summary>
        /// Releases the AlterClientQuotas options handle.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_AlterClientQuotasOptions_destroy_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void AlterClientQuotasOptionsDestroy(IntPtr options, ref IntPtr outErr);

        /// <summary>
        /// entries is a list handle of handles from ClientQuotaAlterationNew.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_Admin_alterClientQuotas_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr AlterClientQuotas(SafeAdminClientHandle admin, IntPtr entries, IntPtr options, out IntPtr outErr);

        /// <summary>
        /// Returns the per-entity values as one handle.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_AlterClientQuotasResult_values_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr AlterClientQuotasResultValues(IntPtr result, out IntPtr outErr);

        /// <summary>
        /// Releases the AlterClientQuotas result handle.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_AlterClientQuotasResult_destroy_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void AlterClientQuotasResultDestroy(IntPtr result, ref IntPtr outErr);

        /// <summary>ElectLeaders: leader elections of an ElectionType for a list of TopicPartition (zero for all); options, entry call and result accessors.</summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_ElectLeadersOptions_new_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr ElectLeadersOptionsNew(ref IntPtr outErr);

        /// <summary>
        /// int-millisecond timeout for ElectLeaders.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_ElectLeadersOptions_setTimeoutMs_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void ElectLeadersOptionsSetTimeoutMs(IntPtr options, int timeoutMs, ref IntPtr outErr);

        /// <summary>
        /// Releases the ElectLeaders options handle.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_ElectLeadersOptions_destroy_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void ElectLeadersOptionsDestroy(IntPtr options, ref IntPtr outErr);

        /// <summary>
        /// electionType is a singleton handle from ElectionTypePreferred or ElectionTypeUnclean,
        /// not a numeric code.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_Admin_electLeaders_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr ElectLeaders(SafeAdminClientHandle admin, IntPtr electionType, IntPtr partitions, IntPtr options, out IntPtr outErr);

        /// <summary>
        /// Returns the per-partition outcomes as one handle.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_ElectLeadersResult_partitions_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr ElectLeadersResultPartitions(IntPtr result, out IntPtr outErr);

        /// <summary>
        /// Releases the ElectLeaders result handle.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_ElectLeadersResult_destroy_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void ElectLeadersResultDestroy(IntPtr result, ref IntPtr outErr);

        /// <summary>AlterPartitionReassignments: reassignments, a map of TopicPartition to NewPartitionReassignment (zero cancels); options, entry call and result accessors.</summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_AlterPartitionReassignmentsOptions_new_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr AlterPartitionReassignmentsOptionsNew(ref IntPtr outErr);

        /// <summary>
        /// One-byte flag for allowing a replication factor change.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_AlterPartitionReassignmentsOptions_setAllowReplicationFactorChange_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void AlterPartitionReassignmentsOptionsSetAllowReplicationFactorChange(IntPtr options, sbyte allowReplicationFactorChange, ref IntPtr outErr);

        /// <summary>
        /// int-millisecond timeout for AlterPartitionReassignments.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_AlterPartitionReassignmentsOptions_setTimeoutMs_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void AlterPartitionReassignmentsOptionsSetTimeoutMs(IntPtr options, int timeoutMs, ref IntPtr outErr);

        /// <summary>
        /// Releases the AlterPartitionReassignments options handle.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_AlterPartitionReassignmentsOptions_destroy_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void AlterPartitionReassignmentsOptionsDestroy(IntPtr options, ref IntPtr outErr);

        /// <summary>
        /// reassignments maps TopicPartition handles to handles from NewPartitionReassignmentNew.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_Admin_alterPartitionReassignments_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr AlterPartitionReassignments(SafeAdminClientHandle admin, IntPtr reassignments, IntPtr options, out IntPtr outErr);

        /// <summary>
        /// Returns the per-partition values as one handle.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_AlterPartitionReassignmentsResult_values_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr AlterPartitionReassignmentsResultValues(IntPtr result, out IntPtr outErr);

        /// <summary>
        /// Releases the AlterPartitionReassignments result handle.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_AlterPartitionReassignmentsResult_destroy_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void AlterPartitionReassignmentsResultDestroy(IntPtr result, ref IntPtr outErr);

        /// <summary>ListPartitionReassignments: ongoing reassignments of a list of TopicPartition (zero for all); options, entry call and result accessors.</summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_ListPartitionReassignmentsOptions_new_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr ListPartitionReassignmentsOptionsNew(ref IntPtr outErr);

        /// <summary>
        /// int-millisecond timeout for ListPartitionReassignments.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_ListPartitionReassignmentsOptions_setTimeoutMs_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void ListPartitionReassignmentsOptionsSetTimeoutMs(IntPtr options, int timeoutMs, ref IntPtr outErr);

        /// <summary>
        /// Releases the ListPartitionReassignments options handle.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_ListPartitionReassignmentsOptions_destroy_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void ListPartitionReassignmentsOptionsDestroy(IntPtr options, ref IntPtr outErr);

        /// <summary>
        /// partitions is a list handle of TopicPartition handles.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_Admin_listPartitionReassignments_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr ListPartitionReassignments(SafeAdminClientHandle admin, IntPtr partitions, IntPtr options, out IntPtr outErr);

        /// <summary>
        /// Returns the reassignments; each one is read with the PartitionReassignment bindings.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_ListPartitionReassignmentsResult_reassignments_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr ListPartitionReassignmentsResultReassignments(IntPtr result, out IntPtr outErr);

        /// <summary>
        /// Releases the ListPartitionReassignments result handle.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_ListPartitionReassignmentsResult_destroy_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void ListPartitionReassignmentsResultDestroy(IntPtr result, ref IntPtr outErr);

        /// <summary>DescribeUserScramCredentials: SCRAM credentials of a list of users (zero for all); options, entry call and result accessors.</summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_DescribeUserScramCredentialsOptions_new_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr DescribeUserScramCredentialsOptionsNew(ref IntPtr outErr);

        /// <summary>
        /// int-millisecond timeout for DescribeUserScramCredentials.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_DescribeUserScramCredentialsOptions_setTimeoutMs_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void DescribeUserScramCredentialsOptionsSetTimeoutMs(IntPtr options, int timeoutMs, ref IntPtr outErr);

        /// <summary>
        /// Releases the DescribeUserScramCredentials options handle.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_DescribeUserScramCredentialsOptions_destroy_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void DescribeUserScramCredentialsOptionsDestroy(IntPtr options, ref IntPtr outErr);

        /// <summary>
        /// users is a list handle of user names.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_Admin_describeUserScramCredentials_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr DescribeUserScramCredentials(SafeAdminClientHandle admin, IntPtr users, IntPtr options, out IntPtr outErr);

        /// <summary>
        /// Whole-result reader; description and users below are the other two views.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_DescribeUserScramCredentialsResult_all_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr DescribeUserScramCredentialsResultAll(IntPtr result, out IntPtr outErr);

        /// <summary>
        /// Keyed reader: the key picks one user.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_DescribeUserScramCredentialsResult_description_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr DescribeUserScramCredentialsResultDescription(IntPtr result, IntPtr key, out IntPtr outErr);

        /// <summary>
        /// Returns the list of user names present in the result.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_DescribeUserScramCredentialsResult_users_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr DescribeUserScramCredentialsResultUsers(IntPtr result, out IntPtr outErr);

        /// <summary>
        /// Releases the DescribeUserScramCredentials result handle.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_DescribeUserScramCredentialsResult_destroy_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void DescribeUserScramCredentialsResultDestroy(IntPtr result, ref IntPtr outErr);

        /// <summary>AlterUserScramCredentials: SCRAM credential alterations; options, entry call and result accessors.</summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_AlterUserScramCredentialsOptions_new_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr AlterUserScramCredentialsOptionsNew(ref IntPtr outErr);

        /// <summary>
        /// int-millisecond timeout for AlterUserScramCredentials.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_AlterUserScramCredentialsOptions_setTimeoutMs_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void AlterUserScramCredentialsOptionsSetTimeoutMs(IntPtr options, int timeoutMs, ref IntPtr outErr);

        /// <summary>
        /// Releases the AlterUserScramCredentials options handle.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_AlterUserScramCredentialsOptions_destroy_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void AlterUserScramCredentialsOptionsDestroy(IntPtr options, ref IntPtr outErr);

        /// <summary>
        /// alterations is a list handle of credential alterations.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_Admin_alterUserScramCredentials_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr AlterUserScramCredentials(SafeAdminClientHandle admin, IntPtr alterations, IntPtr options, out IntPtr outErr);

        /// <summary>
        /// Returns the per-user values as one handle.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_AlterUserScramCredentialsResult_values_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr AlterUserScramCredentialsResultValues(IntPtr result, out IntPtr outErr);

        /// <summary>
        /// Releases the AlterUserScramCredentials result handle.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_AlterUserScramCredentialsResult_destroy_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void AlterUserScramCredentialsResultDestroy(IntPtr result, ref IntPtr outErr);

        /// <summary>CreateDelegationToken: a new delegation token; options, entry call and result accessors.</summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_CreateDelegationTokenOptions_new_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr CreateDelegationTokenOptionsNew(ref IntPtr outErr);

        /// <summary>
        /// The lifetime is a long of milliseconds, so it is not bound by the int limit of about
        /// 24.8 days that the timeout setters have.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_CreateDelegationTokenOptions_setMaxLifetimeMs_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void CreateDelegationTokenOptionsSetMaxLifetimeMs(IntPtr options, long maxLifetimeMs, ref IntPtr outErr);

        /// <summary>
        /// owner is a principal handle, such as one from KafkaPrincipalNew.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_CreateDelegationTokenOptions_setOwner_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void CreateDelegationTokenOptionsSetOwner(IntPtr options, IntPtr owner, ref IntPtr outErr);

        /// <summary>
        /// principals is a list handle of principal handles.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_CreateDelegationTokenOptions_setRenewers_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void CreateDelegationTokenOptionsSetRenewers(IntPtr options, IntPtr principals, ref IntPtr outErr);

        /// <summary>
        /// int-millisecond timeout for CreateDelegationToken.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_CreateDelegationTokenOptions_setTimeoutMs_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void CreateDelegationTokenOptionsSetTimeoutMs(IntPtr options, int timeoutMs, ref IntPtr outErr);

        /// <summary>
        /// Releases the CreateDelegationToken options handle.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_CreateDelegationTokenOptions_destroy_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void CreateDelegationTokenOptionsDestroy(IntPtr options, ref IntPtr outErr);

        /// <summary>
        /// The options carry every input; only the admin is passed besides them.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_Admin_createDelegationToken_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr CreateDelegationToken(SafeAdminClientHandle admin, IntPtr options, out IntPtr outErr);

        /// <summary>
        /// Returns the token handle, which DelegationTokenHmac and DelegationTokenTokenInfo read.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_CreateDelegationTokenResult_delegationToken_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr CreateDelegationTokenResultDelegationToken(IntPtr result, out IntPtr outErr);

        /// <summary>
        /// Releases the CreateDelegationToken result handle.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_CreateDelegationTokenResult_destroy_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void CreateDelegationTokenResultDestroy(IntPtr result, ref IntPtr outErr);

        /// <summary>RenewDelegationToken: a delegation token renewed by its HMAC; options, entry call and result accessors.</summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_RenewDelegationTokenOptions_new_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr RenewDelegationTokenOptionsNew(ref IntPtr outErr);

        /// <summary>
        /// Renew period in long milliseconds.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_RenewDelegationTokenOptions_setRenewTimePeriodMs_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void RenewDelegationTokenOptionsSetRenewTimePeriodMs(IntPtr options, long renewTimePeriodMs, ref IntPtr outErr);

        /// <summary>
        /// int-millisecond timeout for RenewDelegationToken.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_RenewDelegationTokenOptions_setTimeoutMs_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void RenewDelegationTokenOptionsSetTimeoutMs(IntPtr options, int timeoutMs, ref IntPtr outErr);

        /// <summary>
        /// Releases the RenewDelegationToken options handle.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_RenewDelegationTokenOptions_destroy_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void RenewDelegationTokenOptionsDestroy(IntPtr options, ref IntPtr outErr);

        /// <summary>
        /// hmac is a KafkaBytes value, the type that DelegationTokenHmac returns.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_Admin_renewDelegationToken_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr RenewDelegationToken(SafeAdminClientHandle admin, KafkaBytes hmac, IntPtr options, out IntPtr outErr);

        /// <summary>
        /// Returns the expiry as a handle, whereas TokenInformationExpiryTimestamp returns a long
        /// directly.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_RenewDelegationTokenResult_expiryTimestamp_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr RenewDelegationTokenResultExpiryTimestamp(IntPtr result, out IntPtr outErr);

        /// <summary>
        /// Releases the RenewDelegationToken result handle.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_RenewDelegationTokenResult_destroy_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void RenewDelegationTokenResultDestroy(IntPtr result, ref IntPtr outErr);

        /// <summary>ExpireDelegationToken: a delegation token expired by its HMAC; options, entry call and result accessors.</summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_ExpireDelegationTokenOptions_new_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr ExpireDelegationTokenOptionsNew(ref IntPtr outErr);

        /// <summary>
        /// Expiry period in long milliseconds.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_ExpireDelegationTokenOptions_setExpiryTimePeriodMs_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void ExpireDelegationTokenOptionsSetExpiryTimePeriodMs(IntPtr options, long expiryTimePeriodMs, ref IntPtr outErr);

        /// <summary>
        /// int-millisecond timeout for ExpireDelegationToken.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_ExpireDelegationTokenOptions_setTimeoutMs_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void ExpireDelegationTokenOptionsSetTimeoutMs(IntPtr options, int timeoutMs, ref IntPtr outErr);

        /// <summary>
        /// Releases the ExpireDelegationToken options handle.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_ExpireDelegationTokenOptions_destroy_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void ExpireDelegationTokenOptionsDestroy(IntPtr options, ref IntPtr outErr);

        /// <summary>
        /// hmac is a KafkaBytes value, the same type the renew call takes.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_Admin_expireDelegationToken_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr ExpireDelegationToken(SafeAdminClientHandle admin, KafkaBytes hmac, IntPtr options, out IntPtr outErr);

        /// <summary>
        /// Returns the expiry as a handle, as in the renew result.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_ExpireDelegationTokenResult_expiryTimestamp_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr ExpireDelegationTokenResultExpiryTimestamp(IntPtr result, out IntPtr outErr);

        /// <summary>
        /// Releases the ExpireDelegationToken result handle.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_ExpireDelegationTokenResult_destroy_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void ExpireDelegationTokenResultDestroy(IntPtr result, ref IntPtr outErr);

        /// <summary>DescribeDelegationToken: delegation tokens, optionally of some owners; options, entry call and result accessors.</summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_DescribeDelegationTokenOptions_new_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr DescribeDelegationTokenOptionsNew(ref IntPtr outErr);

        /// <summary>
        /// principals is a list handle of owner principal handles.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_DescribeDelegationTokenOptions_setOwners_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void DescribeDelegationTokenOptionsSetOwners(IntPtr options, IntPtr principals, ref IntPtr outErr);

        /// <summary>
        /// int-millisecond timeout for DescribeDelegationToken.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_DescribeDelegationTokenOptions_setTimeoutMs_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void DescribeDelegationTokenOptionsSetTimeoutMs(IntPtr options, int timeoutMs, ref IntPtr outErr);

        /// <summary>
        /// Releases the DescribeDelegationToken options handle.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_DescribeDelegationTokenOptions_destroy_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void DescribeDelegationTokenOptionsDestroy(IntPtr options, ref IntPtr outErr);

        /// <summary>
        /// Only the options are passed besides the admin; the owners filter lives in them.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_Admin_describeDelegationToken_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr DescribeDelegationToken(SafeAdminClientHandle admin, IntPtr options, out IntPtr outErr);

        /// <summary>
        /// Returns the tokens as one handle.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_DescribeDelegationTokenResult_delegationTokens_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr DescribeDelegationTokenResultDelegationTokens(IntPtr result, out IntPtr outErr);

        /// <summary>
        /// Releases the DescribeDelegationToken result handle.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_DescribeDelegationTokenResult_destroy_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void DescribeDelegationTokenResultDestroy(IntPtr result, ref IntPtr outErr);

        /// <summary>DescribeTransactions: transaction descriptions by transactional id; options, entry call and result accessors.</summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_DescribeTransactionsOptions_new_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr DescribeTransactionsOptionsNew(ref IntPtr outErr);

        /// <summary>
        /// int-millisecond timeout for DescribeTransactions.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_DescribeTransactionsOptions_setTimeoutMs_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void DescribeTransactionsOptionsSetTimeoutMs(IntPtr options, int timeoutMs, ref IntPtr outErr);

        /// <summary>
        /// Releases the DescribeTransactions options handle.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_DescribeTransactionsOptions_destroy_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void DescribeTransactionsOptionsDestroy(IntPtr options, ref IntPtr outErr);

        /// <summary>
        /// transactionalIds is a list handle of id strings.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_Admin_describeTransactionsWithOptions_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr AdminDescribeTransactionsWithOptions(SafeAdminClientHandle admin, IntPtr transactionalIds, IntPtr options, out IntPtr outErr);

        /// <summary>
        /// Keyed reader: the key picks one transactional id.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_DescribeTransactionsResult_description_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr DescribeTransactionsResultDescription(IntPtr result, IntPtr key, out IntPtr outErr);

        /// <summary>
        /// Releases the DescribeTransactions result handle.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_DescribeTransactionsResult_destroy_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void DescribeTransactionsResultDestroy(IntPtr result, ref IntPtr outErr);

        /// <summary>FenceProducers: producers fenced by transactional id; options, entry call and result accessors.</summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_FenceProducersOptions_new_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr FenceProducersOptionsNew(ref IntPtr outErr);

        /// <summary>
        /// int-millisecond timeout for FenceProducers.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_FenceProducersOptions_setTimeoutMs_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void FenceProducersOptionsSetTimeoutMs(IntPtr options, int timeoutMs, ref IntPtr outErr);

        /// <summary>
        /// Releases the FenceProducers options handle.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_FenceProducersOptions_destroy_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void FenceProducersOptionsDestroy(IntPtr options, ref IntPtr outErr);

        /// <summary>
        /// transactionalIds is a list handle of id strings.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_Admin_fenceProducersWithOptions_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr AdminFenceProducersWithOptions(SafeAdminClientHandle admin, IntPtr transactionalIds, IntPtr options, out IntPtr outErr);

        /// <summary>
        /// Keyed reader of the epoch for one transactional id.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_FenceProducersResult_epochId_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr FenceProducersResultEpochId(IntPtr result, IntPtr key, out IntPtr outErr);

        /// <summary>
        /// Keyed reader of the producer id for one transactional id.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_FenceProducersResult_producerId_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr FenceProducersResultProducerId(IntPtr result, IntPtr key, out IntPtr outErr);

        /// <summary>
        /// Releases the FenceProducers result handle.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_FenceProducersResult_destroy_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void FenceProducersResultDestroy(IntPtr result, ref IntPtr outErr);

        /// <summary>DescribeProducers: producer states of a list of TopicPartition; options, entry call and result accessors.</summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_DescribeProducersOptions_new_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr DescribeProducersOptionsNew(ref IntPtr outErr);

        /// <summary>
        /// brokerId is a plain int.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_DescribeProducersOptions_setBrokerId_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void DescribeProducersOptionsSetBrokerId(IntPtr options, int brokerId, ref IntPtr outErr);

        /// <summary>
        /// int-millisecond timeout for DescribeProducers.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_DescribeProducersOptions_setTimeoutMs_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void DescribeProducersOptionsSetTimeoutMs(IntPtr options, int timeoutMs, ref IntPtr outErr);

        /// <summary>
        /// Releases the DescribeProducers options handle.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_DescribeProducersOptions_destroy_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void DescribeProducersOptionsDestroy(IntPtr options, ref IntPtr outErr);

        /// <summary>
        /// partitions is a list handle of TopicPartition handles.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_Admin_describeProducers_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr AdminDescribeProducers(SafeAdminClientHandle admin, IntPtr partitions, IntPtr options, out IntPtr outErr);

        /// <summary>
        /// Keyed by a TopicPartition handle; the returned state is read with
        /// PartitionProducerStateActiveProducers.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_DescribeProducersResult_partitionResult_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr DescribeProducersResultPartitionResult(IntPtr result, IntPtr key, out IntPtr outErr);

        /// <summary>
        /// Releases the DescribeProducers result handle.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_DescribeProducersResult_destroy_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void DescribeProducersResultDestroy(IntPtr result, ref IntPtr outErr);

        /// <summary>ListTransactions: transaction listings by broker; options, entry call and result accessors.</summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_ListTransactionsOptions_new_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr ListTransactionsOptionsNew(ref IntPtr outErr);

        /// <summary>
        /// The duration is a long of milliseconds.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_ListTransactionsOptions_filterOnDuration_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void ListTransactionsOptionsFilterOnDuration(IntPtr options, long durationMs, ref IntPtr outErr);

        /// <summary>
        /// pattern is a string handle.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_ListTransactionsOptions_filterOnTransactionalIdPattern_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void ListTransactionsOptionsFilterOnTransactionalIdPattern(IntPtr options, IntPtr pattern, ref IntPtr outErr);

        /// <summary>
        /// producerIds is a list handle.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_ListTransactionsOptions_filterProducerIds_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void ListTransactionsOptionsFilterProducerIds(IntPtr options, IntPtr producerIds, ref IntPtr outErr);

        /// <summary>
        /// list is a handle of state values.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_ListTransactionsOptions_filterStates_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void ListTransactionsOptionsFilterStates(IntPtr options, IntPtr list, ref IntPtr outErr);

        /// <summary>
        /// int-millisecond timeout for ListTransactions.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_ListTransactionsOptions_setTimeoutMs_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void ListTransactionsOptionsSetTimeoutMs(IntPtr options, int timeoutMs, ref IntPtr outErr);

        /// <summary>
        /// Releases the ListTransactions options handle.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_ListTransactionsOptions_destroy_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void ListTransactionsOptionsDestroy(IntPtr options, ref IntPtr outErr);

        /// <summary>
        /// All filters travel in the options; there is no separate input.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_Admin_listTransactionsWithOptions_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr AdminListTransactionsWithOptions(SafeAdminClientHandle admin, IntPtr options, out IntPtr outErr);

        /// <summary>
        /// Returns the listings grouped by broker id.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_ListTransactionsResult_byBrokerId_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr ListTransactionsResultByBrokerId(IntPtr result, out IntPtr outErr);

        /// <summary>
        /// Releases the ListTransactions result handle.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_ListTransactionsResult_destroy_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void ListTransactionsResultDestroy(IntPtr result, ref IntPtr outErr);

        /// <summary>AbortTransaction: one transaction aborted from an AbortTransactionSpec; options, entry call and result accessors.</summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_AbortTransactionOptions_new_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr AbortTransactionOptionsNew(ref IntPtr outErr);

        /// <summary>
        /// int-millisecond timeout for AbortTransaction.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_AbortTransactionOptions_setTimeoutMs_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void AbortTransactionOptionsSetTimeoutMs(IntPtr options, int timeoutMs, ref IntPtr outErr);

        /// <summary>
        /// Releases the AbortTransaction options handle.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_AbortTransactionOptions_destroy_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void AbortTransactionOptionsDestroy(IntPtr options, ref IntPtr outErr);

        /// <summary>
        /// spec is one handle from AbortTransactionSpecNew.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_Admin_abortTransaction_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr AbortTransaction(SafeAdminClientHandle admin, IntPtr spec, IntPtr options, out IntPtr outErr);

        /// <summary>
        /// The all accessor is the only reader bound for this result.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_AbortTransactionResult_all_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr AbortTransactionResultAll(IntPtr result, out IntPtr outErr);

        /// <summary>
        /// Releases the AbortTransaction result handle.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_AbortTransactionResult_destroy_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void AbortTransactionResultDestroy(IntPtr result, ref IntPtr outErr);

        /// <summary>TerminateTransaction: one transaction force-terminated by transactional id; options, entry call and result accessors.</summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_TerminateTransactionOptions_new_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr TerminateTransactionOptionsNew(ref IntPtr outErr);

        /// <summary>
        /// int-millisecond timeout for TerminateTransaction.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_TerminateTransactionOptions_setTimeoutMs_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void TerminateTransactionOptionsSetTimeoutMs(IntPtr options, int timeoutMs, ref IntPtr outErr);

        /// <summary>
        /// Releases the TerminateTransaction options handle.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_TerminateTransactionOptions_destroy_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void TerminateTransactionOptionsDestroy(IntPtr options, ref IntPtr outErr);

        /// <summary>
        /// transactionalId is one string handle.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_Admin_terminateTransaction_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr TerminateTransaction(SafeAdminClientHandle admin, IntPtr transactionalId, IntPtr options, out IntPtr outErr);

        /// <summary>
        /// The only reader bound for this result.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_TerminateTransactionResult_result_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr TerminateTransactionResultResult(IntPtr result, out IntPtr outErr);

        /// <summary>
        /// Releases the TerminateTransaction result handle.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_TerminateTransactionResult_destroy_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void TerminateTransactionResultDestroy(IntPtr result, ref IntPtr outErr);

        /// <summary>ACL objects: bindings, patterns, entries, their filters, delete-filter results and the enum singletons read by code.</summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_AccessControlEntry_new_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr AccessControlEntryNew(IntPtr principal, IntPtr host, IntPtr operation, IntPtr permissionType, ref IntPtr outErr);

        /// <summary>
        /// Reader of the host string handle. From here on, object readers take the error slot by
        /// ref, not out.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_AccessControlEntry_host_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr AccessControlEntryHost(IntPtr accessControlEntry, ref IntPtr outErr);

        /// <summary>
        /// Returns an operation singleton handle; AclOperationCode turns it into an sbyte.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_AccessControlEntry_operation_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr AccessControlEntryOperation(IntPtr accessControlEntry, ref IntPtr outErr);

        /// <summary>
        /// Returns a permission-type singleton handle; AclPermissionTypeCode turns it into an
        /// sbyte.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_AccessControlEntry_permissionType_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr AccessControlEntryPermissionType(IntPtr accessControlEntry, ref IntPtr outErr);

        /// <summary>
        /// Reader of the principal string handle.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_AccessControlEntry_principal_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr AccessControlEntryPrincipal(IntPtr accessControlEntry, ref IntPtr outErr);

        /// <summary>
        /// Releases a handle from AccessControlEntryNew.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_AccessControlEntry_destroy_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void AccessControlEntryDestroy(IntPtr accessControlEntry, ref IntPtr outErr);

        /// <summary>
        /// Takes the same four arguments as AccessControlEntryNew, in the same order.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_AccessControlEntryFilter_new_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr AccessControlEntryFilterNew(IntPtr principal, IntPtr host, IntPtr operation, IntPtr permissionType, ref IntPtr outErr);

        /// <summary>
        /// Reader of the filter's host.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_AccessControlEntryFilter_host_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr AccessControlEntryFilterHost(IntPtr accessControlEntryFilter, ref IntPtr outErr);

        /// <summary>
        /// Reader of the filter's operation singleton handle.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_AccessControlEntryFilter_operation_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr AccessControlEntryFilterOperation(IntPtr accessControlEntryFilter, ref IntPtr outErr);

        /// <summary>
        /// Reader of the filter's permission-type singleton handle.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_AccessControlEntryFilter_permissionType_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr AccessControlEntryFilterPermissionType(IntPtr accessControlEntryFilter, ref IntPtr outErr);

        /// <summary>
        /// Reader of the filter's principal.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_AccessControlEntryFilter_principal_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr AccessControlEntryFilterPrincipal(IntPtr accessControlEntryFilter, ref IntPtr outErr);

        /// <summary>
        /// Releases a handle from AccessControlEntryFilterNew.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_AccessControlEntryFilter_destroy_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void AccessControlEntryFilterDestroy(IntPtr accessControlEntryFilter, ref IntPtr outErr);

        /// <summary>
        /// Joins a ResourcePattern handle and an AccessControlEntry handle; the pattern comes
        /// first.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_AclBinding_new_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr AclBindingNew(IntPtr pattern, IntPtr entry, ref IntPtr outErr);

        /// <summary>
        /// Reader of the entry half of the binding.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_AclBinding_entry_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr AclBindingEntry(IntPtr aclBinding, ref IntPtr outErr);

        /// <summary>
        /// Reader of the pattern half of the binding.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_AclBinding_pattern_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr AclBindingPattern(IntPtr aclBinding, ref IntPtr outErr);

        /// <summary>
        /// Releases a handle from AclBindingNew.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_AclBinding_destroy_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void AclBindingDestroy(IntPtr aclBinding, ref IntPtr outErr);

        /// <summary>
        /// Joins a ResourcePatternFilter handle and an AccessControlEntryFilter handle, pattern
        /// first as in AclBindingNew.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_AclBindingFilter_new_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr AclBindingFilterNew(IntPtr patternFilter, IntPtr entryFilter, ref IntPtr outErr);

        /// <summary>
        /// Reader of the entry-filter half.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_AclBindingFilter_entryFilter_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr AclBindingFilterEntryFilter(IntPtr aclBindingFilter, ref IntPtr outErr);

        /// <summary>
        /// Reader of the pattern-filter half.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_AclBindingFilter_patternFilter_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr AclBindingFilterPatternFilter(IntPtr aclBindingFilter, ref IntPtr outErr);

        /// <summary>
        /// Releases a handle from AclBindingFilterNew.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_AclBindingFilter_destroy_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void AclBindingFilterDestroy(IntPtr aclBindingFilter, ref IntPtr outErr);

        /// <summary>
        /// The code is an sbyte, so it ranges from -128 to 127; the result is an operation
        /// singleton handle.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_AclOperation_fromCode_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr AclOperationFromCode(sbyte code, ref IntPtr outErr);

        /// <summary>
        /// Inverse of AclOperationFromCode: returns the sbyte code of a singleton.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_AclOperation_code_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern sbyte AclOperationCode(IntPtr aclOperation, ref IntPtr outErr);

        /// <summary>
        /// sbyte code to permission-type singleton handle.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_AclPermissionType_fromCode_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr AclPermissionTypeFromCode(sbyte code, ref IntPtr outErr);

        /// <summary>
        /// Inverse of AclPermissionTypeFromCode.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_AclPermissionType_code_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern sbyte AclPermissionTypeCode(IntPtr aclPermissionType, ref IntPtr outErr);

        /// <summary>
        /// Reader of the binding of one delete-filter result.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_DeleteAclsFilterResult_binding_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr DeleteAclsFilterResultBinding(IntPtr deleteAclsFilterResult, ref IntPtr outErr);

        /// <summary>
        /// Reader of the error of one delete-filter result.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_DeleteAclsFilterResult_error_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr DeleteAclsFilterResultError(IntPtr deleteAclsFilterResult, ref IntPtr outErr);

        /// <summary>
        /// Reader of the values of a delete-filter results handle.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_DeleteAclsFilterResults_values_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr DeleteAclsFilterResultsValues(IntPtr deleteAclsFilterResults, ref IntPtr outErr);

        /// <summary>
        /// sbyte code to pattern-type singleton handle.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_PatternType_fromCode_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr PatternTypeFromCode(sbyte code, ref IntPtr outErr);

        /// <summary>
        /// Inverse of PatternTypeFromCode.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_PatternType_code_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern sbyte PatternTypeCode(IntPtr patternType, ref IntPtr outErr);

        /// <summary>
        /// Argument order is resource type, name, then pattern type; the two types are singleton
        /// handles.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_ResourcePattern_new_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr ResourcePatternNew(IntPtr resourceType, IntPtr name, IntPtr patternType, ref IntPtr outErr);

        /// <summary>
        /// Reader of the pattern's name.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_ResourcePattern_name_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr ResourcePatternName(IntPtr resourcePattern, ref IntPtr outErr);

        /// <summary>
        /// Reader of the pattern-type singleton.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_ResourcePattern_patternType_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr ResourcePatternPatternType(IntPtr resourcePattern, ref IntPtr outErr);

        /// <summary>
        /// Reader of the resource-type singleton.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_ResourcePattern_resourceType_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr ResourcePatternResourceType(IntPtr resourcePattern, ref IntPtr outErr);

        /// <summary>
        /// Releases a handle from ResourcePatternNew.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_ResourcePattern_destroy_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void ResourcePatternDestroy(IntPtr resourcePattern, ref IntPtr outErr);

        /// <summary>
        /// Same argument order as ResourcePatternNew.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_ResourcePatternFilter_new_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr ResourcePatternFilterNew(IntPtr resourceType, IntPtr name, IntPtr patternType, ref IntPtr outErr);

        /// <summary>
        /// Reader of the filter's name.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_ResourcePatternFilter_name_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr ResourcePatternFilterName(IntPtr resourcePatternFilter, ref IntPtr outErr);

        /// <summary>
        /// Reader of the filter's pattern-type singleton.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_ResourcePatternFilter_patternType_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr ResourcePatternFilterPatternType(IntPtr resourcePatternFilter, ref IntPtr outErr);

        /// <summary>
        /// Reader of the filter's resource-type singleton.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_ResourcePatternFilter_resourceType_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr ResourcePatternFilterResourceType(IntPtr resourcePatternFilter, ref IntPtr outErr);

        /// <summary>
        /// Releases a handle from ResourcePatternFilterNew.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_ResourcePatternFilter_destroy_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void ResourcePatternFilterDestroy(IntPtr resourcePatternFilter, ref IntPtr outErr);

        /// <summary>
        /// sbyte code to resource-type singleton handle.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_ResourceType_fromCode_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr ResourceTypeFromCode(sbyte code, ref IntPtr outErr);

        /// <summary>
        /// Inverse of ResourceTypeFromCode.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_ResourceType_code_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern sbyte ResourceTypeCode(IntPtr resourceType, ref IntPtr outErr);

        /// <summary>Config objects: resources and resource types, configs, entries, synonyms, sources, types and alter operations.</summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_AlterConfigOp_new_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr AlterConfigOpNew(IntPtr entry, IntPtr opType, ref IntPtr outErr);

        /// <summary>
        /// Releases a handle from AlterConfigOpNew.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_AlterConfigOp_destroy_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void AlterConfigOpDestroy(IntPtr alterConfigOp, ref IntPtr outErr);

        /// <summary>
        /// The four op-type bindings take only the error slot and return a singleton handle for
        /// AlterConfigOpNew's opType.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_AlterConfigOpType_append_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr AlterConfigOpTypeAppend(ref IntPtr outErr);

        /// <summary>
        /// Op-type singleton, passed as opType like the others.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_AlterConfigOpType_delete_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr AlterConfigOpTypeDelete(ref IntPtr outErr);

        /// <summary>
        /// Op-type singleton, passed as opType like the others.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_AlterConfigOpType_set_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr AlterConfigOpTypeSet(ref IntPtr outErr);

        /// <summary>
        /// Op-type singleton, passed as opType like the others.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_AlterConfigOpType_subtract_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr AlterConfigOpTypeSubtract(ref IntPtr outErr);

        /// <summary>
        /// Reader of the entry list of a Config handle.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_Config_entries_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr ConfigEntries(IntPtr config, ref IntPtr outErr);

        /// <summary>
        /// Builds an entry from a name handle and a value handle.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_ConfigEntry_new_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr ConfigEntryNew(IntPtr name, IntPtr value, ref IntPtr outErr);

        /// <summary>
        /// Reader of the documentation string.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_ConfigEntry_documentation_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr ConfigEntryDocumentation(IntPtr configEntry, ref IntPtr outErr);

        /// <summary>
        /// Returns a one-byte flag, not a marshalled bool.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_ConfigEntry_isReadOnly_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern sbyte ConfigEntryIsReadOnly(IntPtr configEntry, ref IntPtr outErr);

        /// <summary>
        /// Returns a one-byte flag, like ConfigEntryIsReadOnly.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_ConfigEntry_isSensitive_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern sbyte ConfigEntryIsSensitive(IntPtr configEntry, ref IntPtr outErr);

        /// <summary>
        /// Reader of the entry's name.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_ConfigEntry_name_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr ConfigEntryName(IntPtr configEntry, ref IntPtr outErr);

        /// <summary>
        /// Returns a source handle that ConfigSourceEnum turns into an int.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_ConfigEntry_source_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr ConfigEntrySource(IntPtr configEntry, ref IntPtr outErr);

        /// <summary>
        /// Returns a list handle of synonyms, each one read with the ConfigSynonym bindings.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_ConfigEntry_synonyms_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr ConfigEntrySynonyms(IntPtr configEntry, ref IntPtr outErr);

        /// <summary>
        /// Returns a type handle that ConfigTypeEnum turns into an int.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_ConfigEntry_type_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr ConfigEntryType(IntPtr configEntry, ref IntPtr outErr);

        /// <summary>
        /// Reader of the entry's value.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_ConfigEntry_value_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr ConfigEntryValue(IntPtr configEntry, ref IntPtr outErr);

        /// <summary>
        /// Releases a handle from ConfigEntryNew.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_ConfigEntry_destroy_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void ConfigEntryDestroy(IntPtr configEntry, ref IntPtr outErr);

        /// <summary>
        /// type is a singleton handle from ConfigResourceTypeForId; name is a string handle.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_ConfigResource_new_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr ConfigResourceNew(IntPtr type, IntPtr name, ref IntPtr outErr);

        /// <summary>
        /// Reader of the resource's type singleton.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_ConfigResource_getType_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr ConfigResourceGetType(IntPtr configResource, ref IntPtr outErr);

        /// <summary>
        /// Reader of the resource's name.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_ConfigResource_name_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr ConfigResourceName(IntPtr configResource, ref IntPtr outErr);

        /// <summary>
        /// Releases a handle from ConfigResourceNew.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_ConfigResource_destroy_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void ConfigResourceDestroy(IntPtr configResource, ref IntPtr outErr);

        /// <summary>
        /// The id is an sbyte, so it ranges from -128 to 127.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_ConfigResourceType_forId_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr ConfigResourceTypeForId(sbyte id, ref IntPtr outErr);

        /// <summary>
        /// Inverse of ConfigResourceTypeForId.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_ConfigResourceType_id_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern sbyte ConfigResourceTypeId(IntPtr configResourceType, ref IntPtr outErr);

        /// <summary>
        /// Converts a source handle to a plain int.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_ConfigSource__enum_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int ConfigSourceEnum(IntPtr configSource, ref IntPtr outErr);

        /// <summary>
        /// Reader of the synonym's name.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_ConfigSynonym_name_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr ConfigSynonymName(IntPtr configSynonym, ref IntPtr outErr);

        /// <summary>
        /// Returns a source handle, which ConfigSourceEnum reads.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_ConfigSynonym_source_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr ConfigSynonymSource(IntPtr configSynonym, ref IntPtr outErr);

        /// <summary>
        /// Reader of the synonym's value.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_ConfigSynonym_value_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr ConfigSynonymValue(IntPtr configSynonym, ref IntPtr outErr);

        /// <summary>
        /// Converts a type handle to a plain int.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_ConfigType__enum_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int ConfigTypeEnum(IntPtr configType, ref IntPtr outErr);

        /// <summary>Topic objects: new topics, topic collections, new partitions, records to delete, offset specs, isolation levels and offset results.</summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_DeletedRecords_lowWatermark_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern long DeletedRecordsLowWatermark(IntPtr deletedRecords, ref IntPtr outErr);

        /// <summary>
        /// The isolation-level bindings take only the error slot and return a singleton handle.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_IsolationLevel_readCommitted_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr IsolationLevelReadCommitted(ref IntPtr outErr);

        /// <summary>
        /// The other isolation-level singleton.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_IsolationLevel_readUncommitted_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr IsolationLevelReadUncommitted(ref IntPtr outErr);

        /// <summary>
        /// Returns the offset directly as a long.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_ListOffsetsResultInfo_offset_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern long ListOffsetsResultInfoOffset(IntPtr listOffsetsResultInfo, ref IntPtr outErr);

        /// <summary>
        /// The leader epoch is an int, narrower than the offset.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_ListOffsetsResultInfo_leaderEpoch_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int ListOffsetsResultInfoLeaderEpoch(IntPtr listOffsetsResultInfo, ref IntPtr outErr);

        /// <summary>
        /// Returns the timestamp as a long.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_ListOffsetsResultInfo_timestamp_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern long ListOffsetsResultInfoTimestamp(IntPtr listOffsetsResultInfo, ref IntPtr outErr);

        /// <summary>
        /// totalCount is a plain int; the result is a NewPartitions handle.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_NewPartitions_increaseTo_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr NewPartitionsIncreaseTo(int totalCount, ref IntPtr outErr);

        /// <summary>
        /// Same count plus a handle of new replica assignments.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_NewPartitions_increaseToWithNewAssignments_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr NewPartitionsIncreaseToWithNewAssignments(int totalCount, IntPtr newAssignments, ref IntPtr outErr);

        /// <summary>
        /// Releases a handle from either NewPartitions constructor.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_NewPartitions_destroy_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void NewPartitionsDestroy(IntPtr newPartitions, ref IntPtr outErr);

        /// <summary>
        /// The partition count is an int, but the replication factor is a short, so it cannot
        /// exceed 32,767.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_NewTopic_withNumPartitionsReplicationFactor_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr NewTopicWithNumPartitionsReplicationFactor(IntPtr name, int numPartitions, short replicationFactor, ref IntPtr outErr);

        /// <summary>
        /// Alternative constructor that takes explicit replica assignments instead of counts.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_NewTopic_withReplicasAssignments_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr NewTopicWithReplicasAssignments(IntPtr name, IntPtr replicasAssignments, ref IntPtr outErr);

        /// <summary>
        /// Attaches a configs handle to an existing NewTopic handle.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_NewTopic_setConfigs_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void NewTopicSetConfigs(IntPtr newTopic, IntPtr configs, ref IntPtr outErr);

        /// <summary>
        /// Its error slot is out, unlike the other object destroy bindings, which take ref.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_NewTopic_destroy_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void NewTopicDestroy(IntPtr newTopic, out IntPtr outErr);

        /// <summary>
        /// The timestamp is a long; the other offset specs take no argument.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_OffsetSpec_forTimestamp_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr OffsetSpecForTimestamp(long timestamp, ref IntPtr outErr);

        /// <summary>
        /// Offset-spec singleton constructor with no argument.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_OffsetSpec_earliest_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr OffsetSpecEarliest(ref IntPtr outErr);

        /// <summary>
        /// Offset-spec constructor with no argument.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_OffsetSpec_earliestLocal_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr OffsetSpecEarliestLocal(ref IntPtr outErr);

        /// <summary>
        /// Offset-spec constructor with no argument.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_OffsetSpec_earliestPendingUpload_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr OffsetSpecEarliestPendingUpload(ref IntPtr outErr);

        /// <summary>
        /// Offset-spec constructor with no argument.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_OffsetSpec_latest_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr OffsetSpecLatest(ref IntPtr outErr);

        /// <summary>
        /// Offset-spec constructor with no argument.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_OffsetSpec_latestTiered_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr OffsetSpecLatestTiered(ref IntPtr outErr);

        /// <summary>
        /// Offset-spec constructor with no argument.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_OffsetSpec_maxTimestamp_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr OffsetSpecMaxTimestamp(ref IntPtr outErr);

        /// <summary>
        /// Releases an OffsetSpec handle from any of the constructors above.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_OffsetSpec_destroy_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void OffsetSpecDestroy(IntPtr offsetSpec, ref IntPtr outErr);

        /// <summary>
        /// The offset is a long; the result is the value handle used in DeleteRecords maps.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_RecordsToDelete_withOffset_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr RecordsToDeleteWithOffset(long offset, ref IntPtr outErr);

        /// <summary>
        /// Releases a handle from RecordsToDeleteWithOffset.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_RecordsToDelete_destroy_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void RecordsToDeleteDestroy(IntPtr recordsToDelete, ref IntPtr outErr);

        /// <summary>
        /// Its error slot is out, as are those of both TopicCollection siblings.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_TopicCollection_ofTopicIds_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr TopicCollectionOfTopicIds(IntPtr topicIds, out IntPtr outErr);

        /// <summary>
        /// Name form of the collection, with an out slot like the id form.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_TopicCollection_ofTopicNames_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr TopicCollectionOfTopicNames(IntPtr topicNames, out IntPtr outErr);

        /// <summary>
        /// Releases a collection handle; this destroy also uses out.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_TopicCollection_destroy_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void TopicCollectionDestroy(IntPtr topicCollection, out IntPtr outErr);

        /// <summary>Feature objects: feature metadata, version ranges, feature updates and upgrade types.</summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_FeatureMetadata_finalizedFeatures_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr FeatureMetadataFinalizedFeatures(IntPtr featureMetadata, ref IntPtr outErr);

        /// <summary>
        /// The epoch is returned as a long.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_FeatureMetadata_finalizedFeaturesEpoch_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern long FeatureMetadataFinalizedFeaturesEpoch(IntPtr featureMetadata, ref IntPtr outErr);

        /// <summary>
        /// Reader of the supported-features handle.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_FeatureMetadata_supportedFeatures_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr FeatureMetadataSupportedFeatures(IntPtr featureMetadata, ref IntPtr outErr);

        /// <summary>
        /// maxVersionLevel is a short, at most 32,767; upgradeType comes from UpgradeTypeFromCode.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_FeatureUpdate_new_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr FeatureUpdateNew(short maxVersionLevel, IntPtr upgradeType, ref IntPtr outErr);

        /// <summary>
        /// Releases a handle from FeatureUpdateNew.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_FeatureUpdate_destroy_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void FeatureUpdateDestroy(IntPtr featureUpdate, ref IntPtr outErr);

        /// <summary>
        /// Returns a short.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_FinalizedVersionRange_maxVersionLevel_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern short FinalizedVersionRangeMaxVersionLevel(IntPtr finalizedVersionRange, ref IntPtr outErr);

        /// <summary>
        /// Returns a short, the same width as the max level.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_FinalizedVersionRange_minVersionLevel_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern short FinalizedVersionRangeMinVersionLevel(IntPtr finalizedVersionRange, ref IntPtr outErr);

        /// <summary>
        /// Returns a short.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_SupportedVersionRange_maxVersion_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern short SupportedVersionRangeMaxVersion(IntPtr supportedVersionRange, ref IntPtr outErr);

        /// <summary>
        /// Returns a short.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_SupportedVersionRange_minVersion_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern short SupportedVersionRangeMinVersion(IntPtr supportedVersionRange, ref IntPtr outErr);

        /// <summary>
        /// Takes a byte, not the sbyte used by the other FromCode bindings, so codes range from 0
        /// to 255.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_UpgradeType_fromCode_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr UpgradeTypeFromCode(byte code, ref IntPtr outErr);

        /// <summary>Group objects: listings, state and type singletons, descriptions, members, members to remove and offset specs.</summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_ClassicGroupDescription_authorizedOperations_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr ClassicGroupDescriptionAuthorizedOperations(IntPtr classicGroupDescription, ref IntPtr outErr);

        /// <summary>
        /// Reader of the coordinator handle.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_ClassicGroupDescription_coordinator_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr ClassicGroupDescriptionCoordinator(IntPtr classicGroupDescription, ref IntPtr outErr);

        /// <summary>
        /// Reader of the group id string handle.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_ClassicGroupDescription_groupId_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr ClassicGroupDescriptionGroupId(IntPtr classicGroupDescription, ref IntPtr outErr);

        /// <summary>
        /// Returns a member list, each member read with the MemberDescription bindings.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_ClassicGroupDescription_members_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr ClassicGroupDescriptionMembers(IntPtr classicGroupDescription, ref IntPtr outErr);

        /// <summary>
        /// Reader of the protocol string handle.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_ClassicGroupDescription_protocol_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr ClassicGroupDescriptionProtocol(IntPtr classicGroupDescription, ref IntPtr outErr);

        /// <summary>
        /// Reader of the protocol data handle.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_ClassicGroupDescription_protocolData_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr ClassicGroupDescriptionProtocolData(IntPtr classicGroupDescription, ref IntPtr outErr);

        /// <summary>
        /// Returns a state handle that ClassicGroupStateEnum turns into an int.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_ClassicGroupDescription_state_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr ClassicGroupDescriptionState(IntPtr classicGroupDescription, ref IntPtr outErr);

        /// <summary>
        /// Converts a classic group state handle to a plain int.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_ClassicGroupState__enum_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int ClassicGroupStateEnum(IntPtr classicGroupState, ref IntPtr outErr);

        /// <summary>
        /// Reader of the authorized operations handle.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_ConsumerGroupDescription_authorizedOperations_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr ConsumerGroupDescriptionAuthorizedOperations(IntPtr consumerGroupDescription, ref IntPtr outErr);

        /// <summary>
        /// Reader of the coordinator handle.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_ConsumerGroupDescription_coordinator_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr ConsumerGroupDescriptionCoordinator(IntPtr consumerGroupDescription, ref IntPtr outErr);

        /// <summary>
        /// Returns the group epoch as an int.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_ConsumerGroupDescription_groupEpoch_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int ConsumerGroupDescriptionGroupEpoch(IntPtr consumerGroupDescription, ref IntPtr outErr);

        /// <summary>
        /// Reader of the group id string handle.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_ConsumerGroupDescription_groupId_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr ConsumerGroupDescriptionGroupId(IntPtr consumerGroupDescription, ref IntPtr outErr);

        /// <summary>
        /// Returns a GroupState handle that GroupStateEnum turns into an int.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_ConsumerGroupDescription_groupState_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr ConsumerGroupDescriptionGroupState(IntPtr consumerGroupDescription, ref IntPtr outErr);

        /// <summary>
        /// Returns a one-byte flag.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_ConsumerGroupDescription_isSimpleConsumerGroup_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern sbyte ConsumerGroupDescriptionIsSimpleConsumerGroup(IntPtr consumerGroupDescription, ref IntPtr outErr);

        /// <summary>
        /// Returns a member list, read with the MemberDescription bindings.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_ConsumerGroupDescription_members_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr ConsumerGroupDescriptionMembers(IntPtr consumerGroupDescription, ref IntPtr outErr);

        /// <summary>
        /// Reader of the assignor name handle.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_ConsumerGroupDescription_partitionAssignor_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr ConsumerGroupDescriptionPartitionAssignor(IntPtr consumerGroupDescription, ref IntPtr outErr);

        /// <summary>
        /// Returns the target assignment epoch as an int, the same width as the group epoch.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_ConsumerGroupDescription_targetAssignmentEpoch_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int ConsumerGroupDescriptionTargetAssignmentEpoch(IntPtr consumerGroupDescription, ref IntPtr outErr);

        /// <summary>
        /// Returns a GroupType handle that GroupTypeEnum turns into an int.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_ConsumerGroupDescription_type_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr ConsumerGroupDescriptionType(IntPtr consumerGroupDescription, ref IntPtr outErr);

        /// <summary>
        /// Reader of the listing's group id.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_GroupListing_groupId_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr GroupListingGroupId(IntPtr groupListing, ref IntPtr outErr);

        /// <summary>
        /// Reader of the listing's GroupState handle.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_GroupListing_groupState_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr GroupListingGroupState(IntPtr groupListing, ref IntPtr outErr);

        /// <summary>
        /// Reader of the listing's protocol handle.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_GroupListing_protocol_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr GroupListingProtocol(IntPtr groupListing, ref IntPtr outErr);

        /// <summary>
        /// Reader of the listing's GroupType handle.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_GroupListing_type_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr GroupListingType(IntPtr groupListing, ref IntPtr outErr);

        /// <summary>
        /// The GroupState bindings without a subject argument return singleton handles, the kind
        /// InGroupStates lists hold.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_GroupState_assigning_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr GroupStateAssigning(ref IntPtr outErr);

        /// <summary>
        /// GroupState singleton.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_GroupState_completingRebalance_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr GroupStateCompletingRebalance(ref IntPtr outErr);

        /// <summary>
        /// GroupState singleton.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_GroupState_dead_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr GroupStateDead(ref IntPtr outErr);

        /// <summary>
        /// GroupState singleton.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_GroupState_empty_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr GroupStateEmpty(ref IntPtr outErr);

        /// <summary>
        /// The one GroupState binding that takes a handle: it converts it to a plain int.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_GroupState__enum_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int GroupStateEnum(IntPtr groupState, ref IntPtr outErr);

        /// <summary>
        /// GroupState singleton.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_GroupState_notReady_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr GroupStateNotReady(ref IntPtr outErr);

        /// <summary>
        /// GroupState singleton.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_GroupState_preparingRebalance_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr GroupStatePreparingRebalance(ref IntPtr outErr);

        /// <summary>
        /// GroupState singleton.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_GroupState_reconciling_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr GroupStateReconciling(ref IntPtr outErr);

        /// <summary>
        /// GroupState singleton.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_GroupState_stable_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr GroupStateStable(ref IntPtr outErr);

        /// <summary>
        /// GroupState singleton.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_GroupState_unknown_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr GroupStateUnknown(ref IntPtr outErr);

        /// <summary>
        /// The GroupType bindings without a subject argument return singleton handles, the kind
        /// WithTypes lists hold.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_GroupType_classic_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr GroupTypeClassic(ref IntPtr outErr);

        /// <summary>
        /// GroupType singleton.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_GroupType_consumer_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr GroupTypeConsumer(ref IntPtr outErr);

        /// <summary>
        /// Converts a GroupType handle to a plain int.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_GroupType__enum_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int GroupTypeEnum(IntPtr groupType, ref IntPtr outErr);

        /// <summary>
        /// GroupType singleton.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_GroupType_share_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr GroupTypeShare(ref IntPtr outErr);

        /// <summary>
        /// GroupType singleton.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_GroupType_streams_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr GroupTypeStreams(ref IntPtr outErr);

        /// <summary>
        /// GroupType singleton.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_GroupType_unknown_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr GroupTypeUnknown(ref IntPtr outErr);

        /// <summary>
        /// Makes an empty spec; SetTopicPartitions fills it before it goes into a
        /// ListConsumerGroupOffsetsMany map.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_ListConsumerGroupOffsetsSpec_new_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr ListConsumerGroupOffsetsSpecNew(ref IntPtr outErr);

        /// <summary>
        /// Sets the TopicPartition list handle on an existing spec.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_ListConsumerGroupOffsetsSpec_setTopicPartitions_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void ListConsumerGroupOffsetsSpecSetTopicPartitions(IntPtr spec, IntPtr topicPartitions, ref IntPtr outErr);

        /// <summary>
        /// Releases a handle from ListConsumerGroupOffsetsSpecNew.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_ListConsumerGroupOffsetsSpec_destroy_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void ListConsumerGroupOffsetsSpecDestroy(IntPtr listConsumerGroupOffsetsSpec, ref IntPtr outErr);

        /// <summary>
        /// Reader of the assignment's TopicPartition list handle.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_MemberAssignment_topicPartitions_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr MemberAssignmentTopicPartitions(IntPtr memberAssignment, ref IntPtr outErr);

        /// <summary>
        /// Returns a MemberAssignment handle, read with MemberAssignmentTopicPartitions.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_MemberDescription_assignment_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr MemberDescriptionAssignment(IntPtr memberDescription, ref IntPtr outErr);

        /// <summary>
        /// Reader of the client id string handle.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_MemberDescription_clientId_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr MemberDescriptionClientId(IntPtr memberDescription, ref IntPtr outErr);

        /// <summary>
        /// Reader of the consumer id string handle.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_MemberDescription_consumerId_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr MemberDescriptionConsumerId(IntPtr memberDescription, ref IntPtr outErr);

        /// <summary>
        /// Reader of the group instance id string handle.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_MemberDescription_groupInstanceId_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr MemberDescriptionGroupInstanceId(IntPtr memberDescription, ref IntPtr outErr);

        /// <summary>
        /// Reader of the host string handle.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_MemberDescription_host_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr MemberDescriptionHost(IntPtr memberDescription, ref IntPtr outErr);

        /// <summary>
        /// Returns the member epoch as an int.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_MemberDescription_memberEpoch_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int MemberDescriptionMemberEpoch(IntPtr memberDescription, ref IntPtr outErr);

        /// <summary>
        /// Reader of the rack id string handle.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_MemberDescription_rackId_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr MemberDescriptionRackId(IntPtr memberDescription, ref IntPtr outErr);

        /// <summary>
        /// Returns a second MemberAssignment handle, read the same way as the current assignment.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_MemberDescription_targetAssignment_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr MemberDescriptionTargetAssignment(IntPtr memberDescription, ref IntPtr outErr);

        /// <summary>
        /// Returns a one-byte flag.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_MemberDescription_upgraded_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern sbyte MemberDescriptionUpgraded(IntPtr memberDescription, ref IntPtr outErr);

        /// <summary>
        /// Takes a group instance id handle; the result goes into the list passed to
        /// RemoveMembersFromConsumerGroupOptionsWithMembers.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_MemberToRemove_new_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr MemberToRemoveNew(IntPtr groupInstanceId, ref IntPtr outErr);

        /// <summary>
        /// Releases a handle from MemberToRemoveNew.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_MemberToRemove_destroy_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void MemberToRemoveDestroy(IntPtr memberToRemove, ref IntPtr outErr);

        /// <summary>Log directory objects: descriptions, replica infos, replica log dir infos and topic partition replicas.</summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_LogDirDescription_errorOf_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr LogDirDescriptionErrorOf(IntPtr logDirDescription, ref IntPtr outErr);

        /// <summary>
        /// Returns a one-byte flag.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_LogDirDescription_isCordonedOf_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern sbyte LogDirDescriptionIsCordonedOf(IntPtr logDirDescription, ref IntPtr outErr);

        /// <summary>
        /// Returns the replica infos, each one read with the ReplicaInfo bindings.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_LogDirDescription_replicaInfos_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr LogDirDescriptionReplicaInfos(IntPtr logDirDescription, ref IntPtr outErr);

        /// <summary>
        /// Returns a byte count as a long.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_LogDirDescription_totalBytesOf_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern long LogDirDescriptionTotalBytesOf(IntPtr logDirDescription, ref IntPtr outErr);

        /// <summary>
        /// Returns a byte count as a long.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_LogDirDescription_usableBytesOf_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern long LogDirDescriptionUsableBytesOf(IntPtr logDirDescription, ref IntPtr outErr);

        /// <summary>
        /// Returns the lag as a long.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_ReplicaInfo_offsetLag_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern long ReplicaInfoOffsetLag(IntPtr replicaInfo, ref IntPtr outErr);

        /// <summary>
        /// Returns a one-byte flag.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_ReplicaInfo_isFuture_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern sbyte ReplicaInfoIsFuture(IntPtr replicaInfo, ref IntPtr outErr);

        /// <summary>
        /// Returns the size as a long.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_ReplicaInfo_size_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern long ReplicaInfoSize(IntPtr replicaInfo, ref IntPtr outErr);

        /// <summary>
        /// Reader of the current directory string handle.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_ReplicaLogDirInfo_currentReplicaLogDirOf_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr ReplicaLogDirInfoCurrentReplicaLogDirOf(IntPtr replicaLogDirInfo, ref IntPtr outErr);

        /// <summary>
        /// Returns the current lag as a long.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_ReplicaLogDirInfo_currentReplicaOffsetLagOf_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern long ReplicaLogDirInfoCurrentReplicaOffsetLagOf(IntPtr replicaLogDirInfo, ref IntPtr outErr);

        /// <summary>
        /// Reader of the future directory string handle.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_ReplicaLogDirInfo_futureReplicaLogDirOf_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr ReplicaLogDirInfoFutureReplicaLogDirOf(IntPtr replicaLogDirInfo, ref IntPtr outErr);

        /// <summary>
        /// Returns the future lag as a long.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_ReplicaLogDirInfo_futureReplicaOffsetLagOf_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern long ReplicaLogDirInfoFutureReplicaOffsetLagOf(IntPtr replicaLogDirInfo, ref IntPtr outErr);

        /// <summary>
        /// Takes the same three values as the managed TopicPartitionReplica, with partition and
        /// broker id as plain ints.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_TopicPartitionReplica_new_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr TopicPartitionReplicaNew(IntPtr topic, int partition, int brokerId, ref IntPtr outErr);

        /// <summary>
        /// Returns the broker id as an int.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_TopicPartitionReplica_brokerId_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int TopicPartitionReplicaBrokerId(IntPtr topicPartitionReplica, ref IntPtr outErr);

        /// <summary>
        /// Returns the partition as an int.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_TopicPartitionReplica_partition_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int TopicPartitionReplicaPartition(IntPtr topicPartitionReplica, ref IntPtr outErr);

        /// <summary>
        /// Reader of the topic string handle.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_TopicPartitionReplica_topic_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr TopicPartitionReplicaTopic(IntPtr topicPartitionReplica, ref IntPtr outErr);

        /// <summary>
        /// Releases a handle from TopicPartitionReplicaNew.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_TopicPartitionReplica_destroy_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void TopicPartitionReplicaDestroy(IntPtr topicPartitionReplica, ref IntPtr outErr);

        /// <summary>Client quota objects: filter components, filters, entities, alteration operations and alterations.</summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_ClientQuotaAlteration_new_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr ClientQuotaAlterationNew(IntPtr entity, IntPtr ops, ref IntPtr outErr);

        /// <summary>
        /// Releases a handle from ClientQuotaAlterationNew.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_ClientQuotaAlteration_destroy_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void ClientQuotaAlterationDestroy(IntPtr clientQuotaAlteration, ref IntPtr outErr);

        /// <summary>
        /// The quota value crosses as a double, the only floating-point parameter in these
        /// bindings.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_ClientQuotaAlterationOp_new_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr ClientQuotaAlterationOpNew(IntPtr key, double value, ref IntPtr outErr);

        /// <summary>
        /// Releases a handle from ClientQuotaAlterationOpNew.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_ClientQuotaAlterationOp_destroy_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void ClientQuotaAlterationOpDestroy(IntPtr clientQuotaAlterationOp, ref IntPtr outErr);

        /// <summary>
        /// Builds an entity from an entries map handle.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_ClientQuotaEntity_new_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr ClientQuotaEntityNew(IntPtr entries, ref IntPtr outErr);

        /// <summary>
        /// Reader of the entity's entries handle.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_ClientQuotaEntity_entries_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr ClientQuotaEntityEntries(IntPtr clientQuotaEntity, ref IntPtr outErr);

        /// <summary>
        /// Releases a handle from ClientQuotaEntityNew.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_ClientQuotaEntity_destroy_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void ClientQuotaEntityDestroy(IntPtr clientQuotaEntity, ref IntPtr outErr);

        /// <summary>
        /// Builds a filter from a list handle of components.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_ClientQuotaFilter_contains_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr ClientQuotaFilterContains(IntPtr components, ref IntPtr outErr);

        /// <summary>
        /// The other filter form; it takes the same component list handle.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_ClientQuotaFilter_containsOnly_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr ClientQuotaFilterContainsOnly(IntPtr components, ref IntPtr outErr);

        /// <summary>
        /// Releases a filter from either constructor.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_ClientQuotaFilter_destroy_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void ClientQuotaFilterDestroy(IntPtr clientQuotaFilter, ref IntPtr outErr);

        /// <summary>
        /// Component for an entity type's default entity.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_ClientQuotaFilterComponent_ofDefaultEntity_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr ClientQuotaFilterComponentOfDefaultEntity(IntPtr entityType, ref IntPtr outErr);

        /// <summary>
        /// Component that adds a match handle to the entity type.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_ClientQuotaFilterComponent_ofEntity_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr ClientQuotaFilterComponentOfEntity(IntPtr entityType, IntPtr match, ref IntPtr outErr);

        /// <summary>
        /// Component with only the entity type.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_ClientQuotaFilterComponent_ofEntityType_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr ClientQuotaFilterComponentOfEntityType(IntPtr entityType, ref IntPtr outErr);

        /// <summary>
        /// Releases a component from any of the three constructors.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_ClientQuotaFilterComponent_destroy_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void ClientQuotaFilterComponentDestroy(IntPtr clientQuotaFilterComponent, ref IntPtr outErr);

        /// <summary>Leader and reassignment objects: election type singletons, new reassignments and ongoing reassignments.</summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_ElectionType_preferred_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr ElectionTypePreferred(ref IntPtr outErr);

        /// <summary>
        /// The other election-type singleton; both take only the error slot.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_ElectionType_unclean_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr ElectionTypeUnclean(ref IntPtr outErr);

        /// <summary>
        /// Takes a target replica list handle.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_NewPartitionReassignment_new_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr NewPartitionReassignmentNew(IntPtr targetReplicas, ref IntPtr outErr);

        /// <summary>
        /// Releases a handle from NewPartitionReassignmentNew.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_NewPartitionReassignment_destroy_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void NewPartitionReassignmentDestroy(IntPtr newPartitionReassignment, ref IntPtr outErr);

        /// <summary>
        /// Reader of the replicas being added.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_PartitionReassignment_addingReplicas_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr PartitionReassignmentAddingReplicas(IntPtr partitionReassignment, ref IntPtr outErr);

        /// <summary>
        /// Reader of the replicas being removed.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_PartitionReassignment_removingReplicas_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr PartitionReassignmentRemovingReplicas(IntPtr partitionReassignment, ref IntPtr outErr);

        /// <summary>
        /// Reader of the full replica list.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_PartitionReassignment_replicas_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr PartitionReassignmentReplicas(IntPtr partitionReassignment, ref IntPtr outErr);

        /// <summary>Delegation token objects: tokens, token information and principals.</summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_DelegationToken_hmac_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern KafkaBytes DelegationTokenHmac(IntPtr delegationToken, ref IntPtr outErr);

        /// <summary>
        /// Returns the token information handle, read with the TokenInformation bindings.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_DelegationToken_tokenInfo_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr DelegationTokenTokenInfo(IntPtr delegationToken, ref IntPtr outErr);

        /// <summary>
        /// Takes a principal type handle and a name handle.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_KafkaPrincipal_new_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr KafkaPrincipalNew(IntPtr principalType, IntPtr name, ref IntPtr outErr);

        /// <summary>
        /// Reader of the principal's name.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_KafkaPrincipal_name_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr KafkaPrincipalName(IntPtr kafkaPrincipal, ref IntPtr outErr);

        /// <summary>
        /// Reader of the principal type handle.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_KafkaPrincipal_principalType_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr KafkaPrincipalPrincipalType(IntPtr kafkaPrincipal, ref IntPtr outErr);

        /// <summary>
        /// Returns a one-byte flag.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_KafkaPrincipal_tokenAuthenticated_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern sbyte KafkaPrincipalTokenAuthenticated(IntPtr kafkaPrincipal, ref IntPtr outErr);

        /// <summary>
        /// Releases a handle from KafkaPrincipalNew.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_KafkaPrincipal_destroy_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void KafkaPrincipalDestroy(IntPtr kafkaPrincipal, ref IntPtr outErr);

        /// <summary>
        /// Returns the timestamp as a long, unlike the renew and expire results, which return
        /// handles.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_TokenInformation_expiryTimestamp_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern long TokenInformationExpiryTimestamp(IntPtr tokenInformation, ref IntPtr outErr);

        /// <summary>
        /// Returns the timestamp as a long.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_TokenInformation_issueTimestamp_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern long TokenInformationIssueTimestamp(IntPtr tokenInformation, ref IntPtr outErr);

        /// <summary>
        /// Returns the timestamp as a long.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_TokenInformation_maxTimestamp_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern long TokenInformationMaxTimestamp(IntPtr tokenInformation, ref IntPtr outErr);

        /// <summary>
        /// Returns the owner as a principal handle.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_TokenInformation_owner_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr TokenInformationOwner(IntPtr tokenInformation, ref IntPtr outErr);

        /// <summary>
        /// Returns the renewers as a list handle.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_TokenInformation_renewers_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr TokenInformationRenewers(IntPtr tokenInformation, ref IntPtr outErr);

        /// <summary>
        /// Reader of the token id string handle.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_TokenInformation_tokenId_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr TokenInformationTokenId(IntPtr tokenInformation, ref IntPtr outErr);

        /// <summary>
        /// Returns the requester as a principal handle.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_TokenInformation_tokenRequester_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr TokenInformationTokenRequester(IntPtr tokenInformation, ref IntPtr outErr);

        /// <summary>Transaction and producer objects: abort specs, partition producer states and producer states.</summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_AbortTransactionSpec_new_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr AbortTransactionSpecNew(IntPtr topicPartition, long producerId, short producerEpoch, int coordinatorEpoch, ref IntPtr outErr);

        /// <summary>
        /// Releases a handle from AbortTransactionSpecNew.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_AbortTransactionSpec_destroy_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void AbortTransactionSpecDestroy(IntPtr abortTransactionSpec, ref IntPtr outErr);

        /// <summary>
        /// Returns the active producers, each one read with the ProducerState bindings.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_PartitionProducerState_activeProducers_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr PartitionProducerStateActiveProducers(IntPtr partitionProducerState, ref IntPtr outErr);

        /// <summary>
        /// Returns the coordinator epoch as an int, the width AbortTransactionSpecNew takes for it.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_ProducerState_coordinatorEpoch_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int ProducerStateCoordinatorEpoch(IntPtr producerState, ref IntPtr outErr);

        /// <summary>
        /// Returns a long offset.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_ProducerState_currentTransactionStartOffset_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern long ProducerStateCurrentTransactionStartOffset(IntPtr producerState, ref IntPtr outErr);

        /// <summary>
        /// Returns an int.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_ProducerState_lastSequence_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int ProducerStateLastSequence(IntPtr producerState, ref IntPtr outErr);

        /// <summary>
        /// Returns a long.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_ProducerState_lastTimestamp_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern long ProducerStateLastTimestamp(IntPtr producerState, ref IntPtr outErr);

        /// <summary>
        /// Returns an int, while AbortTransactionSpecNew takes the producer epoch as a short, so a
        /// value read here has to be narrowed, and one above 32,767 does not fit.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_ProducerState_producerEpoch_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int ProducerStateProducerEpoch(IntPtr producerState, ref IntPtr outErr);

        /// <summary>
        /// Returns a long, the same width AbortTransactionSpecNew takes for the producer id.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_ProducerState_producerId_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern long ProducerStateProducerId(IntPtr producerState, ref IntPtr outErr);

        /// <summary>Mock admin client builder: creation, settings, build and destruction.</summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_MockAdminClient_create_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr MockAdminClientCreate(ref IntPtr outErr);

        /// <summary>
        /// Returns the builder as a raw IntPtr, while the builder setters and build take a
        /// SafeMockAdminClientBuilderHandle.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_MockAdminClientBuilder_new_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr MockAdminClientBuilderNew(ref IntPtr outErr);

        /// <summary>
        /// Returns the built mock client as a raw IntPtr.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_MockAdminClientBuilder_build_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr MockAdminClientBuilderBuild(SafeMockAdminClientBuilderHandle builder, ref IntPtr outErr);

        /// <summary>
        /// Sets the broker log directories from one handle.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_MockAdminClientBuilder_setBrokerLogDirs_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void MockAdminClientBuilderSetBrokerLogDirs(SafeMockAdminClientBuilderHandle builder, IntPtr brokerLogDirs, ref IntPtr outErr);

        /// <summary>
        /// Sets the brokers from a list handle.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_MockAdminClientBuilder_setBrokers_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void MockAdminClientBuilderSetBrokers(SafeMockAdminClientBuilderHandle builder, IntPtr brokers, ref IntPtr outErr);

        /// <summary>
        /// Sets the cluster id from a string handle.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_MockAdminClientBuilder_setClusterId_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void MockAdminClientBuilderSetClusterId(SafeMockAdminClientBuilderHandle builder, IntPtr clusterId, ref IntPtr outErr);

        /// <summary>
        /// The controller is chosen by an int index, not by a node handle.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_MockAdminClientBuilder_setController_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void MockAdminClientBuilderSetController(SafeMockAdminClientBuilderHandle builder, int index, ref IntPtr outErr);

        /// <summary>
        /// Sets the default group configs from one handle.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_MockAdminClientBuilder_setDefaultGroupConfigs_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void MockAdminClientBuilderSetDefaultGroupConfigs(SafeMockAdminClientBuilderHandle builder, IntPtr groupConfigs, ref IntPtr outErr);

        /// <summary>
        /// The partition count is a short here, at most 32,767, whereas NewTopic takes an int.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_MockAdminClientBuilder_setDefaultPartitions_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void MockAdminClientBuilderSetDefaultPartitions(SafeMockAdminClientBuilderHandle builder, short numPartitions, ref IntPtr outErr);

        /// <summary>
        /// The replication factor is an int here, whereas NewTopic takes a short.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_MockAdminClientBuilder_setDefaultReplicationFactor_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void MockAdminClientBuilderSetDefaultReplicationFactor(SafeMockAdminClientBuilderHandle builder, int defaultReplicationFactor, ref IntPtr outErr);

        /// <summary>
        /// Sets the feature levels from a map handle.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_MockAdminClientBuilder_setFeatureLevels_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void MockAdminClientBuilderSetFeatureLevels(SafeMockAdminClientBuilderHandle builder, IntPtr featureLevels, ref IntPtr outErr);

        /// <summary>
        /// Sets the maximum supported feature levels from a map handle.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_MockAdminClientBuilder_setMaxSupportedFeatureLevels_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void MockAdminClientBuilderSetMaxSupportedFeatureLevels(SafeMockAdminClientBuilderHandle builder, IntPtr featureLevels, ref IntPtr outErr);

        /// <summary>
        /// Sets the minimum supported feature levels from a map handle.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_MockAdminClientBuilder_setMinSupportedFeatureLevels_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void MockAdminClientBuilderSetMinSupportedFeatureLevels(SafeMockAdminClientBuilderHandle builder, IntPtr featureLevels, ref IntPtr outErr);

        /// <summary>
        /// Sets the broker count as a plain int.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_MockAdminClientBuilder_setNumBrokers_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void MockAdminClientBuilderSetNumBrokers(SafeMockAdminClientBuilderHandle builder, int numBrokers, ref IntPtr outErr);

        /// <summary>
        /// Takes a one-byte flag.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_MockAdminClientBuilder_setUsingRaftController_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void MockAdminClientBuilderSetUsingRaftController(SafeMockAdminClientBuilderHandle builder, sbyte usingRaftController, ref IntPtr outErr);

        /// <summary>
        /// Takes the raw builder pointer, unlike the setters, which take the SafeHandle type.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_MockAdminClientBuilder_destroy_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void MockAdminClientBuilderDestroy(IntPtr builder, ref IntPtr outErr);

        /// <summary>Mock admin client: creation, admin view, cluster controls, offset seeding and destruction.</summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_MockAdminClient_new_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr MockAdminClientNew(ref IntPtr outErr);

        /// <summary>
        /// Takes a broker list handle and a controller handle.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_MockAdminClient_withBrokersController_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr MockAdminClientWithBrokersController(IntPtr brokers, IntPtr controller, ref IntPtr outErr);

        /// <summary>
        /// The internal flag is one byte and comes first; name, partitions and configs follow as
        /// handles.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_MockAdminClient_addTopic_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void MockAdminClientAddTopic(IntPtr mock, sbyte isInternal, IntPtr name, IntPtr partitions, IntPtr configs, ref IntPtr outErr);

        /// <summary>
        /// Returns an admin view of the mock as a raw IntPtr.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_MockAdminClient_asAdmin_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr MockAdminClientAsAdmin(IntPtr mock, ref IntPtr outErr);

        /// <summary>
        /// Marks a topic by name.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_MockAdminClient_markTopicForDeletion_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void MockAdminClientMarkTopicForDeletion(IntPtr mock, IntPtr name, ref IntPtr outErr);

        /// <summary>
        /// Replaces the controller with a node handle.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_MockAdminClient_setController_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void MockAdminClientSetController(IntPtr mock, IntPtr controller, ref IntPtr outErr);

        /// <summary>
        /// The remaining fetch count is a plain int for one topic name.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_MockAdminClient_setFetchesRemainingUntilVisible_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void MockAdminClientSetFetchesRemainingUntilVisible(IntPtr mock, IntPtr topicName, int fetchesRemainingUntilVisible, ref IntPtr outErr);

        /// <summary>
        /// numberOfRequest is a plain int.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_MockAdminClient_timeoutNextRequest_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void MockAdminClientTimeoutNextRequest(IntPtr mock, int numberOfRequest, ref IntPtr outErr);

        /// <summary>
        /// Takes a map handle of new offsets, as the two update calls below do.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_MockAdminClient_updateBeginningOffsets_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void MockAdminClientUpdateBeginningOffsets(IntPtr mock, IntPtr newOffsets, ref IntPtr outErr);

        /// <summary>
        /// Takes a map handle of new offsets.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_MockAdminClient_updateConsumerGroupOffsets_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void MockAdminClientUpdateConsumerGroupOffsets(IntPtr mock, IntPtr newOffsets, ref IntPtr outErr);

        /// <summary>
        /// Takes a map handle of new offsets.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_MockAdminClient_updateEndOffsets_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void MockAdminClientUpdateEndOffsets(IntPtr mock, IntPtr newOffsets, ref IntPtr outErr);

        /// <summary>
        /// The mock takes raw IntPtr throughout, so this is its only release.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_MockAdminClient_destroy_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void MockAdminClientDestroy(IntPtr mock, ref IntPtr outErr);
    }
}
