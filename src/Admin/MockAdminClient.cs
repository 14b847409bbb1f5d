/*
 * Exposes a synchronous admin API over an emulated Kafka cluster held by a NativeAdminClient, plus
 * test hooks that change that cluster directly. An instance comes from either public constructor
 * or from the nested Builder, which collects settings in a MockAdminClientBuilderCore and hands
 * the built core to NativeAdminClient.StartMock with AdminFlavour.Sync. Most admin operations
 * substitute a fresh options object when given null, call the matching method on the shared native
 * client, and wrap its return value with the result type's OfClient factory. The mock controls at
 * the end forward to that same native client, and Dispose is the only member that reaches it
 * outside an operation.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Confluent.Kafka.Common;
using Confluent.Kafka.Common.Acl;
using Confluent.Kafka.Common.Config;
using Confluent.Kafka.Common.Quota;
using Confluent.Kafka.Common.Security.Auth;
using Confluent.Kafka.Consumer;
using Confluent.Kafka.Internal;
using Confluent.Kafka.Internal.Interop;

namespace Confluent.Kafka.Admin;

/// <summary>
/// A mock admin client intended for unit testing and integration testing
/// in which Kafka clusters may be emulated.
/// </summary>
public sealed class MockAdminClient : IAdmin, IDisposable
{
    /// <summary>
    /// The default cluster ID for the mock.
    /// </summary>
    public const string DEFAULT_CLUSTER_ID = "I4ZmrWqfT2e-upky_4fdPA";

    /// <summary>
    /// The default log directories for brokers.
    /// </summary>
    public static readonly IReadOnlyList<string> DEFAULT_LOG_DIRS =
        new ReadOnlyCollection<string>(new[] { "/tmp/kafka-logs" });

    /// <summary>
    /// The one native client behind every operation and mock control; it is set once by the private
    /// constructor and never replaced, so all calls on an instance act on the same emulated
    /// cluster.
    /// </summary>
    private readonly NativeAdminClient _native;

    /// <summary>
    /// Every way of building an instance ends here: both public constructors and Builder.Build
    /// start a native mock and pass it in, so no instance exists without a started native client.
    /// </summary>
    private MockAdminClient(NativeAdminClient native) => _native = native;

    /// <summary>
    /// Create a <see cref="MockAdminClient"/> using the default mock cluster.
    /// </summary>
    public MockAdminClient()
        : this(NativeAdminClient.StartMock(MockAdminClientBuilderCore.NewMock(), AdminFlavour.Sync))
    {
    }

    /// <summary>
    /// Create a <see cref="MockAdminClient"/> given a list of brokers and a controller.
    /// </summary>
    public MockAdminClient(IReadOnlyList<Node> brokers, Node controller)
        : this(NativeAdminClient.StartMock(MockAdminClientBuilderCore.NewMock(brokers, controller), AdminFlavour.Sync))
    {
    }

    /// <summary>
    /// A builder that allows more control over the created <see cref="MockAdminClient"/>.
    /// </summary>
    public static Builder Create() => new(MockAdminClientBuilderCore.Create());

    /// <summary>
    /// The mutable builder for <see cref="MockAdminClient"/>.
    /// </summary>
    public sealed class Builder
    {
        /// <summary>
        /// Holds every setting; each setter below mutates this core in place and Build reads it, so
        /// all calls on one Builder share one core.
        /// </summary>
        private readonly MockAdminClientBuilderCore _core;

        /// <summary>
        /// Create an instance of <see cref="Builder"/> using default broker/controller configuration.
        /// </summary>
        public Builder() : this(MockAdminClientBuilderCore.New())
        {
        }

        /// <summary>
        /// Used by MockAdminClient.Create with a core from MockAdminClientBuilderCore.Create, while
        /// the public parameterless constructor starts instead from MockAdminClientBuilderCore.New.
        /// </summary>
        internal Builder(MockAdminClientBuilderCore core) => _core = core;

        /// <summary>
        /// Configure the cluster cluster ID.
        /// </summary>
        /// <param name="clusterId">The cluster id to use for testing, or <c>null</c> to use default.</param>
        /// <returns>The same builder instance.</returns>
        public Builder ClusterId(string? clusterId)
        {
            // A null id reaches the core unchanged; returning this lets calls chain, for example
            // Create().ClusterId(id).NumBrokers(3).Build().
            _core.ClusterId(clusterId);
            return this;
        }

        /// <summary>
        /// Configure the cluster brokers.
        /// </summary>
        /// <param name="brokers">The set of brokers to use for testing.</param>
        /// <returns>The same builder instance.</returns>
        public Builder Brokers(IReadOnlyList<Node>? brokers)
        {
            // A null list is forwarded as is; this method does not check the list against
            // NumBrokers or Controller, which feed the same core.
            _core.Brokers(brokers);
            return this;
        }

        /// <summary>
        /// Configure the total number of brokers to use for testing.
        /// </summary>
        /// <param name="numBrokers">The number of brokers to use for testing.</param>
        /// <returns>The same builder instance.</returns>
        public Builder NumBrokers(int numBrokers)
        {
            // No range check happens here; the count goes to the core unchanged, for example 3 for
            // a three-broker cluster.
            _core.NumBrokers(numBrokers);
            return this;
        }

        /// <summary>
        /// Configure the cluster controller broker.
        /// </summary>
        /// <param name="index">The broker index to use as controller.</param>
        /// <returns>The same builder instance.</returns>
        public Builder Controller(int index)
        {
            // The index is forwarded without being checked here against the broker list or the
            // broker count.
            _core.Controller(index);
            return this;
        }

        /// <summary>
        /// Configure the log directories used by brokers.
        /// </summary>
        /// <param name="brokerLogDirs">The log directories for each broker, or <c>null</c> to use default.</param>
        /// <returns>The same builder instance.</returns>
        public Builder BrokerLogDirs(IReadOnlyList<IReadOnlyList<string>>? brokerLogDirs)
        {
            // The outer list is meant to hold one inner list per broker; this method neither
            // checks that shape nor replaces null, leaving both to the core.
            _core.BrokerLogDirs(brokerLogDirs);
            return this;
        }

        /// <summary>
        /// Configure the default replication factor for the mock cluster.
        /// </summary>
        /// <param name="defaultReplicationFactor">The default replication factor.</param>
        /// <returns>The same builder instance.</returns>
        public Builder DefaultReplicationFactor(int defaultReplicationFactor)
        {
            // Forwarded as given; this method does not compare the factor with the number of
            // brokers.
            _core.DefaultReplicationFactor(defaultReplicationFactor);
            return this;
        }

        /// <summary>
        /// Configure whether the mock cluster uses a raft controller.
        /// </summary>
        /// <param name="usingRaftController">Whether the cluster is using a raft controller.</param>
        /// <returns>The same builder instance.</returns>
        public Builder UsingRaftController(bool usingRaftController)
        {
            // The flag is stored in the core only; nothing in this class reads it back.
            _core.UsingRaftController(usingRaftController);
            return this;
        }

        /// <summary>
        /// Configure the default number of partitions for new topics created by the mock.
        /// </summary>
        /// <param name="numPartitions">The default number of partitions.</param>
        /// <returns>The same builder instance.</returns>
        public Builder DefaultPartitions(short numPartitions)
        {
            // Takes a short, unlike the int count in NumBrokers, and forwards it without a range
            // check.
            _core.DefaultPartitions(numPartitions);
            return this;
        }

        /// <summary>
        /// Configure the map of supported features and their levels.
        /// </summary>
        /// <param name="featureLevels">Feature names to their supported levels.</param>
        /// <returns>The same builder instance.</returns>
        public Builder FeatureLevels(IReadOnlyDictionary<string, short> featureLevels)
        {
            // The dictionary is handed to the core without being copied by this method.
            _core.FeatureLevels(featureLevels);
            return this;
        }

        /// <summary>
        /// Configure the map of minimum supported feature levels for KRaft.
        /// </summary>
        /// <param name="minSupportedFeatureLevels">Feature names to their minimum supported levels.</param>
        /// <returns>The same builder instance.</returns>
        public Builder MinSupportedFeatureLevels(IReadOnlyDictionary<string, short> minSupportedFeatureLevels)
        {
            // As with FeatureLevels, the dictionary reference goes to the core without being
            // copied here.
            _core.MinSupportedFeatureLevels(minSupportedFeatureLevels);
            return this;
        }

        /// <summary>
        /// Configure the map of maximum supported feature levels for KRaft.
        /// </summary>
        /// <param name="maxSupportedFeatureLevels">Feature names to their maximum supported levels.</param>
        /// <returns>The same builder instance.</returns>
        public Builder MaxSupportedFeatureLevels(IReadOnlyDictionary<string, short> maxSupportedFeatureLevels)
        {
            // Paired with MinSupportedFeatureLevels; this method does not check that each maximum
            // is at least its minimum.
            _core.MaxSupportedFeatureLevels(maxSupportedFeatureLevels);
            return this;
        }

        /// <summary>
        /// Configure the map of group configs to their values.
        /// </summary>
        /// <param name="defaultGroupConfigs">Group config names to their default values.</param>
        /// <returns>The same builder instance.</returns>
        public Builder DefaultGroupConfigs(IReadOnlyDictionary<string, string> defaultGroupConfigs)
        {
            // Config names map to default values as strings; the dictionary reaches the core
            // without a copy being made here.
            _core.DefaultGroupConfigs(defaultGroupConfigs);
            return this;
        }

        /// <summary>
        /// Build a new immutable <see cref="MockAdminClient"/> instance.
        /// </summary>
        public MockAdminClient Build() =>
            new(NativeAdminClient.StartMock(_core.Build(), AdminFlavour.Sync));
    }

    // ---- IAdmin members ---------------------------------------------------

    public CreateTopicsResult CreateTopics(IReadOnlyCollection<NewTopic> newTopics) =>
        CreateTopics(newTopics, new CreateTopicsOptions());

    /// <summary>
    /// Pattern shared by the paired overloads below: the short form passes a new default options
    /// object, and the full form replaces a null options with a new one, so the native call here
    /// always gets a non-null options. The native return value is then wrapped by
    /// CreateTopicsResult.OfClient.
    /// </summary>
    public CreateTopicsResult CreateTopics(IReadOnlyCollection<NewTopic> newTopics, CreateTopicsOptions? options) =>
        CreateTopicsResult.OfClient(_native.CreateTopics(newTopics, options ?? new CreateTopicsOptions()));

    /// <summary>
    /// Resolves to the TopicCollection overload, which checks topic ids before deleting.
    /// </summary>
    public DeleteTopicsResult DeleteTopics(TopicCollection topics) =>
        DeleteTopics(topics, new DeleteTopicsOptions());

    /// <summary>
    /// CheckTopicIds runs first and its return value, not topics itself, goes to the native delete,
    /// so anything it throws on stops the call before the native DeleteTopics.
    /// </summary>
    public DeleteTopicsResult DeleteTopics(TopicCollection topics, DeleteTopicsOptions? options) =>
        DeleteTopicsResult.OfClient(_native.DeleteTopics(_native.CheckTopicIds(topics), options ?? new DeleteTopicsOptions()));

    /// <summary>
    /// Resolves to the IReadOnlyCollection&lt;string&gt; overload, which skips CheckTopicIds.
    /// </summary>
    public DeleteTopicsResult DeleteTopics(IReadOnlyCollection<string> topics) =>
        DeleteTopics(topics, new DeleteTopicsOptions());

    /// <summary>
    /// A null topics throws ArgumentNullException here, before options is looked at or the native
    /// client is called.
    /// </summary>
    public DeleteTopicsResult DeleteTopics(IReadOnlyCollection<string> topics, DeleteTopicsOptions? options) =>
        DeleteTopicsResult.OfClient(_native.DeleteTopics(topics ?? throw new ArgumentNullException(nameof(topics)), options ?? new DeleteTopicsOptions()));

    /// <summary>
    /// Resolves to the TopicCollection overload, which runs CheckTopicIds.
    /// </summary>
    public DescribeTopicsResult DescribeTopics(TopicCollection topics) =>
        DescribeTopics(topics, new DescribeTopicsOptions());

    /// <summary>
    /// Same order as DeleteTopics: ids are checked first, and the checked collection is what the
    /// native describe receives.
    /// </summary>
    public DescribeTopicsResult DescribeTopics(TopicCollection topics, DescribeTopicsOptions? options) =>
        DescribeTopicsResult.OfClient(_native.DescribeTopics(_native.CheckTopicIds(topics), options ?? new DescribeTopicsOptions()));

    /// <summary>
    /// Resolves to the name-based overload, which needs no id check.
    /// </summary>
    public DescribeTopicsResult DescribeTopics(IReadOnlyCollection<string> topicNames) =>
        DescribeTopics(topicNames, new DescribeTopicsOptions());

    /// <summary>
    /// A null topicNames throws ArgumentNullException before the native call.
    /// </summary>
    public DescribeTopicsResult DescribeTopics(IReadOnlyCollection<string> topicNames, DescribeTopicsOptions? options) =>
        DescribeTopicsResult.OfClient(_native.DescribeTopics(topicNames ?? throw new ArgumentNullException(nameof(topicNames)), options ?? new DescribeTopicsOptions()));

    public ListTopicsResult ListTopics() =>
        ListTopics(new ListTopicsOptions());

    /// <summary>
    /// The only operation here built from a constructor instead of an OfClient factory.
    /// </summary>
    public ListTopicsResult ListTopics(ListTopicsOptions? options)
    {
        // The native call returns a pair, the topic map and a handle, which deconstruction splits.
        var (topics, handle) = _native.ListTopics(options ?? new ListTopicsOptions());
        // The map is wrapped by SyncAdminFutures.Of into the form ListTopicsResult takes, and the
        // handle is passed alongside it unchanged.
        return new ListTopicsResult(
            SyncAdminFutures.Of<IReadOnlyDictionary<string, TopicListing>>(topics),
            handle);
    }

    public CreatePartitionsResult CreatePartitions(IReadOnlyDictionary<string, NewPartitions> newPartitions) =>
        CreatePartitions(newPartitions, new CreatePartitionsOptions());

    /// <summary>
    /// newPartitions is forwarded without a null check, as are the collections in most overloads
    /// below.
    /// </summary>
    public CreatePartitionsResult CreatePartitions(IReadOnlyDictionary<string, NewPartitions> newPartitions, CreatePartitionsOptions? options) =>
        CreatePartitionsResult.OfClient(_native.CreatePartitions(newPartitions, options ?? new CreatePartitionsOptions()));

    public DeleteRecordsResult DeleteRecords(IReadOnlyDictionary<TopicPartition, RecordsToDelete> recordsToDelete) =>
        DeleteRecords(recordsToDelete, new DeleteRecordsOptions());

    /// <summary>
    /// The map from partition to RecordsToDelete reaches the native client as given.
    /// </summary>
    public DeleteRecordsResult DeleteRecords(IReadOnlyDictionary<TopicPartition, RecordsToDelete> recordsToDelete, DeleteRecordsOptions? options) =>
        DeleteRecordsResult.OfClient(_native.DeleteRecords(recordsToDelete, options ?? new DeleteRecordsOptions()));

    public DescribeClusterResult DescribeCluster() =>
        DescribeCluster(new DescribeClusterOptions());

    /// <summary>
    /// Takes no arguments besides options, so the native client answers from its own cluster state.
    /// </summary>
    public DescribeClusterResult DescribeCluster(DescribeClusterOptions? options) =>
        DescribeClusterResult.OfClient(_native.DescribeCluster(options ?? new DescribeClusterOptions()));

    /// <summary>
    /// Passes an empty array of resource types instead of null; Array.Empty returns a shared
    /// instance, so no array is allocated on each call.
    /// </summary>
    public ListConfigResourcesResult ListConfigResources() =>
        ListConfigResources(Array.Empty<ConfigResourceType>(), new ListConfigResourcesOptions());

    /// <summary>
    /// Unlike the topic-name overloads, configResourceTypes is not checked for null before the
    /// native call.
    /// </summary>
    public ListConfigResourcesResult ListConfigResources(IReadOnlyCollection<ConfigResourceType> configResourceTypes, ListConfigResourcesOptions? options) =>
        ListConfigResourcesResult.OfClient(_native.ListConfigResources(configResourceTypes, options ?? new ListConfigResourcesOptions()));

    public DescribeConfigsResult DescribeConfigs(IReadOnlyCollection<ConfigResource> resources) =>
        DescribeConfigs(resources, new DescribeConfigsOptions());

    /// <summary>
    /// Each ConfigResource in resources is passed to the native client without filtering.
    /// </summary>
    public DescribeConfigsResult DescribeConfigs(IReadOnlyCollection<ConfigResource> resources, DescribeConfigsOptions? options) =>
        DescribeConfigsResult.OfClient(_native.DescribeConfigs(resources, options ?? new DescribeConfigsOptions()));

    public AlterConfigsResult IncrementalAlterConfigs(IReadOnlyDictionary<ConfigResource, IReadOnlyCollection<AlterConfigOp>> configs) =>
        IncrementalAlterConfigs(configs, new AlterConfigsOptions());

    /// <summary>
    /// Each resource maps to a collection of AlterConfigOp; the nested map is forwarded as given.
    /// </summary>
    public AlterConfigsResult IncrementalAlterConfigs(IReadOnlyDictionary<ConfigResource, IReadOnlyCollection<AlterConfigOp>> configs, AlterConfigsOptions? options) =>
        AlterConfigsResult.OfClient(_native.IncrementalAlterConfigs(configs, options ?? new AlterConfigsOptions()));

    public DescribeLogDirsResult DescribeLogDirs(IReadOnlyCollection<int> brokers) =>
        DescribeLogDirs(brokers, new DescribeLogDirsOptions());

    /// <summary>
    /// brokers holds broker ids as ints and is forwarded unchanged.
    /// </summary>
    public DescribeLogDirsResult DescribeLogDirs(IReadOnlyCollection<int> brokers, DescribeLogDirsOptions? options) =>
        DescribeLogDirsResult.OfClient(_native.DescribeLogDirs(brokers, options ?? new DescribeLogDirsOptions()));

    public AlterReplicaLogDirsResult AlterReplicaLogDirs(IReadOnlyDictionary<TopicPartitionReplica, string> replicaAssignment) =>
        AlterReplicaLogDirs(replicaAssignment, new AlterReplicaLogDirsOptions());

    /// <summary>
    /// Maps each replica to a log directory path string; the map goes to the native client as
    /// given.
    /// </summary>
    public AlterReplicaLogDirsResult AlterReplicaLogDirs(IReadOnlyDictionary<TopicPartitionReplica, string> replicaAssignment, AlterReplicaLogDirsOptions? options) =>
        AlterReplicaLogDirsResult.OfClient(_native.AlterReplicaLogDirs(replicaAssignment, options ?? new AlterReplicaLogDirsOptions()));

    public DescribeReplicaLogDirsResult DescribeReplicaLogDirs(IReadOnlyCollection<TopicPartitionReplica> replicas) =>
        DescribeReplicaLogDirs(replicas, new DescribeReplicaLogDirsOptions());

    /// <summary>
    /// The replica collection is forwarded unchanged and the native return value is wrapped by
    /// OfClient.
    /// </summary>
    public DescribeReplicaLogDirsResult DescribeReplicaLogDirs(IReadOnlyCollection<TopicPartitionReplica> replicas, DescribeReplicaLogDirsOptions? options) =>
        DescribeReplicaLogDirsResult.OfClient(_native.DescribeReplicaLogDirs(replicas, options ?? new DescribeReplicaLogDirsOptions()));

    /// <summary>
    /// partitions is nullable and goes through unchanged in both overloads.
    /// </summary>
    public ElectLeadersResult ElectLeaders(ElectionType electionType, IReadOnlyCollection<TopicPartition>? partitions) =>
        ElectLeaders(electionType, partitions, new ElectLeadersOptions());

    /// <summary>
    /// Only options gets a default; electionType and partitions, null or not, reach the native
    /// client as given.
    /// </summary>
    public ElectLeadersResult ElectLeaders(ElectionType electionType, IReadOnlyCollection<TopicPartition>? partitions, ElectLeadersOptions? options) =>
        ElectLeadersResult.OfClient(_native.ElectLeaders(electionType, partitions, options ?? new ElectLeadersOptions()));

    public AlterPartitionReassignmentsResult AlterPartitionReassignments(IReadOnlyDictionary<TopicPartition, NewPartitionReassignment> reassignments) =>
        AlterPartitionReassignments(reassignments, new AlterPartitionReassignmentsOptions());

    /// <summary>
    /// The reassignment map is forwarded as given and wrapped by OfClient.
    /// </summary>
    public AlterPartitionReassignmentsResult AlterPartitionReassignments(IReadOnlyDictionary<TopicPartition, NewPartitionReassignment> reassignments, AlterPartitionReassignmentsOptions? options) =>
        AlterPartitionReassignmentsResult.OfClient(_native.AlterPartitionReassignments(reassignments, options ?? new AlterPartitionReassignmentsOptions()));

    public AlterConsumerGroupOffsetsResult AlterConsumerGroupOffsets(string groupId, IReadOnlyDictionary<TopicPartition, OffsetAndMetadata> offsets) =>
        AlterConsumerGroupOffsets(groupId, offsets, new AlterConsumerGroupOffsetsOptions());

    /// <summary>
    /// groupId is not checked for null before the native call.
    /// </summary>
    public AlterConsumerGroupOffsetsResult AlterConsumerGroupOffsets(string groupId, IReadOnlyDictionary<TopicPartition, OffsetAndMetadata> offsets, AlterConsumerGroupOffsetsOptions? options) =>
        AlterConsumerGroupOffsetsResult.OfClient(_native.AlterConsumerGroupOffsets(groupId, offsets, options ?? new AlterConsumerGroupOffsetsOptions()));

    public DeleteConsumerGroupOffsetsResult DeleteConsumerGroupOffsets(string groupId, IReadOnlyCollection<TopicPartition> partitions) =>
        DeleteConsumerGroupOffsets(groupId, partitions, new DeleteConsumerGroupOffsetsOptions());

    /// <summary>
    /// groupId and partitions both reach the native client without checks.
    /// </summary>
    public DeleteConsumerGroupOffsetsResult DeleteConsumerGroupOffsets(string groupId, IReadOnlyCollection<TopicPartition> partitions, DeleteConsumerGroupOffsetsOptions? options) =>
        DeleteConsumerGroupOffsetsResult.OfClient(_native.DeleteConsumerGroupOffsets(groupId, partitions, options ?? new DeleteConsumerGroupOffsetsOptions()));

    /// <summary>
    /// Resolves to the options-only overload, because the argument's static type is
    /// ListPartitionReassignmentsOptions, so partitions ends up null.
    /// </summary>
    public ListPartitionReassignmentsResult ListPartitionReassignments() =>
        ListPartitionReassignments(new ListPartitionReassignmentsOptions());

    /// <summary>
    /// A null partitions here reaches the native client as null, the same value the options-only
    /// overload supplies.
    /// </summary>
    public ListPartitionReassignmentsResult ListPartitionReassignments(IReadOnlyCollection<TopicPartition>? partitions) =>
        ListPartitionReassignments(partitions, new ListPartitionReassignmentsOptions());

    public ListPartitionReassignmentsResult ListPartitionReassignments(IReadOnlyCollection<TopicPartition>? partitions, ListPartitionReassignmentsOptions? options) =>
        ListPartitionReassignmentsResult.OfClient(_native.ListPartitionReassignments(partitions, options ?? new ListPartitionReassignmentsOptions()));

    /// <summary>
    /// Passes null partitions explicitly to the native call.
    /// </summary>
    public ListPartitionReassignmentsResult ListPartitionReassignments(ListPartitionReassignmentsOptions? options) =>
        ListPartitionReassignmentsResult.OfClient(_native.ListPartitionReassignments(null, options ?? new ListPartitionReassignmentsOptions()));

    public ListOffsetsResult ListOffsets(IReadOnlyDictionary<TopicPartition, OffsetSpec> topicPartitionOffsets) =>
        ListOffsets(topicPartitionOffsets, new ListOffsetsOptions());

    /// <summary>
    /// Each partition maps to an OffsetSpec; the map goes to the native client as given.
    /// </summary>
    public ListOffsetsResult ListOffsets(IReadOnlyDictionary<TopicPartition, OffsetSpec> topicPartitionOffsets, ListOffsetsOptions? options) =>
        ListOffsetsResult.OfClient(_native.ListOffsets(topicPartitionOffsets, options ?? new ListOffsetsOptions()));

    public ListGroupsResult ListGroups() =>
        ListGroups(new ListGroupsOptions());

    /// <summary>
    /// Takes only options, so the groups listed come from the native client's own state.
    /// </summary>
    public ListGroupsResult ListGroups(ListGroupsOptions? options) =>
        ListGroupsResult.OfClient(_native.ListGroups(options ?? new ListGroupsOptions()));

    public DescribeConsumerGroupsResult DescribeConsumerGroups(IReadOnlyCollection<string> groupIds) =>
        DescribeConsumerGroups(groupIds, new DescribeConsumerGroupsOptions());

    /// <summary>
    /// groupIds is forwarded without a null check.
    /// </summary>
    public DescribeConsumerGroupsResult DescribeConsumerGroups(IReadOnlyCollection<string> groupIds, DescribeConsumerGroupsOptions? options) =>
        DescribeConsumerGroupsResult.OfClient(_native.DescribeConsumerGroups(groupIds, options ?? new DescribeConsumerGroupsOptions()));

    public DescribeClassicGroupsResult DescribeClassicGroups(IReadOnlyCollection<string> groupIds) =>
        DescribeClassicGroups(groupIds, new DescribeClassicGroupsOptions());

    /// <summary>
    /// Same shape as DescribeConsumerGroups but wrapped by DescribeClassicGroupsResult.OfClient.
    /// </summary>
    public DescribeClassicGroupsResult DescribeClassicGroups(IReadOnlyCollection<string> groupIds, DescribeClassicGroupsOptions? options) =>
        DescribeClassicGroupsResult.OfClient(_native.DescribeClassicGroups(groupIds, options ?? new DescribeClassicGroupsOptions()));

    public ListConsumerGroupOffsetsResult ListConsumerGroupOffsets(string groupId) =>
        ListConsumerGroupOffsets(groupId, new ListConsumerGroupOffsetsOptions());

    /// <summary>
    /// Single-group form; the native overload taking a string groupId is chosen.
    /// </summary>
    public ListConsumerGroupOffsetsResult ListConsumerGroupOffsets(string groupId, ListConsumerGroupOffsetsOptions? options) =>
        ListConsumerGroupOffsetsResult.OfClient(_native.ListConsumerGroupOffsets(groupId, options ?? new ListConsumerGroupOffsetsOptions()));

    public ListConsumerGroupOffsetsResult ListConsumerGroupOffsets(IReadOnlyDictionary<string, ListConsumerGroupOffsetsSpec> groupSpecs) =>
        ListConsumerGroupOffsets(groupSpecs, new ListConsumerGroupOffsetsOptions());

    /// <summary>
    /// Multi-group form; the native overload taking the spec dictionary is chosen, and both forms
    /// wrap with the same OfClient.
    /// </summary>
    public ListConsumerGroupOffsetsResult ListConsumerGroupOffsets(IReadOnlyDictionary<string, ListConsumerGroupOffsetsSpec> groupSpecs, ListConsumerGroupOffsetsOptions? options) =>
        ListConsumerGroupOffsetsResult.OfClient(_native.ListConsumerGroupOffsets(groupSpecs, options ?? new ListConsumerGroupOffsetsOptions()));

    public DeleteConsumerGroupsResult DeleteConsumerGroups(IReadOnlyCollection<string> groupIds) =>
        DeleteConsumerGroups(groupIds, new DeleteConsumerGroupsOptions());

    /// <summary>
    /// groupIds reaches the native client without a null check.
    /// </summary>
    public DeleteConsumerGroupsResult DeleteConsumerGroups(IReadOnlyCollection<string> groupIds, DeleteConsumerGroupsOptions? options) =>
        DeleteConsumerGroupsResult.OfClient(_native.DeleteConsumerGroups(groupIds, options ?? new DeleteConsumerGroupsOptions()));

    /// <summary>
    /// No defaulting overload exists for this operation: options is required, gets no null
    /// replacement, and goes both to the native call and, as a second argument, to
    /// RemoveMembersFromConsumerGroupResult.OfClient.
    /// </summary>
    public RemoveMembersFromConsumerGroupResult RemoveMembersFromConsumerGroup(string groupId, RemoveMembersFromConsumerGroupOptions options) =>
        RemoveMembersFromConsumerGroupResult.OfClient(_native.RemoveMembersFromConsumerGroup(groupId, options), options);

    public CreateAclsResult CreateAcls(IReadOnlyCollection<AclBinding> acls) =>
        CreateAcls(acls, new CreateAclsOptions());

    /// <summary>
    /// The ACL bindings are forwarded as given.
    /// </summary>
    public CreateAclsResult CreateAcls(IReadOnlyCollection<AclBinding> acls, CreateAclsOptions? options) =>
        CreateAclsResult.OfClient(_native.CreateAcls(acls, options ?? new CreateAclsOptions()));

    public DeleteAclsResult DeleteAcls(IReadOnlyCollection<AclBindingFilter> filters) =>
        DeleteAcls(filters, new DeleteAclsOptions());

    /// <summary>
    /// The filters are forwarded as given and the native return value is wrapped by OfClient.
    /// </summary>
    public DeleteAclsResult DeleteAcls(IReadOnlyCollection<AclBindingFilter> filters, DeleteAclsOptions? options) =>
        DeleteAclsResult.OfClient(_native.DeleteAcls(filters, options ?? new DeleteAclsOptions()));

    public DescribeAclsResult DescribeAcls(AclBindingFilter filter) =>
        DescribeAcls(filter, new DescribeAclsOptions());

    /// <summary>
    /// A single filter, not a collection, is passed to the native client.
    /// </summary>
    public DescribeAclsResult DescribeAcls(AclBindingFilter filter, DescribeAclsOptions? options) =>
        DescribeAclsResult.OfClient(_native.DescribeAcls(filter, options ?? new DescribeAclsOptions()));

    public DescribeClientQuotasResult DescribeClientQuotas(ClientQuotaFilter filter) =>
        DescribeClientQuotas(filter, new DescribeClientQuotasOptions());

    /// <summary>
    /// The quota filter reaches the native client as given.
    /// </summary>
    public DescribeClientQuotasResult DescribeClientQuotas(ClientQuotaFilter filter, DescribeClientQuotasOptions? options) =>
        DescribeClientQuotasResult.OfClient(_native.DescribeClientQuotas(filter, options ?? new DescribeClientQuotasOptions()));

    public AlterClientQuotasResult AlterClientQuotas(IReadOnlyCollection<ClientQuotaAlteration> entries) =>
        AlterClientQuotas(entries, new AlterClientQuotasOptions());

    /// <summary>
    /// The alteration entries reach the native client as given.
    /// </summary>
    public AlterClientQuotasResult AlterClientQuotas(IReadOnlyCollection<ClientQuotaAlteration> entries, AlterClientQuotasOptions? options) =>
        AlterClientQuotasResult.OfClient(_native.AlterClientQuotas(entries, options ?? new AlterClientQuotasOptions()));

    /// <summary>
    /// Passes null users, the same value the nullable users overload accepts.
    /// </summary>
    public DescribeUserScramCredentialsResult DescribeUserScramCredentials() =>
        DescribeUserScramCredentials(null, new DescribeUserScramCredentialsOptions());

    public DescribeUserScramCredentialsResult DescribeUserScramCredentials(IReadOnlyList<string>? users) =>
        DescribeUserScramCredentials(users, new DescribeUserScramCredentialsOptions());

    /// <summary>
    /// Only options gets a default here; users may stay null on its way to the native client.
    /// </summary>
    public DescribeUserScramCredentialsResult DescribeUserScramCredentials(IReadOnlyList<string>? users, DescribeUserScramCredentialsOptions? options) =>
        DescribeUserScramCredentialsResult.OfClient(_native.DescribeUserScramCredentials(users, options ?? new DescribeUserScramCredentialsOptions()));

    public AlterUserScramCredentialsResult AlterUserScramCredentials(IReadOnlyList<UserScramCredentialAlteration> alterations) =>
        AlterUserScramCredentials(alterations, new AlterUserScramCredentialsOptions());

    /// <summary>
    /// The alteration list is forwarded as given.
    /// </summary>
    public AlterUserScramCredentialsResult AlterUserScramCredentials(IReadOnlyList<UserScramCredentialAlteration> alterations, AlterUserScramCredentialsOptions? options) =>
        AlterUserScramCredentialsResult.OfClient(_native.AlterUserScramCredentials(alterations, options ?? new AlterUserScramCredentialsOptions()));

    /// <summary>
    /// The short form passes a new options object, whose renewer list the check below then
    /// inspects.
    /// </summary>
    public CreateDelegationTokenResult CreateDelegationToken() =>
        CreateDelegationToken(new CreateDelegationTokenOptions());

    public CreateDelegationTokenResult CreateDelegationToken(CreateDelegationTokenOptions? options)
    {
        // A null options makes the null-conditional call yield null, so the emptiness check below
        // is skipped.
        IReadOnlyList<KafkaPrincipal>? renewers = options?.Renewers();
        // Only a non-null but empty renewer list throws. For example, zero renewers throws
        // IndexOutOfBoundsException with the fixed message before any native call, while one
        // renewer, or a null list, goes on to the native call.
        if (renewers is not null && renewers.Count == 0)
            throw new IndexOutOfBoundsException("Index: 0, Size: 0");
        // options goes to the native call as given, without the fallback most other operations
        // apply.
        return CreateDelegationTokenResult.OfClient(_native.CreateDelegationToken(options));
    }

    public RenewDelegationTokenResult RenewDelegationToken(byte[] hmac) =>
        RenewDelegationToken(hmac, new RenewDelegationTokenOptions());

    /// <summary>
    /// hmac is forwarded without a null check, and options is passed as given with no default
    /// substituted.
    /// </summary>
    public RenewDelegationTokenResult RenewDelegationToken(byte[] hmac, RenewDelegationTokenOptions? options) =>
        RenewDelegationTokenResult.OfClient(_native.RenewDelegationToken(hmac, options));

    public ExpireDelegationTokenResult ExpireDelegationToken(byte[] hmac) =>
        ExpireDelegationToken(hmac, new ExpireDelegationTokenOptions());

    /// <summary>
    /// Like RenewDelegationToken, hmac and options both reach the native client as given.
    /// </summary>
    public ExpireDelegationTokenResult ExpireDelegationToken(byte[] hmac, ExpireDelegationTokenOptions? options) =>
        ExpireDelegationTokenResult.OfClient(_native.ExpireDelegationToken(hmac, options));

    public DescribeDelegationTokenResult DescribeDelegationToken() =>
        DescribeDelegationToken(new DescribeDelegationTokenOptions());

    /// <summary>
    /// options is forwarded as given; the short overload always supplies a new one.
    /// </summary>
    public DescribeDelegationTokenResult DescribeDelegationToken(DescribeDelegationTokenOptions? options) =>
        DescribeDelegationTokenResult.OfClient(_native.DescribeDelegationToken(options));

    public DescribeFeaturesResult DescribeFeatures() =>
        DescribeFeatures(new DescribeFeaturesOptions());

    /// <summary>
    /// options falls back to a new DescribeFeaturesOptions when null.
    /// </summary>
    public DescribeFeaturesResult DescribeFeatures(DescribeFeaturesOptions? options) =>
        DescribeFeaturesResult.OfClient(_native.DescribeFeatures(options ?? new DescribeFeaturesOptions()));

    public UpdateFeaturesResult UpdateFeatures(IReadOnlyDictionary<string, FeatureUpdate> featureUpdates) =>
        UpdateFeatures(featureUpdates, new UpdateFeaturesOptions());

    /// <summary>
    /// Unlike DescribeFeatures, options is passed as given without a default substituted.
    /// </summary>
    public UpdateFeaturesResult UpdateFeatures(IReadOnlyDictionary<string, FeatureUpdate> featureUpdates, UpdateFeaturesOptions? options) =>
        UpdateFeaturesResult.OfClient(_native.UpdateFeatures(featureUpdates, options));

    public UnregisterControllerResult UnregisterController(int controllerId) =>
        UnregisterController(controllerId, new UnregisterControllerOptions());

    /// <summary>
    /// controllerId is forwarded without a range check.
    /// </summary>
    public UnregisterControllerResult UnregisterController(int controllerId, UnregisterControllerOptions? options) =>
        UnregisterControllerResult.OfClient(_native.UnregisterController(controllerId, options ?? new UnregisterControllerOptions()));

    public FenceProducersResult FenceProducers(IReadOnlyCollection<string> transactionalIds) =>
        FenceProducers(transactionalIds, new FenceProducersOptions());

    /// <summary>
    /// The transactional ids are forwarded as given.
    /// </summary>
    public FenceProducersResult FenceProducers(IReadOnlyCollection<string> transactionalIds, FenceProducersOptions? options) =>
        FenceProducersResult.OfClient(_native.FenceProducers(transactionalIds, options ?? new FenceProducersOptions()));

    public DescribeTransactionsResult DescribeTransactions(IReadOnlyCollection<string> transactionalIds) =>
        DescribeTransactions(transactionalIds, new DescribeTransactionsOptions());

    /// <summary>
    /// The transactional ids reach the native client as given and the return value is wrapped by
    /// OfClient.
    /// </summary>
    public DescribeTransactionsResult DescribeTransactions(IReadOnlyCollection<string> transactionalIds, DescribeTransactionsOptions? options) =>
        DescribeTransactionsResult.OfClient(_native.DescribeTransactions(transactionalIds, options ?? new DescribeTransactionsOptions()));

    public DescribeProducersResult DescribeProducers(IReadOnlyCollection<TopicPartition> partitions) =>
        DescribeProducers(partitions, new DescribeProducersOptions());

    /// <summary>
    /// The partition collection is forwarded without a null check.
    /// </summary>
    public DescribeProducersResult DescribeProducers(IReadOnlyCollection<TopicPartition> partitions, DescribeProducersOptions? options) =>
        DescribeProducersResult.OfClient(_native.DescribeProducers(partitions, options ?? new DescribeProducersOptions()));

    public ListTransactionsResult ListTransactions() =>
        ListTransactions(new ListTransactionsOptions());

    /// <summary>
    /// Takes only options, so the transactions listed come from the native client's own state.
    /// </summary>
    public ListTransactionsResult ListTransactions(ListTransactionsOptions? options) =>
        ListTransactionsResult.OfClient(_native.ListTransactions(options ?? new ListTransactionsOptions()));

    public AbortTransactionResult AbortTransaction(AbortTransactionSpec spec) =>
        AbortTransaction(spec, new AbortTransactionOptions());

    /// <summary>
    /// The spec is forwarded as given.
    /// </summary>
    public AbortTransactionResult AbortTransaction(AbortTransactionSpec spec, AbortTransactionOptions? options) =>
        AbortTransactionResult.OfClient(_native.AbortTransaction(spec, options ?? new AbortTransactionOptions()));

    public TerminateTransactionResult ForceTerminateTransaction(string transactionalId) =>
        ForceTerminateTransaction(transactionalId, new TerminateTransactionOptions());

    /// <summary>
    /// The method name differs from its result type: ForceTerminateTransaction returns a
    /// TerminateTransactionResult.
    /// </summary>
    public TerminateTransactionResult ForceTerminateTransaction(string transactionalId, TerminateTransactionOptions? options) =>
        TerminateTransactionResult.OfClient(_native.ForceTerminateTransaction(transactionalId, options ?? new TerminateTransactionOptions()));

    /// <summary>
    /// Both Close overloads leave _native untouched, so releasing the native client needs Dispose,
    /// for example through a using block.
    /// </summary>
    public void Close()
    {
        // The mock cluster lifecycle is controlled by the native handle; Dispose frees it.
    }

    /// <summary>
    /// The timeout argument is ignored.
    /// </summary>
    public void Close(TimeSpan timeout)
    {
        // No-op; see Close().
    }

    // ---- mock-specific controls ----------------------------------------------

    public void Dispose() => _native.Dispose();

    /// <summary>
    /// Mock controls from here on are not IAdmin operations; each forwards straight to the same
    /// native client the operations use.
    /// </summary>
    public void Controller(Node controller) => _native.Controller(controller);

    public void AddTopic(bool @internal, string name, IReadOnlyList<TopicPartitionInfo> partitions, IReadOnlyDictionary<string, string> configs) =>
        _native.AddTopic(@internal, name, partitions, configs);

    /// <summary>
    /// The topic name is forwarded without a null check.
    /// </summary>
    public void MarkTopicForDeletion(string name) => _native.MarkTopicForDeletion(name);

    /// <summary>
    /// The count is forwarded without a range check.
    /// </summary>
    public void TimeoutNextRequest(int numberOfRequest) => _native.TimeoutNextRequest(numberOfRequest);

    /// <summary>
    /// Takes a map from partition to offset; the map reaches the native client as given.
    /// </summary>
    public void UpdateBeginningOffsets(IReadOnlyDictionary<TopicPartition, long> newOffsets) => _native.UpdateBeginningOffsets(newOffsets);

    /// <summary>
    /// Same shape as UpdateBeginningOffsets but forwarded to the native end-offset setter.
    /// </summary>
    public void UpdateEndOffsets(IReadOnlyDictionary<TopicPartition, long> newOffsets) => _native.UpdateEndOffsets(newOffsets);

    /// <summary>
    /// The map carries no group id, so which group it applies to is left to the native client.
    /// </summary>
    public void UpdateConsumerGroupOffsets(IReadOnlyDictionary<TopicPartition, long> newOffsets) =>
        _native.UpdateConsumerGroupOffsets(newOffsets);

    /// <summary>
    /// Both the topic name and the count are forwarded without checks.
    /// </summary>
    public void SetFetchesRemainingUntilVisible(string topicName, int fetchesRemainingUntilVisible) =>
        _native.SetFetchesRemainingUntilVisible(topicName, fetchesRemainingUntilVisible);
}
