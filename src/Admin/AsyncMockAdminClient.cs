using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Confluent.Kafka.Common;
using Confluent.Kafka.Common.Acl;
using Confluent.Kafka.Common.Config;
using Confluent.Kafka.Common.Quota;
using Confluent.Kafka.Common.Security.Auth;
using Confluent.Kafka.Consumer;
using Confluent.Kafka.Internal;

namespace Confluent.Kafka.Admin {
    /// <summary>
    /// A Kafka client that supports mocking cluster interactions, exposing the async/await surface.
    /// All cluster interactions are completely in-memory.
    /// </summary>
    public sealed class AsyncMockAdminClient : IAsyncAdmin, IAsyncDisposable, IDisposable {
        /// <summary>
        /// Default cluster ID of the <see cref="AsyncMockAdminClient"/>.
        /// </summary>
        public const string DEFAULT_CLUSTER_ID = "I4ZmrWqfT2e-upky_4fdPA";

        /// <summary>
        /// All cluster state lives in this native mock, and every public operation only forwards to
        /// it. It is assigned once in the constructor and never replaced. Dispose and DisposeAsync
        /// release it, while both Close overloads return a completed task without touching it, so
        /// the mocked state stays usable after Close until the client is disposed.
        /// </summary>
        private readonly NativeAdminClient _native;

        /// <summary>
        /// Every construction path funnels through here: both public constructors and Builder.Build
        /// pass a native mock started with AdminFlavour.Async. The flavour is fixed at that point,
        /// so it cannot change for the life of this instance.
        /// </summary>
        private AsyncMockAdminClient(NativeAdminClient native) {
            // No null check is made here. Every caller in this file passes the result of
            // NativeAdminClient.StartMock directly.
            _native = native;
        }

        /// <summary>
        /// Create a <see cref="AsyncMockAdminClient"/>, a Kafka client that supports mocking cluster interactions,
        /// exposing the async/await surface. All interactions are completely in-memory.
        ///
        /// Can be created with default parameters or customized with the <see cref="Builder"/> class
        /// returned by calling the <see cref="Create"/> method.
        /// </summary>
        public AsyncMockAdminClient() : this(NativeAdminClient.StartMock(MockAdminClientBuilderCore.NewMock(), AdminFlavour.Async)) {}

        /// <summary>
        /// Create a <see cref="AsyncMockAdminClient"/> backed by the given brokers, with the given node
        /// acting as the controller.
        /// </summary>
        public AsyncMockAdminClient(IReadOnlyList<Node> brokers, Node controller)
            : this(NativeAdminClient.StartMock(MockAdminClientBuilderCore.NewMock(brokers, controller), AdminFlavour.Async)) {}

        /// <summary>
        /// Create a builder to customize a <see cref="AsyncMockAdminClient"/>.
        /// </summary>
        public static Builder Create() => new Builder(MockAdminClientBuilderCore.Create());

        /// <summary>Similar to the KafkaAdminClient API.</summary>
        public AsyncCreateTopicsResult CreateTopics(IReadOnlyCollection<NewTopic> newTopics) =>
            CreateTopics(newTopics, new CreateTopicsOptions());

        /// <summary>Similar to the KafkaAdminClient API.</summary>
        public AsyncCreateTopicsResult CreateTopics(IReadOnlyCollection<NewTopic> newTopics, CreateTopicsOptions options)
            => AsyncCreateTopicsResult.OfClient(_native.CreateTopics(newTopics, options ?? new CreateTopicsOptions()));

        /// <summary>Similar to the KafkaAdminClient API.</summary>
        public AsyncDeleteTopicsResult DeleteTopics(TopicCollection topics) =>
            DeleteTopics(topics, new DeleteTopicsOptions());

        /// <summary>Similar to the KafkaAdminClient API.</summary>
        public AsyncDeleteTopicsResult DeleteTopics(TopicCollection topics, DeleteTopicsOptions options)
            => AsyncDeleteTopicsResult.OfClient(_native.DeleteTopics(_native.CheckTopicIds(topics), options ?? new DeleteTopicsOptions()));

        /// <summary>Similar to the KafkaAdminClient API.</summary>
        public AsyncDeleteTopicsResult DeleteTopics(IReadOnlyCollection<string> topics) =>
            DeleteTopics(topics, new DeleteTopicsOptions());

        /// <summary>Similar to the KafkaAdminClient API.</summary>
        public AsyncDeleteTopicsResult DeleteTopics(IReadOnlyCollection<string> topics, DeleteTopicsOptions options)
            => AsyncDeleteTopicsResult.OfClient(_native.DeleteTopics(topics ?? throw new ArgumentNullException(nameof(topics)),
                options ?? new DeleteTopicsOptions()));

        /// <summary>Similar to the KafkaAdminClient API.</summary>
        public AsyncDescribeTopicsResult DescribeTopics(TopicCollection topics) =>
            DescribeTopics(topics, new DescribeTopicsOptions());

        /// <summary>Similar to the KafkaAdminClient API.</summary>
        public AsyncDescribeTopicsResult DescribeTopics(TopicCollection topics, DescribeTopicsOptions options)
            => AsyncDescribeTopicsResult.OfClient(_native.DescribeTopics(_native.CheckTopicIds(topics), options ?? new DescribeTopicsOptions()));

        /// <summary>Similar to the KafkaAdminClient API.</summary>
        public AsyncDescribeTopicsResult DescribeTopics(IReadOnlyCollection<string> topicNames) =>
            DescribeTopics(topicNames, new DescribeTopicsOptions());

        /// <summary>Similar to the KafkaAdminClient API.</summary>
        public AsyncDescribeTopicsResult DescribeTopics(IReadOnlyCollection<string> topicNames, DescribeTopicsOptions options)
            => AsyncDescribeTopicsResult.OfClient(_native.DescribeTopics(topicNames ?? throw new ArgumentNullException(nameof(topicNames)),
                options ?? new DescribeTopicsOptions()));

        /// <summary>Similar to the KafkaAdminClient API.</summary>
        public AsyncListTopicsResult ListTopics() =>
            ListTopics(new ListTopicsOptions());

        /// <summary>Similar to the KafkaAdminClient API.</summary>
        public AsyncListTopicsResult ListTopics(ListTopicsOptions options) {
            // Unlike the other operations, the native listing returns a pair: the pending listing
            // and an admin handle. It is deconstructed so that both can be kept.
            var (future, admin) = _native.ListTopics(options ?? new ListTopicsOptions());
            // The pending listing is adapted with AsyncAdminFutures.Of rather than an OfClient
            // factory, and the admin handle travels with the result. Both values are needed to
            // build AsyncListTopicsResult.
            return new AsyncListTopicsResult(AsyncAdminFutures.Of(future), admin);
        }

        /// <summary>Similar to the KafkaAdminClient API.</summary>
        public AsyncCreatePartitionsResult CreatePartitions(IReadOnlyDictionary<string, NewPartitions> newPartitions) =>
            CreatePartitions(newPartitions, new());

        /// <summary>Similar to the KafkaAdminClient API.</summary>
        public AsyncCreatePartitionsResult CreatePartitions(IReadOnlyDictionary<string, NewPartitions> newPartitions, CreatePartitionsOptions options)
            => AsyncCreatePartitionsResult.OfClient(
                _native.CreatePartitions(newPartitions, options ?? new()));

        /// <summary>Similar to the KafkaAdminClient API.</summary>
        public AsyncDeleteRecordsResult DeleteRecords(IReadOnlyDictionary<TopicPartition, RecordsToDelete> recordsToDelete)
            => DeleteRecords(recordsToDelete, new DeleteRecordsOptions());

        /// <summary>Similar to the KafkaAdminClient API.</summary>
        public AsyncDeleteRecordsResult DeleteRecords(IReadOnlyDictionary<TopicPartition, RecordsToDelete> recordsToDelete,
            DeleteRecordsOptions options)
            => AsyncDeleteRecordsResult.OfClient(_native.DeleteRecords(recordsToDelete, options ?? new DeleteRecordsOptions()));

        /// <summary>Similar to the KafkaAdminClient API.</summary>
        public AsyncDescribeClusterResult DescribeCluster() => DescribeCluster(new DescribeClusterOptions());

        /// <summary>Similar to the KafkaAdminClient API.</summary>
        public AsyncDescribeClusterResult DescribeCluster(DescribeClusterOptions options)
            => AsyncDescribeClusterResult.OfClient(_native.DescribeCluster(options ?? new DescribeClusterOptions()));

        /// <summary>Similar to the KafkaAdminClient API.</summary>
        public AsyncListConfigResourcesResult ListConfigResources()
            => ListConfigResources(System.Array.Empty<ConfigResourceType>(), new ListConfigResourcesOptions());

        /// <summary>Similar to the KafkaAdminClient API.</summary>
        public AsyncListConfigResourcesResult ListConfigResources(IReadOnlyCollection<ConfigResourceType> configResourceTypes, ListConfigResourcesOptions options)
            => AsyncListConfigResourcesResult.OfClient(_native.ListConfigResources(configResourceTypes, options ?? new()));

        /// <summary>Similar to the KafkaAdminClient API.</summary>
        public AsyncDescribeConfigsResult DescribeConfigs(IReadOnlyCollection<ConfigResource> resources)
            => DescribeConfigs(resources, new DescribeConfigsOptions());

        /// <summary>Similar to the KafkaAdminClient API.</summary>
        public AsyncDescribeConfigsResult DescribeConfigs(IReadOnlyCollection<ConfigResource> resources, DescribeConfigsOptions options)
            => AsyncDescribeConfigsResult.OfClient(_native.DescribeConfigs(resources, options ?? new()));

        /// <summary>Similar to the KafkaAdminClient API.</summary>
        public AsyncAlterConfigsResult IncrementalAlterConfigs(IReadOnlyDictionary<ConfigResource, IReadOnlyCollection<AlterConfigOp>> configs)
            => IncrementalAlterConfigs(configs, new AlterConfigsOptions());

        /// <summary>Similar to the KafkaAdminClient API.</summary>
        public AsyncAlterConfigsResult IncrementalAlterConfigs(IReadOnlyDictionary<ConfigResource, IReadOnlyCollection<AlterConfigOp>> configs, AlterConfigsOptions options)
            => AsyncAlterConfigsResult.OfClient(_native.IncrementalAlterConfigs(configs, options ?? new()));

        /// <summary>Similar to the KafkaAdminClient API.</summary>
        public AsyncDescribeLogDirsResult DescribeLogDirs(IReadOnlyCollection<int> brokers)
            => DescribeLogDirs(brokers, new DescribeLogDirsOptions());

        /// <summary>Similar to the KafkaAdminClient API.</summary>
        public AsyncDescribeLogDirsResult DescribeLogDirs(IReadOnlyCollection<int> brokers, DescribeLogDirsOptions options)
            => AsyncDescribeLogDirsResult.OfClient(_native.DescribeLogDirs(brokers, options ?? new()));

        /// <summary>Similar to the KafkaAdminClient API.</summary>
        public AsyncAlterReplicaLogDirsResult AlterReplicaLogDirs(IReadOnlyDictionary<TopicPartitionReplica, string> replicaAssignment)
            => AlterReplicaLogDirs(replicaAssignment, new AlterReplicaLogDirsOptions());

        /// <summary>Similar to the KafkaAdminClient API.</summary>
        public AsyncAlterReplicaLogDirsResult AlterReplicaLogDirs(IReadOnlyDictionary<TopicPartitionReplica, string> replicaAssignment, AlterReplicaLogDirsOptions options)
            => AsyncAlterReplicaLogDirsResult.OfClient(_native.AlterReplicaLogDirs(replicaAssignment, options ?? new AlterReplicaLogDirsOptions()));

        /// <summary>Similar to the KafkaAdminClient API.</summary>
        public AsyncDescribeReplicaLogDirsResult DescribeReplicaLogDirs(IReadOnlyCollection<TopicPartitionReplica> replicas)
            => DescribeReplicaLogDirs(replicas, new DescribeReplicaLogDirsOptions());

        /// <summary>Similar to the KafkaAdminClient API.</summary>
        public AsyncDescribeReplicaLogDirsResult DescribeReplicaLogDirs(IReadOnlyCollection<TopicPartitionReplica> replicas, DescribeReplicaLogDirsOptions options)
            => AsyncDescribeReplicaLogDirsResult.OfClient(_native.DescribeReplicaLogDirs(replicas, options ?? new DescribeReplicaLogDirsOptions()));

        /// <summary>Similar to the KafkaAdminClient API.</summary>
        public AsyncElectLeadersResult ElectLeaders(ElectionType electionType, IReadOnlyCollection<TopicPartition> partitions)
            => ElectLeaders(electionType, partitions, new ElectLeadersOptions());

        /// <summary>Similar to the KafkaAdminClient API.</summary>
        public AsyncElectLeadersResult ElectLeaders(ElectionType electionType, IReadOnlyCollection<TopicPartition> partitions, ElectLeadersOptions options)
            => AsyncElectLeadersResult.OfClient(_native.ElectLeaders(electionType, partitions, options ?? new ElectLeadersOptions()));

        /// <summary>Similar to the KafkaAdminClient API.</summary>
        public AsyncAlterPartitionReassignmentsResult AlterPartitionReassignments(IReadOnlyDictionary<TopicPartition, NewPartitionReassignment> reassignments)
            => AlterPartitionReassignments(reassignments, new AlterPartitionReassignmentsOptions());

        /// <summary>Similar to the KafkaAdminClient API.</summary>
        public AsyncAlterPartitionReassignmentsResult AlterPartitionReassignments(IReadOnlyDictionary<TopicPartition, NewPartitionReassignment> reassignments, AlterPartitionReassignmentsOptions options)
            => AsyncAlterPartitionReassignmentsResult.OfClient(_native.AlterPartitionReassignments(reassignments, options ?? new AlterPartitionReassignmentsOptions()));

        /// <summary>Similar to the KafkaAdminClient API.</summary>
        public AsyncAlterConsumerGroupOffsetsResult AlterConsumerGroupOffsets(string groupId, IReadOnlyDictionary<TopicPartition, OffsetAndMetadata> offsets)
            => AlterConsumerGroupOffsets(groupId, offsets, new AlterConsumerGroupOffsetsOptions());

        /// <summary>Similar to the KafkaAdminClient API.</summary>
        public AsyncAlterConsumerGroupOffsetsResult AlterConsumerGroupOffsets(string groupId, IReadOnlyDictionary<TopicPartition, OffsetAndMetadata> offsets, AlterConsumerGroupOffsetsOptions options)
            => AsyncAlterConsumerGroupOffsetsResult.OfClient(_native.AlterConsumerGroupOffsets(groupId, offsets, options ?? new AlterConsumerGroupOffsetsOptions()));

        /// <summary>Similar to the KafkaAdminClient API.</summary>
        public AsyncDeleteConsumerGroupOffsetsResult DeleteConsumerGroupOffsets(string groupId, IReadOnlyCollection<TopicPartition> partitions)
            => DeleteConsumerGroupOffsets(groupId, partitions, new DeleteConsumerGroupOffsetsOptions());

        /// <summary>Similar to the KafkaAdminClient API.</summary>
        public AsyncDeleteConsumerGroupOffsetsResult DeleteConsumerGroupOffsets(string groupId, IReadOnlyCollection<TopicPartition> partitions, DeleteConsumerGroupOffsetsOptions options)
            => AsyncDeleteConsumerGroupOffsetsResult.OfClient(_native.DeleteConsumerGroupOffsets(groupId, partitions, options ?? new DeleteConsumerGroupOffsetsOptions()));

        /// <summary>Similar to the KafkaAdminClient API.</summary>
        public AsyncListPartitionReassignmentsResult ListPartitionReassignments()
            => ListPartitionReassignments(new ListPartitionReassignmentsOptions());

        /// <summary>Similar to the KafkaAdminClient API.</summary>
        public AsyncListPartitionReassignmentsResult ListPartitionReassignments(IReadOnlyCollection<TopicPartition> partitions)
            => ListPartitionReassignments(partitions, new ListPartitionReassignmentsOptions());

        /// <summary>Similar to the KafkaAdminClient API.</summary>
        public AsyncListPartitionReassignmentsResult ListPartitionReassignments(IReadOnlyCollection<TopicPartition> partitions, ListPartitionReassignmentsOptions options)
            => AsyncListPartitionReassignmentsResult.OfClient(_native.ListPartitionReassignments(partitions, options ?? new ListPartitionReassignmentsOptions()));

        /// <summary>Similar to the KafkaAdminClient API.</summary>
        public AsyncListPartitionReassignmentsResult ListPartitionReassignments(ListPartitionReassignmentsOptions options)
            => AsyncListPartitionReassignmentsResult.OfClient(_native.ListPartitionReassignments(null, options ?? new ListPartitionReassignmentsOptions()));

        /// <summary>Similar to the KafkaAdminClient API.</summary>
        public AsyncListOffsetsResult ListOffsets(IReadOnlyDictionary<TopicPartition, OffsetSpec> topicPartitionOffsets)
            => ListOffsets(topicPartitionOffsets, new ListOffsetsOptions());

        /// <summary>Similar to the KafkaAdminClient API.</summary>
        public AsyncListOffsetsResult ListOffsets(IReadOnlyDictionary<TopicPartition, OffsetSpec> topicPartitionOffsets, ListOffsetsOptions options)
            => AsyncListOffsetsResult.OfClient(_native.ListOffsets(topicPartitionOffsets, options ?? new ListOffsetsOptions()));

        /// <summary>Similar to the KafkaAdminClient API.</summary>
        public AsyncListGroupsResult ListGroups()
            => ListGroups(new ListGroupsOptions());

        /// <summary>Similar to the KafkaAdminClient API.</summary>
        public AsyncListGroupsResult ListGroups(ListGroupsOptions options)
            => AsyncListGroupsResult.OfClient(_native.ListGroups(options ?? new ListGroupsOptions()));

        /// <summary>Similar to the KafkaAdminClient API.</summary>
        public AsyncDescribeConsumerGroupsResult DescribeConsumerGroups(IReadOnlyCollection<string> groupIds)
            => DescribeConsumerGroups(groupIds, new DescribeConsumerGroupsOptions());

        /// <summary>Similar to the KafkaAdminClient API.</summary>
        public AsyncDescribeConsumerGroupsResult DescribeConsumerGroups(IReadOnlyCollection<string> groupIds, DescribeConsumerGroupsOptions options)
            => AsyncDescribeConsumerGroupsResult.OfClient(_native.DescribeConsumerGroups(groupIds, options ?? new DescribeConsumerGroupsOptions()));

        /// <summary>Similar to the KafkaAdminClient API.</summary>
        public AsyncDescribeClassicGroupsResult DescribeClassicGroups(IReadOnlyCollection<string> groupIds)
            => DescribeClassicGroups(groupIds, new DescribeClassicGroupsOptions());

        /// <summary>Similar to the KafkaAdminClient API.</summary>
        public AsyncDescribeClassicGroupsResult DescribeClassicGroups(IReadOnlyCollection<string> groupIds, DescribeClassicGroupsOptions options)
            => AsyncDescribeClassicGroupsResult.OfClient(_native.DescribeClassicGroups(groupIds, options ?? new DescribeClassicGroupsOptions()));

        /// <summary>Similar to the KafkaAdminClient API.</summary>
        public AsyncListConsumerGroupOffsetsResult ListConsumerGroupOffsets(string groupId)
            => ListConsumerGroupOffsets(groupId, new ListConsumerGroupOffsetsOptions());

        /// <summary>Similar to the KafkaAdminClient API.</summary>
        public AsyncListConsumerGroupOffsetsResult ListConsumerGroupOffsets(string groupId, ListConsumerGroupOffsetsOptions options)
            => AsyncListConsumerGroupOffsetsResult.OfClient(_native.ListConsumerGroupOffsets(groupId, options ?? new ListConsumerGroupOffsetsOptions()));

        /// <summary>Similar to the KafkaAdminClient API.</summary>
        public AsyncListConsumerGroupOffsetsResult ListConsumerGroupOffsets(IReadOnlyDictionary<string, ListConsumerGroupOffsetsSpec> groupSpecs)
            => ListConsumerGroupOffsets(groupSpecs, new ListConsumerGroupOffsetsOptions());

        /// <summary>Similar to the KafkaAdminClient API.</summary>
        public AsyncListConsumerGroupOffsetsResult ListConsumerGroupOffsets(IReadOnlyDictionary<string, ListConsumerGroupOffsetsSpec> groupSpecs, ListConsumerGroupOffsetsOptions options)
            => AsyncListConsumerGroupOffsetsResult.OfClient(_native.ListConsumerGroupOffsets(groupSpecs, options ?? new ListConsumerGroupOffsetsOptions()));

        /// <summary>Similar to the KafkaAdminClient API.</summary>
        public AsyncDeleteConsumerGroupsResult DeleteConsumerGroups(IReadOnlyCollection<string> groupIds)
            => DeleteConsumerGroups(groupIds, new DeleteConsumerGroupsOptions());

        /// <summary>Similar to the KafkaAdminClient API.</summary>
        public AsyncDeleteConsumerGroupsResult DeleteConsumerGroups(IReadOnlyCollection<string> groupIds, DeleteConsumerGroupsOptions options)
            => AsyncDeleteConsumerGroupsResult.OfClient(_native.DeleteConsumerGroups(groupIds, options ?? new DeleteConsumerGroupsOptions()));

        /// <summary>Similar to the KafkaAdminClient API.</summary>
        public AsyncRemoveMembersFromConsumerGroupResult RemoveMembersFromConsumerGroup(string groupId,
            RemoveMembersFromConsumerGroupOptions options)
            => AsyncRemoveMembersFromConsumerGroupResult.OfClient(_native.RemoveMembersFromConsumerGroup(groupId, options), options);

        /// <summary>Similar to the KafkaAdminClient API.</summary>
        public AsyncCreateAclsResult CreateAcls(IReadOnlyCollection<AclBinding> acls)
            => CreateAcls(acls, new CreateAclsOptions());

        /// <summary>Similar to the KafkaAdminClient API.</summary>
        public AsyncCreateAclsResult CreateAcls(IReadOnlyCollection<AclBinding> acls, CreateAclsOptions options)
            => AsyncCreateAclsResult.OfClient(_native.CreateAcls(acls, options ?? new CreateAclsOptions()));

        /// <summary>Similar to the KafkaAdminClient API.</summary>
        public AsyncDeleteAclsResult DeleteAcls(IReadOnlyCollection<AclBindingFilter> filters)
            => DeleteAcls(filters, new DeleteAclsOptions());

        /// <summary>Similar to the KafkaAdminClient API.</summary>
        public AsyncDeleteAclsResult DeleteAcls(IReadOnlyCollection<AclBindingFilter> filters, DeleteAclsOptions options)
            => AsyncDeleteAclsResult.OfClient(_native.DeleteAcls(filters, options ?? new DeleteAclsOptions()));

        /// <summary>Similar to the KafkaAdminClient API.</summary>
        public AsyncDescribeAclsResult DescribeAcls(AclBindingFilter filter)
            => DescribeAcls(filter, new DescribeAclsOptions());

        /// <summary>Similar to the KafkaAdminClient API.</summary>
        public AsyncDescribeAclsResult DescribeAcls(AclBindingFilter filter, DescribeAclsOptions options)
            => AsyncDescribeAclsResult.OfClient(_native.DescribeAcls(filter, options ?? new DescribeAclsOptions()));

        /// <summary>Similar to the KafkaAdminClient API.</summary>
        public AsyncDescribeClientQuotasResult DescribeClientQuotas(ClientQuotaFilter filter)
            => DescribeClientQuotas(filter, new DescribeClientQuotasOptions());

        /// <summary>Similar to the KafkaAdminClient API.</summary>
        public AsyncDescribeClientQuotasResult DescribeClientQuotas(ClientQuotaFilter filter, DescribeClientQuotasOptions options)
            => AsyncDescribeClientQuotasResult.OfClient(_native.DescribeClientQuotas(filter, options ?? new DescribeClientQuotasOptions()));

        /// <summary>Similar to the KafkaAdminClient API.</summary>
        public AsyncAlterClientQuotasResult AlterClientQuotas(IReadOnlyCollection<ClientQuotaAlteration> entries)
            => AlterClientQuotas(entries, new AlterClientQuotasOptions());

        /// <summary>Similar to the KafkaAdminClient API.</summary>
        public AsyncAlterClientQuotasResult AlterClientQuotas(IReadOnlyCollection<ClientQuotaAlteration> entries, AlterClientQuotasOptions options)
            => AsyncAlterClientQuotasResult.OfClient(_native.AlterClientQuotas(entries, options ?? new AlterClientQuotasOptions()));

        /// <summary>Similar to the KafkaAdminClient API.</summary>
        public AsyncDescribeUserScramCredentialsResult DescribeUserScramCredentials()
            => DescribeUserScramCredentials(null, new DescribeUserScramCredentialsOptions());

        /// <summary>Similar to the KafkaAdminClient API.</summary>
        public AsyncDescribeUserScramCredentialsResult DescribeUserScramCredentials(IReadOnlyList<string> users)
            => DescribeUserScramCredentials(users, new DescribeUserScramCredentialsOptions());

        /// <summary>Similar to the KafkaAdminClient API.</summary>
        public AsyncDescribeUserScramCredentialsResult DescribeUserScramCredentials(IReadOnlyList<string> users, DescribeUserScramCredentialsOptions options)
            => AsyncDescribeUserScramCredentialsResult.OfClient(_native.DescribeUserScramCredentials(users, options ?? new DescribeUserScramCredentialsOptions()));

        /// <summary>Similar to the KafkaAdminClient API.</summary>
        public AsyncAlterUserScramCredentialsResult AlterUserScramCredentials(IReadOnlyList<UserScramCredentialAlteration> alterations)
            => AlterUserScramCredentials(alterations, new AlterUserScramCredentialsOptions());

        /// <summary>Similar to the KafkaAdminClient API.</summary>
        public AsyncAlterUserScramCredentialsResult AlterUserScramCredentials(IReadOnlyList<UserScramCredentialAlteration> alterations, AlterUserScramCredentialsOptions options)
            => AsyncAlterUserScramCredentialsResult.OfClient(_native.AlterUserScramCredentials(alterations, options ?? new AlterUserScramCredentialsOptions()));

        /// <summary>Similar to the KafkaAdminClient API.</summary>
        public AsyncCreateDelegationTokenResult CreateDelegationToken()
            => CreateDelegationToken(new CreateDelegationTokenOptions());

        /// <summary>Similar to the KafkaAdminClient API.</summary>
        public AsyncCreateDelegationTokenResult CreateDelegationToken(CreateDelegationTokenOptions options) {
            // The null-conditional means null options, or options whose Renewers() returns null,
            // leave renewers null. That case counts as "no renewers given" and skips the check
            // below.
            IReadOnlyList<KafkaPrincipal> renewers = options?.Renewers();
            // Only a list that is present but empty is rejected. A null list is allowed, and any
            // list with at least one principal is also allowed. The rejection happens before the
            // native mock sees the request, so no token state changes.
            if (renewers != null && renewers.Count == 0) {
                // The message reports index 0 against a size of 0, the shape of reading the first
                // element of an empty list. Tests that assert on the exception type or text depend
                // on this exact pair.
                throw new IndexOutOfBoundsException("Index: 0, Size: 0");
            }
            // The options are forwarded exactly as given, so null options reach the native call
            // here. Most other operations in this class substitute a fresh default options object
            // first. The other delegation-token operations and UpdateFeatures pass their options
            // through unchanged in the same way.
            return AsyncCreateDelegationTokenResult.OfClient(_native.CreateDelegationToken(options));
        }

        /// <summary>Similar to the KafkaAdminClient API.</summary>
        public AsyncRenewDelegationTokenResult RenewDelegationToken(byte[] hmac)
            => RenewDelegationToken(hmac, new RenewDelegationTokenOptions());

        /// <summary>Similar to the KafkaAdminClient API.</summary>
        public AsyncRenewDelegationTokenResult RenewDelegationToken(byte[] hmac, RenewDelegationTokenOptions options)
            => AsyncRenewDelegationTokenResult.OfClient(_native.RenewDelegationToken(hmac, options));

        /// <summary>Similar to the KafkaAdminClient API.</summary>
        public AsyncExpireDelegationTokenResult ExpireDelegationToken(byte[] hmac)
            => ExpireDelegationToken(hmac, new ExpireDelegationTokenOptions());

        /// <summary>Similar to the KafkaAdminClient API.</summary>
        public AsyncExpireDelegationTokenResult ExpireDelegationToken(byte[] hmac, ExpireDelegationTokenOptions options)
            => AsyncExpireDelegationTokenResult.OfClient(_native.ExpireDelegationToken(hmac, options));

        /// <summary>Similar to the KafkaAdminClient API.</summary>
        public AsyncDescribeDelegationTokenResult DescribeDelegationToken()
            => DescribeDelegationToken(new DescribeDelegationTokenOptions());

        /// <summary>Similar to the KafkaAdminClient API.</summary>
        public AsyncDescribeDelegationTokenResult DescribeDelegationToken(DescribeDelegationTokenOptions options)
            => AsyncDescribeDelegationTokenResult.OfClient(_native.DescribeDelegationToken(options));

        /// <summary>Similar to the KafkaAdminClient API.</summary>
        public AsyncDescribeFeaturesResult DescribeFeatures()
            => DescribeFeatures(new DescribeFeaturesOptions());

        /// <summary>Similar to the KafkaAdminClient API.</summary>
        public AsyncDescribeFeaturesResult DescribeFeatures(DescribeFeaturesOptions options)
            => AsyncDescribeFeaturesResult.OfClient(_native.DescribeFeatures(options ?? new DescribeFeaturesOptions()));

        /// <summary>Similar to the KafkaAdminClient API.</summary>
        public AsyncUpdateFeaturesResult UpdateFeatures(IReadOnlyDictionary<string, FeatureUpdate> featureUpdates)
            => UpdateFeatures(featureUpdates, new UpdateFeaturesOptions());

        /// <summary>Similar to the KafkaAdminClient API.</summary>
        public AsyncUpdateFeaturesResult UpdateFeatures(IReadOnlyDictionary<string, FeatureUpdate> featureUpdates, UpdateFeaturesOptions options)
            => AsyncUpdateFeaturesResult.OfClient(_native.UpdateFeatures(featureUpdates, options));

        /// <summary>Similar to the KafkaAdminClient API.</summary>
        public AsyncUnregisterControllerResult UnregisterController(int controllerId)
            => UnregisterController(controllerId, new UnregisterControllerOptions());

        /// <summary>Similar to the KafkaAdminClient API.</summary>
        public AsyncUnregisterControllerResult UnregisterController(int controllerId, UnregisterControllerOptions options)
            => AsyncUnregisterControllerResult.OfClient(_native.UnregisterController(controllerId, options ?? new UnregisterControllerOptions()));

        /// <summary>Similar to the KafkaAdminClient API.</summary>
        public AsyncFenceProducersResult FenceProducers(IReadOnlyCollection<string> transactionalIds)
            => FenceProducers(transactionalIds, new FenceProducersOptions());

        /// <summary>Similar to the KafkaAdminClient API.</summary>
        public AsyncFenceProducersResult FenceProducers(IReadOnlyCollection<string> transactionalIds, FenceProducersOptions options)
            => AsyncFenceProducersResult.OfClient(_native.FenceProducers(transactionalIds, options ?? new FenceProducersOptions()));

        /// <summary>Similar to the KafkaAdminClient API.</summary>
        public AsyncDescribeTransactionsResult DescribeTransactions(IReadOnlyCollection<string> transactionalIds)
            => DescribeTransactions(transactionalIds, new DescribeTransactionsOptions());

        /// <summary>Similar to the KafkaAdminClient API.</summary>
        public AsyncDescribeTransactionsResult DescribeTransactions(IReadOnlyCollection<string> transactionalIds, DescribeTransactionsOptions options)
            => AsyncDescribeTransactionsResult.OfClient(_native.DescribeTransactions(transactionalIds, options ?? new DescribeTransactionsOptions()));

        /// <summary>Similar to the KafkaAdminClient API.</summary>
        public AsyncDescribeProducersResult DescribeProducers(IReadOnlyCollection<TopicPartition> partitions)
            => DescribeProducers(partitions, new DescribeProducersOptions());

        /// <summary>Similar to the KafkaAdminClient API.</summary>
        public AsyncDescribeProducersResult DescribeProducers(IReadOnlyCollection<TopicPartition> partitions, DescribeProducersOptions options)
            => AsyncDescribeProducersResult.OfClient(_native.DescribeProducers(partitions, options ?? new DescribeProducersOptions()));

        /// <summary>Similar to the KafkaAdminClient API.</summary>
        public AsyncListTransactionsResult ListTransactions()
            => ListTransactions(new ListTransactionsOptions());

        /// <summary>Similar to the KafkaAdminClient API.</summary>
        public AsyncListTransactionsResult ListTransactions(ListTransactionsOptions options)
            => AsyncListTransactionsResult.OfClient(_native.ListTransactions(options ?? new ListTransactionsOptions()));

        /// <summary>Similar to the KafkaAdminClient API.</summary>
        public AsyncAbortTransactionResult AbortTransaction(AbortTransactionSpec spec)
            => AbortTransaction(spec, new AbortTransactionOptions());

        /// <summary>Similar to the KafkaAdminClient API.</summary>
        public AsyncAbortTransactionResult AbortTransaction(AbortTransactionSpec spec, AbortTransactionOptions options)
            => AsyncAbortTransactionResult.OfClient(_native.AbortTransaction(spec, options ?? new AbortTransactionOptions()));

        /// <summary>Similar to the KafkaAdminClient API.</summary>
        public AsyncTerminateTransactionResult ForceTerminateTransaction(string transactionalId)
            => ForceTerminateTransaction(transactionalId, new TerminateTransactionOptions());

        /// <summary>Similar to the KafkaAdminClient API.</summary>
        public AsyncTerminateTransactionResult ForceTerminateTransaction(string transactionalId, TerminateTransactionOptions options)
            => AsyncTerminateTransactionResult.OfClient(_native.ForceTerminateTransaction(transactionalId, options ?? new TerminateTransactionOptions()));

        /// <summary>Completes immediately. No external cluster changes.</summary>
        public Task Close(CancellationToken cancellationToken = default) => Task.CompletedTask;

        /// <summary>Completes immediately. No external cluster changes.</summary>
        public Task Close(TimeSpan timeout, CancellationToken cancellationToken = default) => Task.CompletedTask;

        /// <summary>Release resources of the underlying client.</summary>
        public void Dispose() => _native.Dispose();

        /// <summary>Release resources of the underlying client via the async pattern.</summary>
        public ValueTask DisposeAsync() => _native.DisposeAsync();

        /// <summary>Sets up a controller node for the cluster backing this Kafka client.</summary>
        public void Controller(Node controller) => _native.Controller(controller);

        /// <summary>Creates or updates a topic.</summary>
        public void AddTopic(bool @internal, string name, IReadOnlyList<TopicPartitionInfo> partitions, IReadOnlyDictionary<string, string> configs)
            => _native.AddTopic(@internal, name, partitions, configs);

        /// <summary>Marks a topic as being deleted.</summary>
        public void MarkTopicForDeletion(string name) => _native.MarkTopicForDeletion(name);

        /// <summary>Simulates timeouts on the given number of next requests.</summary>
        public void TimeoutNextRequest(int numberOfRequest) => _native.TimeoutNextRequest(numberOfRequest);

        /// <summary>Updates the beginning offsets of the mocked cluster.</summary>
        public void UpdateBeginningOffsets(IReadOnlyDictionary<TopicPartition, long> newOffsets) => _native.UpdateBeginningOffsets(newOffsets);

        /// <summary>Updates the end offsets of the mocked cluster.</summary>
        public void UpdateEndOffsets(IReadOnlyDictionary<TopicPartition, long> newOffsets) => _native.UpdateEndOffsets(newOffsets);

        /// <summary>Updates the committed consumer group offsets of the mocked cluster.</summary>
        public void UpdateConsumerGroupOffsets(IReadOnlyDictionary<TopicPartition, long> newOffsets)
            => _native.UpdateConsumerGroupOffsets(newOffsets);

        /// <summary>
        /// Sets the number of fetches remaining before the given topic becomes visible.
        /// </summary>
        public void SetFetchesRemainingUntilVisible(string topicName, int fetchesRemainingUntilVisible)
            => _native.SetFetchesRemainingUntilVisible(topicName, fetchesRemainingUntilVisible);

        /// <summary>
        /// The default log dirs.
        /// </summary>
        public static readonly IReadOnlyList<string> DEFAULT_LOG_DIRS = MockAdminClient.DEFAULT_LOG_DIRS;

        /// <summary>
        /// Builds mocked <see cref="AsyncMockAdminClient"/> instances.
        /// </summary>
        public sealed class Builder {
            /// <summary>
            /// Each fluent setter forwards straight to this core and returns the same Builder, so
            /// all configuration accumulates in one place. Calling a setter again hands the new
            /// value to the core, which then decides what it keeps. Build reads the core only when
            /// it is called. Each Build call starts a separate native mock, so building twice
            /// yields two independent client instances.
            /// </summary>
            private readonly MockAdminClientBuilderCore _core;

            /// <summary>
            /// Initializes a new <see cref="Builder"/> instance.
            /// </summary>
            public Builder() : this(MockAdminClientBuilderCore.New()) {}

            /// <summary>
            /// Create() supplies a core from MockAdminClientBuilderCore.Create(), while the public
            /// parameterless constructor uses MockAdminClientBuilderCore.New(). Both paths end up
            /// wrapping a core through this constructor, and it is kept internal so that outside
            /// callers cannot supply their own core.
            /// </summary>
            internal Builder(MockAdminClientBuilderCore core) { _core = core; }

            /// <summary>
            /// Set the cluster id.
            /// </summary>
            public Builder ClusterId(string clusterId) { _core.ClusterId(clusterId); return this; }

            /// <summary>
            /// Set the node set for the cluster.
            /// </summary>
            public Builder Brokers(IReadOnlyList<Node> brokers) { _core.Brokers(brokers); return this; }

            /// <summary>
            /// Generate the given number of brokers.
            /// </summary>
            public Builder NumBrokers(int numBrokers) { _core.NumBrokers(numBrokers); return this; }

            /// <summary>
            /// Set the broker which is acting as the controller by index.
            /// </summary>
            public Builder Controller(int index) { _core.Controller(index); return this; }

            /// <summary>
            /// Set the log directories of each broker.
            /// </summary>
            public Builder BrokerLogDirs(IReadOnlyList<IReadOnlyList<string>> brokerLogDirs) { _core.BrokerLogDirs(brokerLogDirs); return this; }

            /// <summary>
            /// Set the default replication factor.
            /// </summary>
            public Builder DefaultReplicationFactor(int defaultReplicationFactor) { _core.DefaultReplicationFactor(defaultReplicationFactor); return this; }

            /// <summary>
            /// Set whether the cluster is using the Raft controller quorum.
            /// </summary>
            public Builder UsingRaftController(bool usingRaftController) { _core.UsingRaftController(usingRaftController); return this; }

            /// <summary>
            /// Set the default number of partitions.
            /// </summary>
            public Builder DefaultPartitions(short numPartitions) { _core.DefaultPartitions(numPartitions); return this; }

            /// <summary>
            /// Override the enabled feature levels.
            /// </summary>
            public Builder FeatureLevels(IReadOnlyDictionary<string, short> featureLevels) { _core.FeatureLevels(featureLevels); return this; }

            /// <summary>
            /// Override the min supported feature levels.
            /// </summary>
            public Builder MinSupportedFeatureLevels(IReadOnlyDictionary<string, short> minSupportedFeatureLevels) { _core.MinSupportedFeatureLevels(minSupportedFeatureLevels); return this; }

            /// <summary>
            /// Override the max supported feature levels.
            /// </summary>
            public Builder MaxSupportedFeatureLevels(IReadOnlyDictionary<string, short> maxSupportedFeatureLevels) { _core.MaxSupportedFeatureLevels(maxSupportedFeatureLevels); return this; }

            /// <summary>
            /// Set server-side default group configs.
            /// </summary>
            public Builder DefaultGroupConfigs(IReadOnlyDictionary<string, string> defaultGroupConfigs) { _core.DefaultGroupConfigs(defaultGroupConfigs); return this; }

            /// <summary>
            /// Build the fully-configured <see cref="AsyncMockAdminClient"/>.
            /// </summary>
            public AsyncMockAdminClient Build() => new(NativeAdminClient.StartMock(_core.Build(), AdminFlavour.Async));
        }
    }
}
