/*
 * Exposes the asynchronous admin operations as a thin layer over one native admin client built
 * with the async flavour. Most operations come as a pair: the shorter overload builds a fresh
 * default options object and forwards it to the fuller one, so the short form never reuses an
 * options instance across calls. The fuller overload either hands its arguments straight to the
 * native client or first runs the matching AdminEarlyReturns step, and the options returned by
 * that step replace the caller's for the native call. The native result is then wrapped by the
 * operation's result type, usually through its OfClient factory. Close and disposal are forwarded
 * to the same native client.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Confluent.Kafka.Common;
using Confluent.Kafka.Common.Acl;
using Confluent.Kafka.Common.Config;
using Confluent.Kafka.Common.Quota;
using Confluent.Kafka.Consumer;
using Confluent.Kafka.Internal;
using Confluent.Kafka.Internal.Interop;

namespace Confluent.Kafka.Admin
{
    /// <summary>
    /// Both IDisposable and IAsyncDisposable are implemented by forwarding to the native client, so
    /// callers can use either the using statement or await using.
    /// </summary>
    public sealed class AsyncKafkaAdminClient : IAsyncAdmin, IAsyncDisposable, IDisposable
    {
        /// <summary>
        /// Assigned once in the constructor and never reassigned; every operation method, both
        /// Close overloads and both disposal paths delegate to this one instance.
        /// </summary>
        private readonly NativeAdminClient _native;

        /// <summary>
        /// Internal, so outside code goes through Create; AdminFlavour.Async selects the
        /// asynchronous variant of the native client, and an exception from
        /// NativeAdminClient.Create leaves this constructor with no client built.
        /// </summary>
        internal AsyncKafkaAdminClient(IReadOnlyDictionary<string, object> configs)
        {
            _native = NativeAdminClient.Create(configs, AdminFlavour.Async);
        }

        /// <summary>Creates an asynchronous admin client from the configuration.</summary>
        public static AsyncKafkaAdminClient Create(IReadOnlyDictionary<string, object> configs)
        {
            // Adds nothing over the internal constructor: the configuration map is passed through
            // unchanged.
            return new AsyncKafkaAdminClient(configs);
        }

        /// <summary>
        /// Because a new CreateTopicsOptions is built on each call, the early-return step in the
        /// full overload always receives a non-null options object from this path.
        /// </summary>
        public AsyncCreateTopicsResult CreateTopics(IReadOnlyCollection<NewTopic> newTopics)
            => CreateTopics(newTopics, new CreateTopicsOptions());

        public AsyncCreateTopicsResult CreateTopics(IReadOnlyCollection<NewTopic> newTopics, CreateTopicsOptions options)
        {
            // The collection is passed by ref, so the early-return step may substitute a different
            // one. The native call must use newTopics as it stands after this line, not a
            // reference taken before it. Only the options returned here reach the native layer:
            // the caller's own object when one was given, otherwise a default or null.
            var serverOptions = AdminEarlyReturns.CreateTopics(ref newTopics, options);
            // The early-return step runs first, so if it throws, the native create is never
            // issued; OfClient then adapts the native return value into the async result type.
            return AsyncCreateTopicsResult.OfClient(_native.CreateTopics(newTopics, serverOptions));
        }

        public AsyncDeleteTopicsResult DeleteTopics(TopicCollection topics)
            => DeleteTopics(topics, new DeleteTopicsOptions());

        public AsyncDeleteTopicsResult DeleteTopics(TopicCollection topics, DeleteTopicsOptions options)
        {
            // The native id check runs before the early-return step, and its output, not the
            // caller's collection, is what the native delete receives.
            var checkedTopics = _native.CheckTopicIds(topics);
            // The early-return step is given the caller's original collection rather than
            // checkedTopics; only the options it returns are carried forward.
            var serverOptions = AdminEarlyReturns.DeleteTopics(topics, options);
            return AsyncDeleteTopicsResult.OfClient(_native.DeleteTopics(checkedTopics, serverOptions));
        }

        public AsyncDeleteTopicsResult DeleteTopics(IReadOnlyCollection<string> topics)
            => DeleteTopics(topics, new DeleteTopicsOptions());

        public AsyncDeleteTopicsResult DeleteTopics(IReadOnlyCollection<string> topics, DeleteTopicsOptions options)
        {
            // Null is rejected before the early-return step, so that step and the native call only
            // ever see a non-null name collection; an empty collection is not rejected here and
            // goes on to both.
            if (topics == null) throw new ArgumentNullException(nameof(topics));
            var serverOptions = AdminEarlyReturns.DeleteTopics(topics, options);
            // The name-based delete skips the id check used by the TopicCollection overload and
            // sends the caller's names straight to the native client.
            return AsyncDeleteTopicsResult.OfClient(_native.DeleteTopics(topics, serverOptions));
        }

        public AsyncDescribeTopicsResult DescribeTopics(TopicCollection topics)
            => DescribeTopics(topics, new DescribeTopicsOptions());

        public AsyncDescribeTopicsResult DescribeTopics(TopicCollection topics, DescribeTopicsOptions options)
        {
            // As in the TopicCollection delete, the native id check comes first and its output
            // feeds the native describe, while AdminEarlyReturns below works on the original
            // collection.
            var checkedTopics = _native.CheckTopicIds(topics);
            var serverOptions = AdminEarlyReturns.DescribeTopics(topics, options);
            return AsyncDescribeTopicsResult.OfClient(_native.DescribeTopics(checkedTopics, serverOptions));
        }

        public AsyncDescribeTopicsResult DescribeTopics(IReadOnlyCollection<string> topicNames)
            => DescribeTopics(topicNames, new DescribeTopicsOptions());

        public AsyncDescribeTopicsResult DescribeTopics(IReadOnlyCollection<string> topicNames, DescribeTopicsOptions options)
        {
            // This is the same null guard as the name-based delete: ArgumentNullException naming
            // topicNames is thrown before any other work.
            if (topicNames == null) throw new ArgumentNullException(nameof(topicNames));
            var serverOptions = AdminEarlyReturns.DescribeTopics(topicNames, options);
            // The names go to the native describe as given, paired with the options returned by
            // the early-return step.
            return AsyncDescribeTopicsResult.OfClient(_native.DescribeTopics(topicNames, serverOptions));
        }

        public AsyncListTopicsResult ListTopics()
            => ListTopics(new ListTopicsOptions());

        public AsyncListTopicsResult ListTopics(ListTopicsOptions options)
        {
            // ListTopics has no early-return step and no OfClient factory: the native call returns
            // the future and a result handle as a tuple, and both are kept.
            var (future, native) = _native.ListTopics(options);
            // The raw future is adapted by AsyncAdminFutures.Of, the same adapter
            // AsyncListConfigResourcesResult.OfClient uses, and the handle is stored next to it in
            // the result.
            return new AsyncListTopicsResult(AsyncAdminFutures.Of(future), native);
        }

        public AsyncCreatePartitionsResult CreatePartitions(IReadOnlyDictionary<string, NewPartitions> newPartitions)
            => CreatePartitions(newPartitions, new CreatePartitionsOptions());

        public AsyncCreatePartitionsResult CreatePartitions(IReadOnlyDictionary<string, NewPartitions> newPartitions, CreatePartitionsOptions options)
        {
            // The partition-count map goes through the early-return step with the caller's
            // options; the native call gets the same map with the options that step returns.
            var serverOptions = AdminEarlyReturns.CreatePartitions(newPartitions, options);
            return AsyncCreatePartitionsResult.OfClient(_native.CreatePartitions(newPartitions, serverOptions));
        }

        public AsyncDeleteRecordsResult DeleteRecords(IReadOnlyDictionary<TopicPartition, RecordsToDelete> recordsToDelete)
            => DeleteRecords(recordsToDelete, new DeleteRecordsOptions());

        /// <summary>
        /// Unlike the methods that use AdminEarlyReturns, this one hands the caller's options
        /// object straight to the native client, so no options substitution happens here.
        /// </summary>
        public AsyncDeleteRecordsResult DeleteRecords(IReadOnlyDictionary<TopicPartition, RecordsToDelete> recordsToDelete, DeleteRecordsOptions options)
            => AsyncDeleteRecordsResult.OfClient(_native.DeleteRecords(recordsToDelete, options));

        public AsyncDescribeClusterResult DescribeCluster()
            => DescribeCluster(new DescribeClusterOptions());

        /// <summary>
        /// Cluster description takes no input beyond options, and they are forwarded as given.
        /// </summary>
        public AsyncDescribeClusterResult DescribeCluster(DescribeClusterOptions options)
            => AsyncDescribeClusterResult.OfClient(_native.DescribeCluster(options));

        /// <summary>
        /// An empty type array, not null, is sent; there is no overload taking options alone, so
        /// this one also builds default options itself.
        /// </summary>
        public AsyncListConfigResourcesResult ListConfigResources()
            => ListConfigResources(Array.Empty<ConfigResourceType>(), new ListConfigResourcesOptions());

        /// <summary>
        /// Both arguments are forwarded untouched, with no null check and no early-return step on
        /// this path.
        /// </summary>
        public AsyncListConfigResourcesResult ListConfigResources(IReadOnlyCollection<ConfigResourceType> configResourceTypes, ListConfigResourcesOptions options)
            => AsyncListConfigResourcesResult.OfClient(_native.ListConfigResources(configResourceTypes, options));

        public AsyncDescribeConfigsResult DescribeConfigs(IReadOnlyCollection<ConfigResource> resources)
            => DescribeConfigs(resources, new DescribeConfigsOptions());

        public AsyncDescribeConfigsResult DescribeConfigs(IReadOnlyCollection<ConfigResource> resources, DescribeConfigsOptions options)
        {
            // Resources and caller options pass through the early-return step first; the native
            // describe receives the original resources with the options returned from that step.
            var serverOptions = AdminEarlyReturns.DescribeConfigs(resources, options);
            return AsyncDescribeConfigsResult.OfClient(_native.DescribeConfigs(resources, serverOptions));
        }

        public AsyncAlterConfigsResult IncrementalAlterConfigs(IReadOnlyDictionary<ConfigResource, IReadOnlyCollection<AlterConfigOp>> configs)
            => IncrementalAlterConfigs(configs, new AlterConfigsOptions());

        public AsyncAlterConfigsResult IncrementalAlterConfigs(IReadOnlyDictionary<ConfigResource, IReadOnlyCollection<AlterConfigOp>> configs, AlterConfigsOptions options)
        {
            // The per-resource operation map goes unchanged to both the early-return step and the
            // native call, so only the options can differ between what the caller gave and what
            // the native layer sees.
            var serverOptions = AdminEarlyReturns.IncrementalAlterConfigs(configs, options);
            return AsyncAlterConfigsResult.OfClient(_native.IncrementalAlterConfigs(configs, serverOptions));
        }

        public AsyncDescribeLogDirsResult DescribeLogDirs(IReadOnlyCollection<int> brokers)
            => DescribeLogDirs(brokers, new DescribeLogDirsOptions());

        public AsyncDescribeLogDirsResult DescribeLogDirs(IReadOnlyCollection<int> brokers, DescribeLogDirsOptions options)
        {
            // The broker id list is checked by nothing here beyond the early-return step; the
            // native call receives the same list with the returned options.
            var serverOptions = AdminEarlyReturns.DescribeLogDirs(brokers, options);
            return AsyncDescribeLogDirsResult.OfClient(_native.DescribeLogDirs(brokers, serverOptions));
        }

        public AsyncAlterReplicaLogDirsResult AlterReplicaLogDirs(IReadOnlyDictionary<TopicPartitionReplica, string> replicaAssignment)
            => AlterReplicaLogDirs(replicaAssignment, new AlterReplicaLogDirsOptions());

        public AsyncAlterReplicaLogDirsResult AlterReplicaLogDirs(IReadOnlyDictionary<TopicPartitionReplica, string> replicaAssignment, AlterReplicaLogDirsOptions options)
        {
            // The same early-return pattern applies: the replica-to-directory map is unchanged,
            // and only the options may be substituted.
            var serverOptions = AdminEarlyReturns.AlterReplicaLogDirs(replicaAssignment, options);
            return AsyncAlterReplicaLogDirsResult.OfClient(_native.AlterReplicaLogDirs(replicaAssignment, serverOptions));
        }

        public AsyncDescribeReplicaLogDirsResult DescribeReplicaLogDirs(IReadOnlyCollection<TopicPartitionReplica> replicas)
            => DescribeReplicaLogDirs(replicas, new DescribeReplicaLogDirsOptions());

        public AsyncDescribeReplicaLogDirsResult DescribeReplicaLogDirs(IReadOnlyCollection<TopicPartitionReplica> replicas, DescribeReplicaLogDirsOptions options)
        {
            // The replica collection reaches the native describe as given, with the options chosen
            // by the early-return step.
            var serverOptions = AdminEarlyReturns.DescribeReplicaLogDirs(replicas, options);
            return AsyncDescribeReplicaLogDirsResult.OfClient(_native.DescribeReplicaLogDirs(replicas, serverOptions));
        }

        public AsyncElectLeadersResult ElectLeaders(ElectionType electionType, IReadOnlyCollection<TopicPartition> partitions)
            => ElectLeaders(electionType, partitions, new ElectLeadersOptions());

        /// <summary>
        /// The election type and partitions go straight to the native client with the caller's
        /// options; leader elections have no early-return step.
        /// </summary>
        public AsyncElectLeadersResult ElectLeaders(ElectionType electionType, IReadOnlyCollection<TopicPartition> partitions, ElectLeadersOptions options)
            => AsyncElectLeadersResult.OfClient(_native.ElectLeaders(electionType, partitions, options));

        public AsyncAlterPartitionReassignmentsResult AlterPartitionReassignments(IReadOnlyDictionary<TopicPartition, NewPartitionReassignment> reassignments)
            => AlterPartitionReassignments(reassignments, new AlterPartitionReassignmentsOptions());

        public AsyncAlterPartitionReassignmentsResult AlterPartitionReassignments(IReadOnlyDictionary<TopicPartition, NewPartitionReassignment> reassignments, AlterPartitionReassignmentsOptions options)
            => AsyncAlterPartitionReassignmentsResult.OfClient(_native.AlterPartitionReassignments(reassignments, options));

        public AsyncAlterConsumerGroupOffsetsResult AlterConsumerGroupOffsets(string groupId, IReadOnlyDictionary<TopicPartition, OffsetAndMetadata> offsets)
            => AlterConsumerGroupOffsets(groupId, offsets, new AlterConsumerGroupOffsetsOptions());

        /// <summary>
        /// The group id and offset map are forwarded as given, with no null check at this level.
        /// </summary>
        public AsyncAlterConsumerGroupOffsetsResult AlterConsumerGroupOffsets(string groupId, IReadOnlyDictionary<TopicPartition, OffsetAndMetadata> offsets, AlterConsumerGroupOffsetsOptions options)
            => AsyncAlterConsumerGroupOffsetsResult.OfClient(_native.AlterConsumerGroupOffsets(groupId, offsets, options));

        public AsyncDeleteConsumerGroupOffsetsResult DeleteConsumerGroupOffsets(string groupId, IReadOnlyCollection<TopicPartition> partitions)
            => DeleteConsumerGroupOffsets(groupId, partitions, new DeleteConsumerGroupOffsetsOptions());

        public AsyncDeleteConsumerGroupOffsetsResult DeleteConsumerGroupOffsets(string groupId, IReadOnlyCollection<TopicPartition> partitions, DeleteConsumerGroupOffsetsOptions options)
            => AsyncDeleteConsumerGroupOffsetsResult.OfClient(_native.DeleteConsumerGroupOffsets(groupId, partitions, options));

        /// <summary>
        /// A single argument of type ListPartitionReassignmentsOptions binds to the options-only
        /// overload below, not the partitions overload, so this form skips the early-return step
        /// and sends null partitions.
        /// </summary>
        public AsyncListPartitionReassignmentsResult ListPartitionReassignments()
            => ListPartitionReassignments(new ListPartitionReassignmentsOptions());

        public AsyncListPartitionReassignmentsResult ListPartitionReassignments(IReadOnlyCollection<TopicPartition> partitions)
            => ListPartitionReassignments(partitions, new ListPartitionReassignmentsOptions());

        public AsyncListPartitionReassignmentsResult ListPartitionReassignments(IReadOnlyCollection<TopicPartition> partitions, ListPartitionReassignmentsOptions options)
        {
            // Only requests that name a partition collection pass through the early-return step;
            // the options-only overload below goes straight to the native client.
            var serverOptions = AdminEarlyReturns.ListPartitionReassignments(partitions, options);
            return AsyncListPartitionReassignmentsResult.OfClient(_native.ListPartitionReassignments(partitions, serverOptions));
        }

        /// <summary>
        /// Null partitions: no explicit partition list is sent.
        /// </summary>
        public AsyncListPartitionReassignmentsResult ListPartitionReassignments(ListPartitionReassignmentsOptions options)
            => AsyncListPartitionReassignmentsResult.OfClient(_native.ListPartitionReassignments(null, options));

        public AsyncListOffsetsResult ListOffsets(IReadOnlyDictionary<TopicPartition, OffsetSpec> topicPartitionOffsets)
            => ListOffsets(topicPartitionOffsets, new ListOffsetsOptions());

        /// <summary>
        /// Offset specs per partition and the caller's options are forwarded directly, with no
        /// early-return step.
        /// </summary>
        public AsyncListOffsetsResult ListOffsets(IReadOnlyDictionary<TopicPartition, OffsetSpec> topicPartitionOffsets, ListOffsetsOptions options)
            => AsyncListOffsetsResult.OfClient(_native.ListOffsets(topicPartitionOffsets, options));

        public AsyncListGroupsResult ListGroups()
            => ListGroups(new ListGroupsOptions());

        public AsyncListGroupsResult ListGroups(ListGroupsOptions options)
            => AsyncListGroupsResult.OfClient(_native.ListGroups(options));

        public AsyncDescribeConsumerGroupsResult DescribeConsumerGroups(IReadOnlyCollection<string> groupIds)
            => DescribeConsumerGroups(groupIds, new DescribeConsumerGroupsOptions());

        /// <summary>
        /// Group ids go to the native describe unchanged; this class does not check the collection
        /// for null or duplicates.
        /// </summary>
        public AsyncDescribeConsumerGroupsResult DescribeConsumerGroups(IReadOnlyCollection<string> groupIds, DescribeConsumerGroupsOptions options)
            => AsyncDescribeConsumerGroupsResult.OfClient(_native.DescribeConsumerGroups(groupIds, options));

        public AsyncDescribeClassicGroupsResult DescribeClassicGroups(IReadOnlyCollection<string> groupIds)
            => DescribeClassicGroups(groupIds, new DescribeClassicGroupsOptions());

        public AsyncDescribeClassicGroupsResult DescribeClassicGroups(IReadOnlyCollection<string> groupIds, DescribeClassicGroupsOptions options)
            => AsyncDescribeClassicGroupsResult.OfClient(_native.DescribeClassicGroups(groupIds, options));

        public AsyncListConsumerGroupOffsetsResult ListConsumerGroupOffsets(string groupId)
            => ListConsumerGroupOffsets(groupId, new ListConsumerGroupOffsetsOptions());

        public AsyncListConsumerGroupOffsetsResult ListConsumerGroupOffsets(string groupId, ListConsumerGroupOffsetsOptions options)
            => AsyncListConsumerGroupOffsetsResult.OfClient(_native.ListConsumerGroupOffsets(groupId, options));

        public AsyncListConsumerGroupOffsetsResult ListConsumerGroupOffsets(IReadOnlyDictionary<string, ListConsumerGroupOffsetsSpec> groupSpecs)
            => ListConsumerGroupOffsets(groupSpecs, new ListConsumerGroupOffsetsOptions());

        /// <summary>
        /// The multi-group form takes a spec per group id and forwards the whole map with the
        /// caller's options.
        /// </summary>
        public AsyncListConsumerGroupOffsetsResult ListConsumerGroupOffsets(IReadOnlyDictionary<string, ListConsumerGroupOffsetsSpec> groupSpecs, ListConsumerGroupOffsetsOptions options)
            => AsyncListConsumerGroupOffsetsResult.OfClient(_native.ListConsumerGroupOffsets(groupSpecs, options));

        public AsyncDeleteConsumerGroupsResult DeleteConsumerGroups(IReadOnlyCollection<string> groupIds)
            => DeleteConsumerGroups(groupIds, new DeleteConsumerGroupsOptions());

        public AsyncDeleteConsumerGroupsResult DeleteConsumerGroups(IReadOnlyCollection<string> groupIds, DeleteConsumerGroupsOptions options)
            => AsyncDeleteConsumerGroupsResult.OfClient(_native.DeleteConsumerGroups(groupIds, options));

        /// <summary>
        /// This is the only operation here without an options-free overload; the same options
        /// object is handed both to the native call and to OfClient, so the result wrapper receives
        /// it too.
        /// </summary>
        public AsyncRemoveMembersFromConsumerGroupResult RemoveMembersFromConsumerGroup(string groupId, RemoveMembersFromConsumerGroupOptions options)
            => AsyncRemoveMembersFromConsumerGroupResult.OfClient(_native.RemoveMembersFromConsumerGroup(groupId, options), options);

        public AsyncCreateAclsResult CreateAcls(IReadOnlyCollection<AclBinding> acls)
            => CreateAcls(acls, new CreateAclsOptions());

        /// <summary>
        /// ACL bindings and options are forwarded directly, with no early-return step.
        /// </summary>
        public AsyncCreateAclsResult CreateAcls(IReadOnlyCollection<AclBinding> acls, CreateAclsOptions options)
            => AsyncCreateAclsResult.OfClient(_native.CreateAcls(acls, options));

        public AsyncDeleteAclsResult DeleteAcls(IReadOnlyCollection<AclBindingFilter> filters)
            => DeleteAcls(filters, new DeleteAclsOptions());

        public AsyncDeleteAclsResult DeleteAcls(IReadOnlyCollection<AclBindingFilter> filters, DeleteAclsOptions options)
            => AsyncDeleteAclsResult.OfClient(_native.DeleteAcls(filters, options));

        public AsyncDescribeAclsResult DescribeAcls(AclBindingFilter filter)
            => DescribeAcls(filter, new DescribeAclsOptions());

        public AsyncDescribeAclsResult DescribeAcls(AclBindingFilter filter, DescribeAclsOptions options)
        {
            // The filter and caller options go through the early-return step; the native describe
            // gets the same filter with the returned options.
            var serverOptions = AdminEarlyReturns.DescribeAcls(filter, options);
            return AsyncDescribeAclsResult.OfClient(_native.DescribeAcls(filter, serverOptions));
        }

        public AsyncDescribeClientQuotasResult DescribeClientQuotas(ClientQuotaFilter filter)
            => DescribeClientQuotas(filter, new DescribeClientQuotasOptions());

        public AsyncDescribeClientQuotasResult DescribeClientQuotas(ClientQuotaFilter filter, DescribeClientQuotasOptions options)
            => AsyncDescribeClientQuotasResult.OfClient(_native.DescribeClientQuotas(filter, options));

        public AsyncAlterClientQuotasResult AlterClientQuotas(IReadOnlyCollection<ClientQuotaAlteration> entries)
            => AlterClientQuotas(entries, new AlterClientQuotasOptions());

        public AsyncAlterClientQuotasResult AlterClientQuotas(IReadOnlyCollection<ClientQuotaAlteration> entries, AlterClientQuotasOptions options)
            => AsyncAlterClientQuotasResult.OfClient(_native.AlterClientQuotas(entries, options));

        /// <summary>
        /// This passes null, not an empty list, as the user list, and the full overload forwards
        /// that null to the native client as is.
        /// </summary>
        public AsyncDescribeUserScramCredentialsResult DescribeUserScramCredentials()
            => DescribeUserScramCredentials(null, new DescribeUserScramCredentialsOptions());

        public AsyncDescribeUserScramCredentialsResult DescribeUserScramCredentials(IReadOnlyList<string> users)
            => DescribeUserScramCredentials(users, new DescribeUserScramCredentialsOptions());

        /// <summary>
        /// Both the user list, possibly null from the no-argument form, and the options are passed
        /// straight through.
        /// </summary>
        public AsyncDescribeUserScramCredentialsResult DescribeUserScramCredentials(IReadOnlyList<string> users, DescribeUserScramCredentialsOptions options)
            => AsyncDescribeUserScramCredentialsResult.OfClient(_native.DescribeUserScramCredentials(users, options));

        public AsyncAlterUserScramCredentialsResult AlterUserScramCredentials(IReadOnlyList<UserScramCredentialAlteration> alterations)
            => AlterUserScramCredentials(alterations, new AlterUserScramCredentialsOptions());

        public AsyncAlterUserScramCredentialsResult AlterUserScramCredentials(IReadOnlyList<UserScramCredentialAlteration> alterations, AlterUserScramCredentialsOptions options)
            => AsyncAlterUserScramCredentialsResult.OfClient(_native.AlterUserScramCredentials(alterations, options));

        public AsyncCreateDelegationTokenResult CreateDelegationToken()
            => CreateDelegationToken(new CreateDelegationTokenOptions());

        public AsyncCreateDelegationTokenResult CreateDelegationToken(CreateDelegationTokenOptions options)
            => AsyncCreateDelegationTokenResult.OfClient(_native.CreateDelegationToken(options));

        public AsyncRenewDelegationTokenResult RenewDelegationToken(byte[] hmac)
            => RenewDelegationToken(hmac, new RenewDelegationTokenOptions());

        /// <summary>
        /// This method does not copy the hmac array; the same array instance reaches the native
        /// client.
        /// </summary>
        public AsyncRenewDelegationTokenResult RenewDelegationToken(byte[] hmac, RenewDelegationTokenOptions options)
            => AsyncRenewDelegationTokenResult.OfClient(_native.RenewDelegationToken(hmac, options));

        public AsyncExpireDelegationTokenResult ExpireDelegationToken(byte[] hmac)
            => ExpireDelegationToken(hmac, new ExpireDelegationTokenOptions());

        public AsyncExpireDelegationTokenResult ExpireDelegationToken(byte[] hmac, ExpireDelegationTokenOptions options)
            => AsyncExpireDelegationTokenResult.OfClient(_native.ExpireDelegationToken(hmac, options));

        public AsyncDescribeDelegationTokenResult DescribeDelegationToken()
            => DescribeDelegationToken(new DescribeDelegationTokenOptions());

        public AsyncDescribeDelegationTokenResult DescribeDelegationToken(DescribeDelegationTokenOptions options)
            => AsyncDescribeDelegationTokenResult.OfClient(_native.DescribeDelegationToken(options));

        public AsyncDescribeFeaturesResult DescribeFeatures()
            => DescribeFeatures(new DescribeFeaturesOptions());

        public AsyncDescribeFeaturesResult DescribeFeatures(DescribeFeaturesOptions options)
            => AsyncDescribeFeaturesResult.OfClient(_native.DescribeFeatures(options));

        public AsyncUpdateFeaturesResult UpdateFeatures(IReadOnlyDictionary<string, FeatureUpdate> featureUpdates)
            => UpdateFeatures(featureUpdates, new UpdateFeaturesOptions());

        public AsyncUpdateFeaturesResult UpdateFeatures(IReadOnlyDictionary<string, FeatureUpdate> featureUpdates, UpdateFeaturesOptions options)
        {
            // Feature updates follow the early-return pattern: that step runs first, then the
            // native update runs with the options it returned.
            var serverOptions = AdminEarlyReturns.UpdateFeatures(featureUpdates, options);
            return AsyncUpdateFeaturesResult.OfClient(_native.UpdateFeatures(featureUpdates, serverOptions));
        }

        public AsyncUnregisterControllerResult UnregisterController(int controllerId)
            => UnregisterController(controllerId, new UnregisterControllerOptions());

        public AsyncUnregisterControllerResult UnregisterController(int controllerId, UnregisterControllerOptions options)
            => AsyncUnregisterControllerResult.OfClient(_native.UnregisterController(controllerId, options));

        public AsyncFenceProducersResult FenceProducers(IReadOnlyCollection<string> transactionalIds)
            => FenceProducers(transactionalIds, new FenceProducersOptions());

        /// <summary>
        /// The transactional ids and options are forwarded directly, with no early-return step.
        /// </summary>
        public AsyncFenceProducersResult FenceProducers(IReadOnlyCollection<string> transactionalIds, FenceProducersOptions options)
            => AsyncFenceProducersResult.OfClient(_native.FenceProducers(transactionalIds, options));

        public AsyncDescribeTransactionsResult DescribeTransactions(IReadOnlyCollection<string> transactionalIds)
            => DescribeTransactions(transactionalIds, new DescribeTransactionsOptions());

        public AsyncDescribeTransactionsResult DescribeTransactions(IReadOnlyCollection<string> transactionalIds, DescribeTransactionsOptions options)
            => AsyncDescribeTransactionsResult.OfClient(_native.DescribeTransactions(transactionalIds, options));

        public AsyncDescribeProducersResult DescribeProducers(IReadOnlyCollection<TopicPartition> partitions)
            => DescribeProducers(partitions, new DescribeProducersOptions());

        public AsyncDescribeProducersResult DescribeProducers(IReadOnlyCollection<TopicPartition> partitions, DescribeProducersOptions options)
            => AsyncDescribeProducersResult.OfClient(_native.DescribeProducers(partitions, options));

        public AsyncListTransactionsResult ListTransactions()
            => ListTransactions(new ListTransactionsOptions());

        public AsyncListTransactionsResult ListTransactions(ListTransactionsOptions options)
            => AsyncListTransactionsResult.OfClient(_native.ListTransactions(options));

        public AsyncAbortTransactionResult AbortTransaction(AbortTransactionSpec spec)
            => AbortTransaction(spec, new AbortTransactionOptions());

        /// <summary>
        /// The abort spec is forwarded as a single object with the caller's options.
        /// </summary>
        public AsyncAbortTransactionResult AbortTransaction(AbortTransactionSpec spec, AbortTransactionOptions options)
            => AsyncAbortTransactionResult.OfClient(_native.AbortTransaction(spec, options));

        public AsyncTerminateTransactionResult ForceTerminateTransaction(string transactionalId)
            => ForceTerminateTransaction(transactionalId, new TerminateTransactionOptions());

        public AsyncTerminateTransactionResult ForceTerminateTransaction(string transactionalId, TerminateTransactionOptions options)
            => AsyncTerminateTransactionResult.OfClient(_native.ForceTerminateTransaction(transactionalId, options));

        /// <summary>
        /// Close without a timeout uses the native overload that takes only the token; the returned
        /// task is the native task itself, not a wrapper.
        /// </summary>
        public Task Close(CancellationToken cancellationToken = default)
            => _native.Close(cancellationToken);

        /// <summary>
        /// The timeout and token are both forwarded; how they combine is left to the native client.
        /// </summary>
        public Task Close(TimeSpan timeout, CancellationToken cancellationToken = default)
            => _native.Close(timeout, cancellationToken);

        /// <summary>
        /// The class holds no state besides the native client, so synchronous disposal is delegated
        /// wholesale.
        /// </summary>
        public void Dispose()
            => _native.Dispose();

        /// <summary>
        /// The native ValueTask is returned directly; as with any ValueTask, it should be awaited
        /// only once.
        /// </summary>
        public ValueTask DisposeAsync()
            => _native.DisposeAsync();
    }
}
