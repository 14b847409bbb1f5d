/*
 * Binds native admin functions, once for the whole process, into static readonly fields, so each
 * binding is created a single time and reused wherever its field is read. The fields come in
 * repeated sets, one set per admin operation. Each set has a New/Set/Destroy triple for the
 * operation's options and a destroy function for its result handle. It also has accessors that
 * read values out of a result, and converters that copy a native pointer into a managed key or
 * value. Every initializer refers only to a method, a capture-free lambda or a framework comparer,
 * never to another static field, so the order in which partial declarations' initializers run
 * changes no value. The fields are static, so every NativeAdminClient instance shares the same
 * bindings. An exception from any initializer would surface as a TypeInitializationException on
 * first use of the class.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Confluent.Kafka.Admin;
using Confluent.Kafka.Consumer;
using Confluent.Kafka.Internal.Interop;


namespace Confluent.Kafka.Internal
{
    internal sealed partial class NativeAdminClient : IDisposable
    {
        /// <summary>
        /// ACL operations. Each of these three ResultFuture values is built from the NativeMethods
        /// function that reads values out of one ACL result kind: create, delete or describe. They
        /// share one type, so code written against ResultFuture accepts any of them. Only the
        /// matching operation name tells which result handle each one belongs with.
        /// </summary>
        private static readonly ResultFuture s_createAclsValues = new(NativeMethods.CreateAclsResultValues);
        private static readonly ResultFuture s_deleteAclsValues = new(NativeMethods.DeleteAclsResultValues);
        private static readonly ResultFuture s_describeAclsValues = new(NativeMethods.DescribeAclsResultValues);
        /// <summary>
        /// Options triple for CreateAcls: New binds CreateAclsOptionsNew, Set binds this class's
        /// SetCreateAclsOption, and Destroy binds CreateAclsOptionsDestroy. New and Destroy in a
        /// triple bind native functions with the same operation prefix. Pairing
        /// s_newCreateAclsOptions with s_destroyDeleteAclsOptions, for example, would hand
        /// DeleteAclsOptionsDestroy a handle made by CreateAclsOptionsNew.
        /// </summary>
        private static readonly AdminOptionsMarshal.New s_newCreateAclsOptions = new(NativeMethods.CreateAclsOptionsNew);
        /// <summary>
        /// A method-group conversion, so the field holds a delegate straight to the static setter.
        /// The type argument ties it to CreateAclsOptions, and every Set field below repeats this
        /// with its own options class.
        /// </summary>
        private static readonly AdminOptionsMarshal.Set<CreateAclsOptions> s_setCreateAclsOption = SetCreateAclsOption;
        /// <summary>
        /// Options destroyers are typed AdminOptionsMarshal.Destroy, a type distinct from
        /// SafeAdminResultHandle.Destroy used for results. An options destroyer therefore cannot be
        /// stored where a result destroyer is expected, nor the reverse.
        /// </summary>
        private static readonly AdminOptionsMarshal.Destroy s_destroyCreateAclsOptions = new(NativeMethods.CreateAclsOptionsDestroy);
        /// <summary>
        /// Result-handle destroyer for CreateAcls results, bound to CreateAclsResultDestroy. Each
        /// operation below has its own such field, matched to it by name.
        /// </summary>
        private static readonly SafeAdminResultHandle.Destroy s_destroyCreateAclsResult = new(NativeMethods.CreateAclsResultDestroy);
        private static readonly AdminOptionsMarshal.New s_newDescribeAclsOptions = new(NativeMethods.DescribeAclsOptionsNew);
        private static readonly AdminOptionsMarshal.Set<DescribeAclsOptions> s_setDescribeAclsOption = SetDescribeAclsOption;
        private static readonly AdminOptionsMarshal.Destroy s_destroyDescribeAclsOptions = new(NativeMethods.DescribeAclsOptionsDestroy);
        private static readonly SafeAdminResultHandle.Destroy s_destroyDescribeAclsResult = new(NativeMethods.DescribeAclsResultDestroy);
        private static readonly AdminOptionsMarshal.New s_newDeleteAclsOptions = new(NativeMethods.DeleteAclsOptionsNew);
        private static readonly AdminOptionsMarshal.Set<DeleteAclsOptions> s_setDeleteAclsOption = SetDeleteAclsOption;
        private static readonly AdminOptionsMarshal.Destroy s_destroyDeleteAclsOptions = new(NativeMethods.DeleteAclsOptionsDestroy);
        private static readonly SafeAdminResultHandle.Destroy s_destroyDeleteAclsResult = new(NativeMethods.DeleteAclsResultDestroy);
        /// <summary>
        /// Key converter: copies the native ACL binding at the pointer into a managed AclBinding
        /// through AclMarshal.CopyOutBinding. The next line does the same for an AclBindingFilter.
        /// A stored Func&lt;IntPtr, T&gt; can be passed on repeatedly without a new delegate being
        /// made at each use.
        /// </summary>
        private static readonly Func<IntPtr, Common.Acl.AclBinding> s_aclBindingKey = AclMarshal.CopyOutBinding;
        private static readonly Func<IntPtr, Common.Acl.AclBindingFilter> s_aclBindingFilterKey = AclMarshal.CopyOutFilter;
        /// <summary>
        /// These two converters turn one native pointer into a whole managed value: a read-only
        /// collection of AclBinding, or a DeleteAclsResult.FilterResults.
        /// </summary>
        private static readonly Func<IntPtr, IReadOnlyCollection<Common.Acl.AclBinding>> s_copyOutAclBindings = AclMarshal.CopyOutBindings;
        private static readonly Func<IntPtr, DeleteAclsResult.FilterResults> s_copyOutFilterResults = AclMarshal.CopyOutFilterResults;

        /// <summary>
        /// Configuration operations. AlterConfigs and DescribeConfigs results are read through
        /// Values accessors, while ListConfigResources is read through an All accessor, as the
        /// bound NativeMethods names show.
        /// </summary>
        private static readonly ResultFuture s_alterConfigsValues = new(NativeMethods.AlterConfigsResultValues);
        private static readonly ResultFuture s_describeConfigsValues = new(NativeMethods.DescribeConfigsResultValues);
        private static readonly ResultFuture s_listConfigResourcesAll = new(NativeMethods.ListConfigResourcesResultAll);
        private static readonly AdminOptionsMarshal.New s_newDescribeConfigsOptions = new(NativeMethods.DescribeConfigsOptionsNew);
        private static readonly AdminOptionsMarshal.Set<DescribeConfigsOptions> s_setDescribeConfigsOption = SetDescribeConfigsOption;
        private static readonly AdminOptionsMarshal.Destroy s_destroyDescribeConfigsOptions = new(NativeMethods.DescribeConfigsOptionsDestroy);
        private static readonly SafeAdminResultHandle.Destroy s_destroyDescribeConfigsResult = new(NativeMethods.DescribeConfigsResultDestroy);
        private static readonly AdminOptionsMarshal.New s_newAlterConfigsOptions = new(NativeMethods.AlterConfigsOptionsNew);
        private static readonly AdminOptionsMarshal.Set<AlterConfigsOptions> s_setAlterConfigsOption = SetAlterConfigsOption;
        private static readonly AdminOptionsMarshal.Destroy s_destroyAlterConfigsOptions = new(NativeMethods.AlterConfigsOptionsDestroy);
        private static readonly SafeAdminResultHandle.Destroy s_destroyAlterConfigsResult = new(NativeMethods.AlterConfigsResultDestroy);
        private static readonly AdminOptionsMarshal.New s_newListConfigResourcesOptions = new(NativeMethods.ListConfigResourcesOptionsNew);
        private static readonly AdminOptionsMarshal.Set<ListConfigResourcesOptions> s_setListConfigResourcesOption = SetListConfigResourcesOption;
        private static readonly AdminOptionsMarshal.Destroy s_destroyListConfigResourcesOptions = new(NativeMethods.ListConfigResourcesOptionsDestroy);
        private static readonly SafeAdminResultHandle.Destroy s_destroyListConfigResourcesResult = new(NativeMethods.ListConfigResourcesResultDestroy);
        /// <summary>
        /// Copies the native config resource at the pointer into a managed ConfigResource key.
        /// s_configResourceComparer further down compares values of this same type.
        /// </summary>
        private static readonly Func<IntPtr, Common.Config.ConfigResource> s_configResourceKey = ConfigResourceMarshal.CopyOut;
        private static readonly Func<IntPtr, Confluent.Kafka.Admin.Config> s_copyOutConfig = ConfigEntriesMarshal.CopyOut;
        /// <summary>
        /// Bound to this class's own CopyOutConfigResources method rather than to a marshal helper;
        /// it yields a read-only collection of ConfigResource.
        /// </summary>
        private static readonly Func<IntPtr, IReadOnlyCollection<Common.Config.ConfigResource>> s_copyOutConfigResources = CopyOutConfigResources;
        /// <summary>
        /// UnregisterController has the same options triple and result destroyer as the other
        /// operations, plus the All accessor that closes this group.
        /// </summary>
        private static readonly AdminOptionsMarshal.New s_newUnregisterControllerOptions = new(NativeMethods.UnregisterControllerOptionsNew);
        private static readonly AdminOptionsMarshal.Set<UnregisterControllerOptions> s_setUnregisterControllerOption = SetUnregisterControllerOption;
        private static readonly AdminOptionsMarshal.Destroy s_destroyUnregisterControllerOptions = new(NativeMethods.UnregisterControllerOptionsDestroy);
        private static readonly SafeAdminResultHandle.Destroy s_destroyUnregisterControllerResult = new(NativeMethods.UnregisterControllerResultDestroy);
        private static readonly ResultFuture s_unregisterControllerAll = new(NativeMethods.UnregisterControllerResultAll);

        /// <summary>
        /// Three mock-cluster seeding functions share the SeedOffsetsFunction delegate type, so
        /// they take identical parameters. Code written against that type can seed beginning
        /// offsets, consumer group offsets or end offsets just by picking a field. Each is a plain
        /// method-group conversion with no wrapper in between.
        /// </summary>
        private static readonly SeedOffsetsFunction s_mockAdminClientUpdateBeginningOffsets = NativeMethods.MockAdminClientUpdateBeginningOffsets;
        private static readonly SeedOffsetsFunction s_mockAdminClientUpdateConsumerGroupOffsets = NativeMethods.MockAdminClientUpdateConsumerGroupOffsets;
        private static readonly SeedOffsetsFunction s_mockAdminClientUpdateEndOffsets = NativeMethods.MockAdminClientUpdateEndOffsets;
        /// <summary>
        /// EqualityComparer.Default for ConfigResource uses IEquatable&lt;ConfigResource&gt; when
        /// the type implements it, and otherwise falls back to object.Equals and GetHashCode.
        /// Keeping it in a field gives one comparer instance for any lookup keyed by
        /// ConfigResource.
        /// </summary>
        private static readonly IEqualityComparer<Common.Config.ConfigResource> s_configResourceComparer = EqualityComparer<Common.Config.ConfigResource>.Default;
        /// <summary>
        /// Completion callback bound to OnCloseCompletion. If this delegate is handed to native
        /// code, the static field keeps it reachable for the type's whole lifetime. The garbage
        /// collector then cannot reclaim it while native code may still call it, which a delegate
        /// created only at a call site would not ensure.
        /// </summary>
        private static readonly NativeMethods.AdminVoidCallback s_closeCompletion = OnCloseCompletion;

        /// <summary>
        /// Feature operations. DescribeFeatures and UpdateFeatures each get an options triple and a
        /// result destroyer. Describe results are read through a feature-metadata accessor and
        /// update results through a Values accessor.
        /// </summary>
        private static readonly AdminOptionsMarshal.New s_newDescribeFeaturesOptions = new(NativeMethods.DescribeFeaturesOptionsNew);
        private static readonly AdminOptionsMarshal.Set<DescribeFeaturesOptions> s_setDescribeFeaturesOption = SetDescribeFeaturesOption;
        private static readonly AdminOptionsMarshal.Destroy s_destroyDescribeFeaturesOptions = new(NativeMethods.DescribeFeaturesOptionsDestroy);
        private static readonly AdminOptionsMarshal.New s_newUpdateFeaturesOptions = new(NativeMethods.UpdateFeaturesOptionsNew);
        private static readonly AdminOptionsMarshal.Set<UpdateFeaturesOptions> s_setUpdateFeaturesOption = SetUpdateFeaturesOption;
        private static readonly AdminOptionsMarshal.Destroy s_destroyUpdateFeaturesOptions = new(NativeMethods.UpdateFeaturesOptionsDestroy);
        private static readonly SafeAdminResultHandle.Destroy s_destroyDescribeFeaturesResult = new(NativeMethods.DescribeFeaturesResultDestroy);
        private static readonly SafeAdminResultHandle.Destroy s_destroyUpdateFeaturesResult = new(NativeMethods.UpdateFeaturesResultDestroy);
        private static readonly ResultFuture s_describeFeaturesFeatureMetadata = new(NativeMethods.DescribeFeaturesResultFeatureMetadata);
        private static readonly ResultFuture s_updateFeaturesValues = new(NativeMethods.UpdateFeaturesResultValues);
        /// <summary>
        /// Copies the native feature metadata at the pointer into a managed FeatureMetadata.
        /// </summary>
        private static readonly Func<IntPtr, FeatureMetadata> s_copyOutFeatureMetadata = FeatureMetadataMarshal.CopyOut;

        /// <summary>
        /// Five native calls are typed GroupIdsRpc and so share one parameter list:
        /// DeleteConsumerGroups here, DescribeClassicGroups and DescribeConsumerGroups below, and
        /// DescribeTransactions and FenceProducers in the transaction group.
        /// </summary>
        private static readonly GroupIdsRpc s_adminDeleteConsumerGroupsWithOptions = NativeMethods.AdminDeleteConsumerGroupsWithOptions;
        /// <summary>
        /// AlterConsumerGroupOffsets and DeleteConsumerGroupOffsets each pair an All accessor with
        /// a keyed per-partition accessor of type KeyedResultFuture, so one result can be read as a
        /// whole or partition by partition.
        /// </summary>
        private static readonly ResultFuture s_alterConsumerGroupOffsetsAll = new(NativeMethods.AlterConsumerGroupOffsetsResultAll);
        private static readonly KeyedResultFuture s_alterConsumerGroupOffsetsPartitionResult = new(NativeMethods.AlterConsumerGroupOffsetsResultPartitionResult);
        private static readonly ResultFuture s_deleteConsumerGroupOffsetsAll = new(NativeMethods.DeleteConsumerGroupOffsetsResultAll);
        private static readonly KeyedResultFuture s_deleteConsumerGroupOffsetsPartitionResult = new(NativeMethods.DeleteConsumerGroupOffsetsResultPartitionResult);
        /// <summary>
        /// DeleteConsumerGroups results are read through the deleted-groups accessor. The next line
        /// binds the keyed accessor for listed group offsets, whose native name includes the group
        /// id.
        /// </summary>
        private static readonly ResultFuture s_deleteConsumerGroupsDeletedGroups = new(NativeMethods.DeleteConsumerGroupsResultDeletedGroups);
        private static readonly KeyedResultFuture s_listConsumerGroupOffsetsPartitionsToOffsetAndMetadataWithGroupId = new(NativeMethods.ListConsumerGroupOffsetsResultPartitionsToOffsetAndMetadataWithGroupId);
        /// <summary>
        /// RemoveMembersFromConsumerGroup has the same All-plus-keyed pairing as the offset
        /// operations, keyed per member instead of per partition.
        /// </summary>
        private static readonly ResultFuture s_removeMembersFromConsumerGroupAll = new(NativeMethods.RemoveMembersFromConsumerGroupResultAll);
        private static readonly KeyedResultFuture s_removeMembersFromConsumerGroupMemberResult = new(NativeMethods.RemoveMembersFromConsumerGroupResultMemberResult);
        /// <summary>
        /// Options triples and result destroyers for the consumer-group operations follow, one set
        /// per operation, each bound to native functions sharing that operation's prefix.
        /// </summary>
        private static readonly AdminOptionsMarshal.New s_newListConsumerGroupOffsetsOptions = new(NativeMethods.ListConsumerGroupOffsetsOptionsNew);
        private static readonly AdminOptionsMarshal.Set<ListConsumerGroupOffsetsOptions> s_setListConsumerGroupOffsetsOption = SetListConsumerGroupOffsetsOption;
        private static readonly AdminOptionsMarshal.Destroy s_destroyListConsumerGroupOffsetsOptions = new(NativeMethods.ListConsumerGroupOffsetsOptionsDestroy);
        private static readonly SafeAdminResultHandle.Destroy s_destroyListConsumerGroupOffsetsResult = new(NativeMethods.ListConsumerGroupOffsetsResultDestroy);
        private static readonly AdminOptionsMarshal.New s_newAlterConsumerGroupOffsetsOptions = new(NativeMethods.AlterConsumerGroupOffsetsOptionsNew);
        private static readonly AdminOptionsMarshal.Set<AlterConsumerGroupOffsetsOptions> s_setAlterConsumerGroupOffsetsOption = SetAlterConsumerGroupOffsetsOption;
        private static readonly AdminOptionsMarshal.Destroy s_destroyAlterConsumerGroupOffsetsOptions = new(NativeMethods.AlterConsumerGroupOffsetsOptionsDestroy);
        private static readonly SafeAdminResultHandle.Destroy s_destroyAlterConsumerGroupOffsetsResult = new(NativeMethods.AlterConsumerGroupOffsetsResultDestroy);
        private static readonly AdminOptionsMarshal.New s_newDeleteConsumerGroupOffsetsOptions = new(NativeMethods.DeleteConsumerGroupOffsetsOptionsNew);
        private static readonly AdminOptionsMarshal.Set<DeleteConsumerGroupOffsetsOptions> s_setDeleteConsumerGroupOffsetsOption = SetDeleteConsumerGroupOffsetsOption;
        private static readonly AdminOptionsMarshal.Destroy s_destroyDeleteConsumerGroupOffsetsOptions = new(NativeMethods.DeleteConsumerGroupOffsetsOptionsDestroy);
        private static readonly SafeAdminResultHandle.Destroy s_destroyDeleteConsumerGroupOffsetsResult = new(NativeMethods.DeleteConsumerGroupOffsetsResultDestroy);
        private static readonly AdminOptionsMarshal.New s_newDeleteConsumerGroupsOptions = new(NativeMethods.DeleteConsumerGroupsOptionsNew);
        private static readonly AdminOptionsMarshal.Set<DeleteConsumerGroupsOptions> s_setDeleteConsumerGroupsOption = SetDeleteConsumerGroupsOption;
        private static readonly AdminOptionsMarshal.Destroy s_destroyDeleteConsumerGroupsOptions = new(NativeMethods.DeleteConsumerGroupsOptionsDestroy);
        private static readonly SafeAdminResultHandle.Destroy s_destroyDeleteConsumerGroupsResult = new(NativeMethods.DeleteConsumerGroupsResultDestroy);
        private static readonly AdminOptionsMarshal.Set<RemoveMembersFromConsumerGroupOptions> s_setRemoveMembersFromConsumerGroupOption = SetRemoveMembersFromConsumerGroupOption;
        private static readonly AdminOptionsMarshal.Destroy s_destroyRemoveMembersFromConsumerGroupOptions = new(NativeMethods.RemoveMembersFromConsumerGroupOptionsDestroy);
        private static readonly SafeAdminResultHandle.Destroy s_destroyRemoveMembersFromConsumerGroupResult = new(NativeMethods.RemoveMembersFromConsumerGroupResultDestroy);
        /// <summary>
        /// Copies a native offset map into a read-only dictionary from TopicPartition to
        /// OffsetAndMetadata through OffsetMapMarshal.CopyOutNullable.
        /// </summary>
        private static readonly Func<IntPtr, IReadOnlyDictionary<Common.TopicPartition, Confluent.Kafka.Consumer.OffsetAndMetadata>> s_copyOutGroupOffsets = OffsetMapMarshal.CopyOutNullable;

        /// <summary>
        /// Classic and consumer group descriptions go through separate native RPCs, result
        /// accessors, option triples, result destroyers and copy-out converters, so the two
        /// description kinds never share a binding in this file.
        /// </summary>
        private static readonly GroupIdsRpc s_adminDescribeClassicGroupsWithOptions = NativeMethods.AdminDescribeClassicGroupsWithOptions;
        private static readonly GroupIdsRpc s_adminDescribeConsumerGroupsWithOptions = NativeMethods.AdminDescribeConsumerGroupsWithOptions;
        private static readonly ResultFuture s_describeClassicGroupsDescribedGroups = new(NativeMethods.DescribeClassicGroupsResultDescribedGroups);
        private static readonly ResultFuture s_describeConsumerGroupsDescribedGroups = new(NativeMethods.DescribeConsumerGroupsResultDescribedGroups);
        /// <summary>
        /// ListSetter fields write a list into a ListGroups options handle, one for group states
        /// and one for group types. ListTransactionsOptionsFilterStates, in the transaction group,
        /// has the same ListSetter type and therefore the same signature.
        /// </summary>
        private static readonly ListSetter s_listGroupsOptionsInGroupStates = NativeMethods.ListGroupsOptionsInGroupStates;
        private static readonly ListSetter s_listGroupsOptionsWithTypes = NativeMethods.ListGroupsOptionsWithTypes;
        /// <summary>
        /// ListGroups results have three accessors: All, Errors and Valid. The matching converters
        /// below copy out a collection of GroupListing and, separately, a collection of Exception,
        /// so listings and errors come back as two collections.
        /// </summary>
        private static readonly ResultFuture s_listGroupsAll = new(NativeMethods.ListGroupsResultAll);
        private static readonly ResultFuture s_listGroupsErrors = new(NativeMethods.ListGroupsResultErrors);
        private static readonly ResultFuture s_listGroupsValid = new(NativeMethods.ListGroupsResultValid);
        private static readonly AdminOptionsMarshal.New s_newListGroupsOptions = new(NativeMethods.ListGroupsOptionsNew);
        private static readonly AdminOptionsMarshal.Set<ListGroupsOptions> s_setListGroupsOption = SetListGroupsOption;
        private static readonly AdminOptionsMarshal.Destroy s_destroyListGroupsOptions = new(NativeMethods.ListGroupsOptionsDestroy);
        private static readonly SafeAdminResultHandle.Destroy s_destroyListGroupsResult = new(NativeMethods.ListGroupsResultDestroy);
        private static readonly AdminOptionsMarshal.New s_newDescribeConsumerGroupsOptions = new(NativeMethods.DescribeConsumerGroupsOptionsNew);
        private static readonly AdminOptionsMarshal.Set<DescribeConsumerGroupsOptions> s_setDescribeConsumerGroupsOption = SetDescribeConsumerGroupsOption;
        private static readonly AdminOptionsMarshal.Destroy s_destroyDescribeConsumerGroupsOptions = new(NativeMethods.DescribeConsumerGroupsOptionsDestroy);
        private static readonly SafeAdminResultHandle.Destroy s_destroyDescribeConsumerGroupsResult = new(NativeMethods.DescribeConsumerGroupsResultDestroy);
        private static readonly AdminOptionsMarshal.New s_newDescribeClassicGroupsOptions = new(NativeMethods.DescribeClassicGroupsOptionsNew);
        private static readonly AdminOptionsMarshal.Set<DescribeClassicGroupsOptions> s_setDescribeClassicGroupsOption = SetDescribeClassicGroupsOption;
        private static readonly AdminOptionsMarshal.Destroy s_destroyDescribeClassicGroupsOptions = new(NativeMethods.DescribeClassicGroupsOptionsDestroy);
        private static readonly SafeAdminResultHandle.Destroy s_destroyDescribeClassicGroupsResult = new(NativeMethods.DescribeClassicGroupsResultDestroy);
        private static readonly Func<IntPtr, IReadOnlyCollection<GroupListing>> s_copyOutGroupListings = GroupDescriptionMarshal.CopyOutListings;
        private static readonly Func<IntPtr, IReadOnlyCollection<Exception>> s_copyOutGroupErrors = GroupDescriptionMarshal.CopyOutErrors;
        /// <summary>
        /// Single-description converters: one pointer becomes one ConsumerGroupDescription or one
        /// ClassicGroupDescription.
        /// </summary>
        private static readonly Func<IntPtr, ConsumerGroupDescription> s_copyOutConsumerGroupDescription = GroupDescriptionMarshal.CopyOutConsumerGroupDescription;
        private static readonly Func<IntPtr, ClassicGroupDescription> s_copyOutClassicGroupDescription = GroupDescriptionMarshal.CopyOutClassicGroupDescription;

        /// <summary>
        /// Log-directory operations. AlterReplicaLogDirs and DescribeReplicaLogDirs results are
        /// read through Values accessors, and DescribeLogDirs results through a Descriptions
        /// accessor.
        /// </summary>
        private static readonly ResultFuture s_alterReplicaLogDirsValues = new(NativeMethods.AlterReplicaLogDirsResultValues);
        private static readonly ResultFuture s_describeLogDirsDescriptions = new(NativeMethods.DescribeLogDirsResultDescriptions);
        private static readonly ResultFuture s_describeReplicaLogDirsValues = new(NativeMethods.DescribeReplicaLogDirsResultValues);
        private static readonly AdminOptionsMarshal.New s_newDescribeLogDirsOptions = new(NativeMethods.DescribeLogDirsOptionsNew);
        private static readonly AdminOptionsMarshal.Set<DescribeLogDirsOptions> s_setDescribeLogDirsOption = SetDescribeLogDirsOption;
        private static readonly AdminOptionsMarshal.Destroy s_destroyDescribeLogDirsOptions = new(NativeMethods.DescribeLogDirsOptionsDestroy);
        private static readonly SafeAdminResultHandle.Destroy s_destroyDescribeLogDirsResult = new(NativeMethods.DescribeLogDirsResultDestroy);
        private static readonly AdminOptionsMarshal.New s_newAlterReplicaLogDirsOptions = new(NativeMethods.AlterReplicaLogDirsOptionsNew);
        private static readonly AdminOptionsMarshal.Set<AlterReplicaLogDirsOptions> s_setAlterReplicaLogDirsOption = SetAlterReplicaLogDirsOption;
        private static readonly AdminOptionsMarshal.Destroy s_destroyAlterReplicaLogDirsOptions = new(NativeMethods.AlterReplicaLogDirsOptionsDestroy);
        private static readonly SafeAdminResultHandle.Destroy s_destroyAlterReplicaLogDirsResult = new(NativeMethods.AlterReplicaLogDirsResultDestroy);
        private static readonly AdminOptionsMarshal.New s_newDescribeReplicaLogDirsOptions = new(NativeMethods.DescribeReplicaLogDirsOptionsNew);
        private static readonly AdminOptionsMarshal.Set<DescribeReplicaLogDirsOptions> s_setDescribeReplicaLogDirsOption = SetDescribeReplicaLogDirsOption;
        private static readonly AdminOptionsMarshal.Destroy s_destroyDescribeReplicaLogDirsOptions = new(NativeMethods.DescribeReplicaLogDirsOptionsDestroy);
        private static readonly SafeAdminResultHandle.Destroy s_destroyDescribeReplicaLogDirsResult = new(NativeMethods.DescribeReplicaLogDirsResultDestroy);
        /// <summary>
        /// Reads the 32-bit integer at offset 0 of the pointer. The target type Func&lt;IntPtr,
        /// int&gt; picks the single-argument Marshal.ReadInt32(IntPtr) overload. For a pointer to
        /// the bytes 2A 00 00 00 on a little-endian machine, it returns 42.
        /// </summary>
        private static readonly Func<IntPtr, int> s_int32Key = Marshal.ReadInt32;
        /// <summary>
        /// Copies the native topic-partition-replica at the pointer into a managed
        /// TopicPartitionReplica key.
        /// </summary>
        private static readonly Func<IntPtr, Common.TopicPartitionReplica> s_replicaKey = LogDirMarshal.CopyOutReplica;
        /// <summary>
        /// Log-dir converters: a read-only map from string to LogDirDescription, and a single
        /// ReplicaLogDirInfo value per pointer.
        /// </summary>
        private static readonly Func<IntPtr, IReadOnlyDictionary<string, LogDirDescription>> s_copyOutLogDirDescriptions = LogDirMarshal.CopyOutDescriptions;
        private static readonly Func<IntPtr, DescribeReplicaLogDirsResult.ReplicaLogDirInfo> s_copyOutReplicaLogDirInfo = LogDirMarshal.CopyOutReplicaLogDirInfo;

        /// <summary>
        /// Partition, record and offset operations. CreatePartitions results are read through
        /// Values, DeleteRecords through low watermarks, and ListOffsets through a keyed
        /// per-partition accessor.
        /// </summary>
        private static readonly ResultFuture s_createPartitionsValues = new(NativeMethods.CreatePartitionsResultValues);
        private static readonly ResultFuture s_deleteRecordsLowWatermarks = new(NativeMethods.DeleteRecordsResultLowWatermarks);
        private static readonly KeyedResultFuture s_listOffsetsPartitionResult = new(NativeMethods.ListOffsetsResultPartitionResult);
        private static readonly AdminOptionsMarshal.New s_newCreatePartitionsOptions = new(NativeMethods.CreatePartitionsOptionsNew);
        private static readonly AdminOptionsMarshal.Set<CreatePartitionsOptions> s_setCreatePartitionsOption = SetCreatePartitionsOption;
        private static readonly AdminOptionsMarshal.Destroy s_destroyCreatePartitionsOptions = new(NativeMethods.CreatePartitionsOptionsDestroy);
        private static readonly SafeAdminResultHandle.Destroy s_destroyCreatePartitionsResult = new(NativeMethods.CreatePartitionsResultDestroy);
        private static readonly AdminOptionsMarshal.New s_newDeleteRecordsOptions = new(NativeMethods.DeleteRecordsOptionsNew);
        private static readonly AdminOptionsMarshal.Set<DeleteRecordsOptions> s_setDeleteRecordsOption = SetDeleteRecordsOption;
        private static readonly AdminOptionsMarshal.Destroy s_destroyDeleteRecordsOptions = new(NativeMethods.DeleteRecordsOptionsDestroy);
        private static readonly SafeAdminResultHandle.Destroy s_destroyDeleteRecordsResult = new(NativeMethods.DeleteRecordsResultDestroy);
        /// <summary>
        /// Copies one native topic-partition element into a managed TopicPartition key.
        /// </summary>
        private static readonly Func<IntPtr, Common.TopicPartition> s_topicPartitionKey = TopicPartitionListMarshal.CopyOutElement;
        /// <summary>
        /// Bound to this class's own CopyOutDeletedRecords method, producing one DeletedRecords
        /// value per pointer.
        /// </summary>
        private static readonly Func<IntPtr, DeletedRecords> s_copyOutDeletedRecords = CopyOutDeletedRecords;
        private static readonly AdminOptionsMarshal.New s_newListOffsetsOptions = new(NativeMethods.ListOffsetsOptionsNew);
        private static readonly AdminOptionsMarshal.Set<ListOffsetsOptions> s_setListOffsetsOption = SetListOffsetsOption;
        private static readonly AdminOptionsMarshal.Destroy s_destroyListOffsetsOptions = new(NativeMethods.ListOffsetsOptionsDestroy);
        private static readonly SafeAdminResultHandle.Destroy s_destroyListOffsetsResult = new(NativeMethods.ListOffsetsResultDestroy);
        /// <summary>
        /// Copies one ListOffsets entry into a managed ListOffsetsResultInfo.
        /// </summary>
        private static readonly Func<IntPtr, ListOffsetsResult.ListOffsetsResultInfo> s_copyOutListOffsetsResultInfo = ListOffsetsResultInfoMarshal.CopyOut;

        /// <summary>
        /// Client quota operations. AlterClientQuotas results are read through Values, and
        /// DescribeClientQuotas results through an Entities accessor.
        /// </summary>
        private static readonly ResultFuture s_alterClientQuotasValues = new(NativeMethods.AlterClientQuotasResultValues);
        private static readonly ResultFuture s_describeClientQuotasEntities = new(NativeMethods.DescribeClientQuotasResultEntities);
        private static readonly AdminOptionsMarshal.New s_newDescribeClientQuotasOptions = new(NativeMethods.DescribeClientQuotasOptionsNew);
        private static readonly AdminOptionsMarshal.Set<DescribeClientQuotasOptions> s_setDescribeClientQuotasOption = SetDescribeClientQuotasOption;
        private static readonly AdminOptionsMarshal.Destroy s_destroyDescribeClientQuotasOptions = new(NativeMethods.DescribeClientQuotasOptionsDestroy);
        private static readonly SafeAdminResultHandle.Destroy s_destroyDescribeClientQuotasResult = new(NativeMethods.DescribeClientQuotasResultDestroy);
        private static readonly AdminOptionsMarshal.New s_newAlterClientQuotasOptions = new(NativeMethods.AlterClientQuotasOptionsNew);
        private static readonly AdminOptionsMarshal.Set<AlterClientQuotasOptions> s_setAlterClientQuotasOption = SetAlterClientQuotasOption;
        private static readonly AdminOptionsMarshal.Destroy s_destroyAlterClientQuotasOptions = new(NativeMethods.AlterClientQuotasOptionsDestroy);
        private static readonly SafeAdminResultHandle.Destroy s_destroyAlterClientQuotasResult = new(NativeMethods.AlterClientQuotasResultDestroy);
        /// <summary>
        /// Copies a native quota entity into a managed ClientQuotaEntity key.
        /// s_copyOutQuotaEntities builds a nested read-only map from each entity to a string-keyed
        /// map of double values.
        /// </summary>
        private static readonly Func<IntPtr, Common.Quota.ClientQuotaEntity> s_quotaEntityKey = ClientQuotaMarshal.CopyOutEntity;
        private static readonly Func<IntPtr, IReadOnlyDictionary<Common.Quota.ClientQuotaEntity, IReadOnlyDictionary<string, double>>> s_copyOutQuotaEntities = ClientQuotaMarshal.CopyOutEntities;

        /// <summary>
        /// Partition reassignment and leader election. Each of the three operations has one
        /// accessor: Values for altering reassignments, Partitions for elections, and Reassignments
        /// for listing.
        /// </summary>
        private static readonly ResultFuture s_alterPartitionReassignmentsValues = new(NativeMethods.AlterPartitionReassignmentsResultValues);
        private static readonly ResultFuture s_electLeadersPartitions = new(NativeMethods.ElectLeadersResultPartitions);
        private static readonly ResultFuture s_listPartitionReassignmentsReassignments = new(NativeMethods.ListPartitionReassignmentsResultReassignments);
        private static readonly AdminOptionsMarshal.New s_newElectLeadersOptions = new(NativeMethods.ElectLeadersOptionsNew);
        private static readonly AdminOptionsMarshal.Set<ElectLeadersOptions> s_setElectLeadersOption = SetElectLeadersOption;
        private static readonly AdminOptionsMarshal.Destroy s_destroyElectLeadersOptions = new(NativeMethods.ElectLeadersOptionsDestroy);
        private static readonly SafeAdminResultHandle.Destroy s_destroyElectLeadersResult = new(NativeMethods.ElectLeadersResultDestroy);
        private static readonly AdminOptionsMarshal.New s_newAlterPartitionReassignmentsOptions = new(NativeMethods.AlterPartitionReassignmentsOptionsNew);
        private static readonly AdminOptionsMarshal.Set<AlterPartitionReassignmentsOptions> s_setAlterPartitionReassignmentsOption = SetAlterPartitionReassignmentsOption;
        private static readonly AdminOptionsMarshal.Destroy s_destroyAlterPartitionReassignmentsOptions = new(NativeMethods.AlterPartitionReassignmentsOptionsDestroy);
        private static readonly SafeAdminResultHandle.Destroy s_destroyAlterPartitionReassignmentsResult = new(NativeMethods.AlterPartitionReassignmentsResultDestroy);
        private static readonly AdminOptionsMarshal.New s_newListPartitionReassignmentsOptions = new(NativeMethods.ListPartitionReassignmentsOptionsNew);
        private static readonly AdminOptionsMarshal.Set<ListPartitionReassignmentsOptions> s_setListPartitionReassignmentsOption = SetListPartitionReassignmentsOption;
        private static readonly AdminOptionsMarshal.Destroy s_destroyListPartitionReassignmentsOptions = new(NativeMethods.ListPartitionReassignmentsOptionsDestroy);
        private static readonly SafeAdminResultHandle.Destroy s_destroyListPartitionReassignmentsResult = new(NativeMethods.ListPartitionReassignmentsResultDestroy);
        /// <summary>
        /// Election results come out as a read-only map from TopicPartition to Exception, and
        /// reassignments as a map from TopicPartition to PartitionReassignment.
        /// </summary>
        private static readonly Func<IntPtr, IReadOnlyDictionary<Common.TopicPartition, Exception>> s_copyOutElectionPartitions = ElectLeadersMarshal.CopyOutPartitions;
        private static readonly Func<IntPtr, IReadOnlyDictionary<Common.TopicPartition, PartitionReassignment>> s_copyOutReassignments = PartitionReassignmentMarshal.CopyOutReassignments;

        /// <summary>
        /// SCRAM credential operations. Describe results have three accessors: All, Users and a
        /// keyed Description. The matching converters at the end of the group produce a map from
        /// string to description, a read-only list of user names, and a single description.
        /// </summary>
        private static readonly ResultFuture s_alterUserScramCredentialsValues = new(NativeMethods.AlterUserScramCredentialsResultValues);
        private static readonly ResultFuture s_describeUserScramCredentialsAll = new(NativeMethods.DescribeUserScramCredentialsResultAll);
        private static readonly KeyedResultFuture s_describeUserScramCredentialsDescription = new(NativeMethods.DescribeUserScramCredentialsResultDescription);
        private static readonly ResultFuture s_describeUserScramCredentialsUsers = new(NativeMethods.DescribeUserScramCredentialsResultUsers);
        private static readonly AdminOptionsMarshal.New s_newDescribeUserScramCredentialsOptions = new(NativeMethods.DescribeUserScramCredentialsOptionsNew);
        private static readonly AdminOptionsMarshal.Set<DescribeUserScramCredentialsOptions> s_setDescribeUserScramCredentialsOption = SetDescribeUserScramCredentialsOption;
        private static readonly AdminOptionsMarshal.Destroy s_destroyDescribeUserScramCredentialsOptions = new(NativeMethods.DescribeUserScramCredentialsOptionsDestroy);
        private static readonly SafeAdminResultHandle.Destroy s_destroyDescribeUserScramCredentialsResult = new(NativeMethods.DescribeUserScramCredentialsResultDestroy);
        private static readonly AdminOptionsMarshal.New s_newAlterUserScramCredentialsOptions = new(NativeMethods.AlterUserScramCredentialsOptionsNew);
        private static readonly AdminOptionsMarshal.Set<AlterUserScramCredentialsOptions> s_setAlterUserScramCredentialsOption = SetAlterUserScramCredentialsOption;
        private static readonly AdminOptionsMarshal.Destroy s_destroyAlterUserScramCredentialsOptions = new(NativeMethods.AlterUserScramCredentialsOptionsDestroy);
        private static readonly SafeAdminResultHandle.Destroy s_destroyAlterUserScramCredentialsResult = new(NativeMethods.AlterUserScramCredentialsResultDestroy);
        private static readonly Func<IntPtr, IReadOnlyDictionary<string, UserScramCredentialsDescription>> s_copyOutScramDescriptions = UserScramCredentialMarshal.CopyOutDescriptions;
        private static readonly Func<IntPtr, IReadOnlyList<string>> s_copyOutScramUsers = UserScramCredentialMarshal.CopyOutUsers;
        private static readonly Func<IntPtr, UserScramCredentialsDescription> s_copyOutScramDescription = UserScramCredentialMarshal.CopyOutDescription;

        /// <summary>
        /// PrincipalListSetter fields write a principal list into delegation-token options,
        /// renewers for create and owners for describe. Both share one delegate type and so one
        /// signature.
        /// </summary>
        private static readonly PrincipalListSetter s_createDelegationTokenOptionsSetRenewers = NativeMethods.CreateDelegationTokenOptionsSetRenewers;
        private static readonly PrincipalListSetter s_describeDelegationTokenOptionsSetOwners = NativeMethods.DescribeDelegationTokenOptionsSetOwners;
        private static readonly AdminOptionsMarshal.New s_newCreateDelegationTokenOptions = new(NativeMethods.CreateDelegationTokenOptionsNew);
        private static readonly AdminOptionsMarshal.Set<CreateDelegationTokenOptions> s_setCreateDelegationTokenOption = SetCreateDelegationTokenOption;
        private static readonly AdminOptionsMarshal.Destroy s_destroyCreateDelegationTokenOptions = new(NativeMethods.CreateDelegationTokenOptionsDestroy);
        private static readonly AdminOptionsMarshal.New s_newRenewDelegationTokenOptions = new(NativeMethods.RenewDelegationTokenOptionsNew);
        private static readonly AdminOptionsMarshal.Set<RenewDelegationTokenOptions> s_setRenewDelegationTokenOption = SetRenewDelegationTokenOption;
        private static readonly AdminOptionsMarshal.Destroy s_destroyRenewDelegationTokenOptions = new(NativeMethods.RenewDelegationTokenOptionsDestroy);
        private static readonly AdminOptionsMarshal.New s_newExpireDelegationTokenOptions = new(NativeMethods.ExpireDelegationTokenOptionsNew);
        private static readonly AdminOptionsMarshal.Set<ExpireDelegationTokenOptions> s_setExpireDelegationTokenOption = SetExpireDelegationTokenOption;
        private static readonly AdminOptionsMarshal.Destroy s_destroyExpireDelegationTokenOptions = new(NativeMethods.ExpireDelegationTokenOptionsDestroy);
        private static readonly AdminOptionsMarshal.New s_newDescribeDelegationTokenOptions = new(NativeMethods.DescribeDelegationTokenOptionsNew);
        private static readonly AdminOptionsMarshal.Set<DescribeDelegationTokenOptions> s_setDescribeDelegationTokenOption = SetDescribeDelegationTokenOption;
        private static readonly AdminOptionsMarshal.Destroy s_destroyDescribeDelegationTokenOptions = new(NativeMethods.DescribeDelegationTokenOptionsDestroy);
        /// <summary>
        /// The four delegation-token result destroyers are grouped after all the options triples,
        /// but each still binds the destroy function named for its own operation.
        /// </summary>
        private static readonly SafeAdminResultHandle.Destroy s_destroyCreateDelegationTokenResult = new(NativeMethods.CreateDelegationTokenResultDestroy);
        private static readonly SafeAdminResultHandle.Destroy s_destroyRenewDelegationTokenResult = new(NativeMethods.RenewDelegationTokenResultDestroy);
        private static readonly SafeAdminResultHandle.Destroy s_destroyExpireDelegationTokenResult = new(NativeMethods.ExpireDelegationTokenResultDestroy);
        private static readonly SafeAdminResultHandle.Destroy s_destroyDescribeDelegationTokenResult = new(NativeMethods.DescribeDelegationTokenResultDestroy);
        /// <summary>
        /// Each delegation-token operation has one accessor: create yields a token, renew and
        /// expire each yield an expiry timestamp, and describe yields the token list.
        /// </summary>
        private static readonly ResultFuture s_createDelegationTokenToken = new(NativeMethods.CreateDelegationTokenResultDelegationToken);
        private static readonly ResultFuture s_renewDelegationTokenExpiryTimestamp = new(NativeMethods.RenewDelegationTokenResultExpiryTimestamp);
        private static readonly ResultFuture s_expireDelegationTokenExpiryTimestamp = new(NativeMethods.ExpireDelegationTokenResultExpiryTimestamp);
        private static readonly ResultFuture s_describeDelegationTokenTokens = new(NativeMethods.DescribeDelegationTokenResultDelegationTokens);
        private static readonly Func<IntPtr, Common.Security.Token.Delegation.DelegationToken> s_copyOutDelegationToken = DelegationTokenMarshal.CopyOutToken;
        private static readonly Func<IntPtr, IReadOnlyList<Common.Security.Token.Delegation.DelegationToken>> s_copyOutDelegationTokens = DelegationTokenMarshal.CopyOutTokens;
        /// <summary>
        /// Reads the 8 bytes at offset 0 of the pointer as one signed long. The lambda captures
        /// nothing, so the field holds a single delegate for the type's lifetime.
        /// </summary>
        private static readonly Func<IntPtr, long> s_copyOutTimestamp = value => Marshal.ReadInt64(value);

        /// <summary>
        /// Cluster and topic operations. DescribeCluster and ListTopics are typed RpcWithOptions,
        /// shared with ListTransactions further down, so these three native calls have the same
        /// signature.
        /// </summary>
        private static readonly RpcWithOptions s_adminDescribeClusterWithOptions = NativeMethods.AdminDescribeClusterWithOptions;
        private static readonly RpcWithOptions s_adminListTopicsWithOptions = NativeMethods.AdminListTopicsWithOptions;
        private static readonly ResultFuture s_createTopicsValues = new(NativeMethods.CreateTopicsResultValues);
        /// <summary>
        /// DeleteTopics and DescribeTopics each have two accessors, one whose bound name refers to
        /// topic ids and one to topic names. s_uuidKey and s_stringKey below are the matching key
        /// converters.
        /// </summary>
        private static readonly ResultFuture s_deleteTopicsTopicIdValues = new(NativeMethods.DeleteTopicsResultTopicIdValues);
        private static readonly ResultFuture s_deleteTopicsTopicNameValues = new(NativeMethods.DeleteTopicsResultTopicNameValues);
        private static readonly ResultFuture s_describeClusterAuthorizedOperations = new(NativeMethods.DescribeClusterResultAuthorizedOperations);
        private static readonly ResultFuture s_describeClusterClusterId = new(NativeMethods.DescribeClusterResultClusterId);
        private static readonly ResultFuture s_describeClusterController = new(NativeMethods.DescribeClusterResultController);
        private static readonly ResultFuture s_describeClusterNodes = new(NativeMethods.DescribeClusterResultNodes);
        private static readonly ResultFuture s_describeTopicsTopicIdValues = new(NativeMethods.DescribeTopicsResultTopicIdValues);
        private static readonly ResultFuture s_describeTopicsTopicNameValues = new(NativeMethods.DescribeTopicsResultTopicNameValues);
        /// <summary>
        /// ListTopics results are read as a names-to-listings map, copied out by
        /// s_copyOutTopicListings into a read-only dictionary from string to TopicListing.
        /// </summary>
        private static readonly ResultFuture s_listTopicsNamesToListings = new(NativeMethods.ListTopicsResultNamesToListings);
        private static readonly AdminOptionsMarshal.New s_newListTopicsOptions = new(NativeMethods.ListTopicsOptionsNew);
        private static readonly AdminOptionsMarshal.Set<ListTopicsOptions> s_setListTopicsOption = SetListTopicsOption;
        private static readonly AdminOptionsMarshal.Destroy s_destroyListTopicsOptions = new(NativeMethods.ListTopicsOptionsDestroy);
        private static readonly SafeAdminResultHandle.Destroy s_destroyListTopicsResult = new(NativeMethods.ListTopicsResultDestroy);
        private static readonly Func<IntPtr, IReadOnlyDictionary<string, TopicListing>> s_copyOutTopicListings = TopicListingMarshal.CopyOutMap;
        private static readonly AdminOptionsMarshal.New s_newCreateTopicsOptions = new(NativeMethods.CreateTopicsOptionsNew);
        private static readonly AdminOptionsMarshal.Set<CreateTopicsOptions> s_setCreateTopicsOption = SetCreateTopicsOption;
        private static readonly AdminOptionsMarshal.Destroy s_destroyCreateTopicsOptions = new(NativeMethods.CreateTopicsOptionsDestroy);
        private static readonly SafeAdminResultHandle.Destroy s_destroyCreateTopicsResult = new(NativeMethods.CreateTopicsResultDestroy);
        private static readonly AdminOptionsMarshal.New s_newDeleteTopicsOptions = new(NativeMethods.DeleteTopicsOptionsNew);
        private static readonly AdminOptionsMarshal.Set<DeleteTopicsOptions> s_setDeleteTopicsOption = SetDeleteTopicsOption;
        private static readonly AdminOptionsMarshal.Destroy s_destroyDeleteTopicsOptions = new(NativeMethods.DeleteTopicsOptionsDestroy);
        private static readonly SafeAdminResultHandle.Destroy s_destroyDeleteTopicsResult = new(NativeMethods.DeleteTopicsResultDestroy);
        private static readonly AdminOptionsMarshal.New s_newDescribeTopicsOptions = new(NativeMethods.DescribeTopicsOptionsNew);
        private static readonly AdminOptionsMarshal.Set<DescribeTopicsOptions> s_setDescribeTopicsOption = SetDescribeTopicsOption;
        private static readonly AdminOptionsMarshal.Destroy s_destroyDescribeTopicsOptions = new(NativeMethods.DescribeTopicsOptionsDestroy);
        private static readonly SafeAdminResultHandle.Destroy s_destroyDescribeTopicsResult = new(NativeMethods.DescribeTopicsResultDestroy);
        private static readonly Func<IntPtr, TopicDescription> s_copyOutTopicDescription = TopicDescriptionMarshal.CopyOut;
        /// <summary>
        /// Converts a native UTF-8 string to a managed string. When Utf8Marshal.PtrToString yields
        /// null, the lambda substitutes string.Empty, so this converter never returns null. A null
        /// result and an empty string therefore end up as the same key.
        /// </summary>
        private static readonly Func<IntPtr, string> s_stringKey = key => Utf8Marshal.PtrToString(key) ?? string.Empty;
        /// <summary>
        /// Copies the native UUID at the pointer into a managed Common.Uuid.
        /// </summary>
        private static readonly Func<IntPtr, Common.Uuid> s_uuidKey = UuidMarshal.CopyOut;
        /// <summary>
        /// Ignores its argument and always returns null. It never dereferences the pointer, so it
        /// gives the same result for IntPtr.Zero as for any other value.
        /// </summary>
        private static readonly Func<IntPtr, object?> s_noValue = _ => null;
        private static readonly AdminOptionsMarshal.New s_newDescribeClusterOptions = new(NativeMethods.DescribeClusterOptionsNew);
        private static readonly AdminOptionsMarshal.Set<DescribeClusterOptions> s_setDescribeClusterOption = SetDescribeClusterOption;
        private static readonly AdminOptionsMarshal.Destroy s_destroyDescribeClusterOptions = new(NativeMethods.DescribeClusterOptionsDestroy);
        private static readonly SafeAdminResultHandle.Destroy s_destroyDescribeClusterResult = new(NativeMethods.DescribeClusterResultDestroy);
        /// <summary>
        /// DescribeCluster results are read through four accessors, for nodes, controller, cluster
        /// id and authorized operations, each with its own converter here.
        /// </summary>
        private static readonly Func<IntPtr, IReadOnlyCollection<Common.Node>> s_copyOutNodes = DescribeClusterMarshal.CopyOutNodes;
        private static readonly Func<IntPtr, Common.Node> s_copyOutController = DescribeClusterMarshal.CopyOutController;
        private static readonly Func<IntPtr, string> s_copyOutClusterId = DescribeClusterMarshal.CopyOutClusterId;
        private static readonly Func<IntPtr, IReadOnlyCollection<Common.Acl.AclOperation>> s_copyOutAuthorizedOperations = DescribeClusterMarshal.CopyOutAuthorizedOperations;

        /// <summary>
        /// Transaction operations. DescribeTransactions and FenceProducers use the GroupIdsRpc
        /// type, and ListTransactions uses RpcWithOptions.
        /// </summary>
        private static readonly GroupIdsRpc s_adminDescribeTransactionsWithOptions = NativeMethods.AdminDescribeTransactionsWithOptions;
        private static readonly GroupIdsRpc s_adminFenceProducersWithOptions = NativeMethods.AdminFenceProducersWithOptions;
        private static readonly RpcWithOptions s_adminListTransactionsWithOptions = NativeMethods.AdminListTransactionsWithOptions;
        /// <summary>
        /// DescribeProducers and DescribeTransactions are each read through a single keyed
        /// accessor. Their converters copy out one PartitionProducerState or one
        /// TransactionDescription per pointer.
        /// </summary>
        private static readonly KeyedResultFuture s_describeProducersPartitionResult = new(NativeMethods.DescribeProducersResultPartitionResult);
        private static readonly KeyedResultFuture s_describeTransactionsDescription = new(NativeMethods.DescribeTransactionsResultDescription);
        /// <summary>
        /// FenceProducers has two keyed accessors, one for the epoch and one for the producer id.
        /// s_copyOutEpoch reads 2 bytes as a short and s_copyOutProducerId reads 8 bytes as a long.
        /// Reading a 64-bit value through the 16-bit converter would return only its first two
        /// bytes.
        /// </summary>
        private static readonly KeyedResultFuture s_fenceProducersEpochId = new(NativeMethods.FenceProducersResultEpochId);
        private static readonly KeyedResultFuture s_fenceProducersProducerId = new(NativeMethods.FenceProducersResultProducerId);
        private static readonly ListSetter s_listTransactionsOptionsFilterStates = NativeMethods.ListTransactionsOptionsFilterStates;
        private static readonly AdminOptionsMarshal.New s_newDescribeProducersOptions = new(NativeMethods.DescribeProducersOptionsNew);
        private static readonly AdminOptionsMarshal.Set<DescribeProducersOptions> s_setDescribeProducersOption = SetDescribeProducersOption;
        private static readonly AdminOptionsMarshal.Destroy s_destroyDescribeProducersOptions = new(NativeMethods.DescribeProducersOptionsDestroy);
        private static readonly SafeAdminResultHandle.Destroy s_destroyDescribeProducersResult = new(NativeMethods.DescribeProducersResultDestroy);
        private static readonly Func<IntPtr, DescribeProducersResult.PartitionProducerState> s_copyOutPartitionProducerState = PartitionProducerStateMarshal.CopyOut;
        private static readonly AdminOptionsMarshal.New s_newDescribeTransactionsOptions = new(NativeMethods.DescribeTransactionsOptionsNew);
        private static readonly AdminOptionsMarshal.Set<DescribeTransactionsOptions> s_setDescribeTransactionsOption = SetDescribeTransactionsOption;
        private static readonly AdminOptionsMarshal.Destroy s_destroyDescribeTransactionsOptions = new(NativeMethods.DescribeTransactionsOptionsDestroy);
        private static readonly SafeAdminResultHandle.Destroy s_destroyDescribeTransactionsResult = new(NativeMethods.DescribeTransactionsResultDestroy);
        private static readonly Func<IntPtr, TransactionDescription> s_copyOutTransactionDescription = TransactionDescriptionMarshal.CopyOut;
        /// <summary>
        /// AbortTransaction and TerminateTransaction each have an options triple, a result
        /// destroyer and one accessor: All for abort, and Result for terminate.
        /// </summary>
        private static readonly AdminOptionsMarshal.New s_newAbortTransactionOptions = new(NativeMethods.AbortTransactionOptionsNew);
        private static readonly AdminOptionsMarshal.Set<AbortTransactionOptions> s_setAbortTransactionOption = SetAbortTransactionOption;
        private static readonly AdminOptionsMarshal.Destroy s_destroyAbortTransactionOptions = new(NativeMethods.AbortTransactionOptionsDestroy);
        private static readonly SafeAdminResultHandle.Destroy s_destroyAbortTransactionResult = new(NativeMethods.AbortTransactionResultDestroy);
        private static readonly ResultFuture s_abortTransactionAll = new(NativeMethods.AbortTransactionResultAll);
        private static readonly AdminOptionsMarshal.New s_newFenceProducersOptions = new(NativeMethods.FenceProducersOptionsNew);
        private static readonly AdminOptionsMarshal.Set<FenceProducersOptions> s_setFenceProducersOption = SetFenceProducersOption;
        private static readonly AdminOptionsMarshal.Destroy s_destroyFenceProducersOptions = new(NativeMethods.FenceProducersOptionsDestroy);
        private static readonly SafeAdminResultHandle.Destroy s_destroyFenceProducersResult = new(NativeMethods.FenceProducersResultDestroy);
        /// <summary>
        /// Same body as s_copyOutTimestamp: both read the 8 bytes at the pointer as one long.
        /// </summary>
        private static readonly Func<IntPtr, long> s_copyOutProducerId = value => Marshal.ReadInt64(value);
        /// <summary>
        /// Reads the signed 16-bit value at offset 0. A stored 5 comes back as 5, and a stored -1
        /// comes back as -1, because Marshal.ReadInt16 returns a signed short.
        /// </summary>
        private static readonly Func<IntPtr, short> s_copyOutEpoch = value => Marshal.ReadInt16(value);
        private static readonly AdminOptionsMarshal.New s_newTerminateTransactionOptions = new(NativeMethods.TerminateTransactionOptionsNew);
        private static readonly AdminOptionsMarshal.Set<TerminateTransactionOptions> s_setTerminateTransactionOption = SetTerminateTransactionOption;
        private static readonly AdminOptionsMarshal.Destroy s_destroyTerminateTransactionOptions = new(NativeMethods.TerminateTransactionOptionsDestroy);
        private static readonly SafeAdminResultHandle.Destroy s_destroyTerminateTransactionResult = new(NativeMethods.TerminateTransactionResultDestroy);
        private static readonly ResultFuture s_terminateTransactionResult = new(NativeMethods.TerminateTransactionResultResult);
        private static readonly AdminOptionsMarshal.New s_newListTransactionsOptions = new(NativeMethods.ListTransactionsOptionsNew);
        private static readonly AdminOptionsMarshal.Set<ListTransactionsOptions> s_setListTransactionsOption = SetListTransactionsOption;
        private static readonly AdminOptionsMarshal.Destroy s_destroyListTransactionsOptions = new(NativeMethods.ListTransactionsOptionsDestroy);
        private static readonly SafeAdminResultHandle.Destroy s_destroyListTransactionsResult = new(NativeMethods.ListTransactionsResultDestroy);
        /// <summary>
        /// ListTransactions results are read by broker id, and s_copyOutTransactionListings copies
        /// the listings into a read-only collection.
        /// </summary>
        private static readonly ResultFuture s_listTransactionsByBrokerId = new(NativeMethods.ListTransactionsResultByBrokerId);
        /// <summary>
        /// Runs the other way from the converters above, managed to native: it maps a
        /// TransactionState to an IntPtr through TransactionMarshal.Singleton.
        /// </summary>
        private static readonly Func<TransactionState, IntPtr> s_transactionStateSingleton = TransactionMarshal.Singleton;
        private static readonly Func<IntPtr, IReadOnlyCollection<TransactionListing>> s_copyOutTransactionListings = TransactionMarshal.CopyOutListings;
    }
}
