using Confluent.Kafka.Admin;
using Confluent.Kafka.Common;
using Confluent.Kafka.Common.Acl;
using Confluent.Kafka.Common.Config;
using Confluent.Kafka.Common.Quota;
using Confluent.Kafka.Consumer;
using System;
using System.Collections.Generic;

namespace Confluent.Kafka.Admin {
    /// <summary>
    /// Provides Kafka Admin client operations.
    /// </summary>
    public interface IAdmin : IDisposable
    {
        /// <summary>
        /// Create new topics in the cluster.
        /// </summary>
        /// <param name="newTopics">Topics to create.</param>
        /// <returns>
        /// Result of topic creation.
        /// </returns>
        CreateTopicsResult CreateTopics(IReadOnlyCollection<NewTopic> newTopics);

        /// <summary>
        /// Create new topics in the cluster.
        /// </summary>
        /// <param name="newTopics">Topics to create.</param>
        /// <param name="options">
        /// Options for topic creation.
        /// </param>
        /// <returns>
        /// Result of topic creation.
        /// </returns>
        CreateTopicsResult CreateTopics(IReadOnlyCollection<NewTopic> newTopics, CreateTopicsOptions options);

        /// <summary>
        /// Delete topics.
        /// </summary>
        /// <param name="topics">The collection of topics to represents the object of deletion.</param>
        /// <returns>
        /// Result of deletion.
        /// </returns>
        DeleteTopicsResult DeleteTopics(TopicCollection topics);

        /// <summary>
        /// Delete topics.
        /// </summary>
        /// <param name="topics">The collection of topics to represents the object of deletion.</param>
        /// <param name="options">Options of deletion.</param>
        /// <returns>
        /// Result of deletion.
        /// </returns>
        DeleteTopicsResult DeleteTopics(TopicCollection topics, DeleteTopicsOptions options);

        /// <summary>
        /// Delete topics.
        /// </summary>
        /// <param name="topics">The collection of topics to represents the object of deletion.</param>
        /// <returns>
        /// Result of deletion.
        /// </returns>
        DeleteTopicsResult DeleteTopics(IReadOnlyCollection<string> topics);

        /// <summary>
        /// Delete topics.
        /// </summary>
        /// <param name="topics">The collection of topics to represents the object of deletion.</param>
        /// <param name="options">Options of deletion.</param>
        /// <returns>
        /// Result of deletion.
        /// </returns>
        DeleteTopicsResult DeleteTopics(IReadOnlyCollection<string> topics, DeleteTopicsOptions options);

        /// <summary>
        /// Describe some topics in the cluster.
        /// </summary>
        /// <param name="topics">Topics to describe.</param>
        /// <returns>
        /// Result of description of the topics.
        /// </returns>
        DescribeTopicsResult DescribeTopics(TopicCollection topics);

        /// <summary>
        /// Describe some topics in the cluster.
        /// </summary>
        /// <param name="topics">Topics to describe.</param>
        /// <param name="options">Options of the describe.</param>
        /// <returns>
        /// Result of description of the topics.
        /// </returns>
        DescribeTopicsResult DescribeTopics(TopicCollection topics, DescribeTopicsOptions options);

        /// <summary>
        /// Describe some topics in the cluster, with names.
        /// </summary>
        /// <param name="topicNames">Names of the topics to describe.</param>
        /// <returns>
        /// Result of description of the topics.
        /// </returns>
        DescribeTopicsResult DescribeTopics(IReadOnlyCollection<string> topicNames);

        /// <summary>
        /// Describe some topics in the cluster, with names.
        /// </summary>
        /// <param name="topicNames">Names of the topics to describe.</param>
        /// <param name="options">Options of the describe.</param>
        /// <returns>
        /// Result of description of the topics.
        /// </returns>
        DescribeTopicsResult DescribeTopics(IReadOnlyCollection<string> topicNames, DescribeTopicsOptions options);

        /// <summary>
        /// List all the topics available in the cluster.
        /// </summary>
        /// <returns>
        /// Result of the topic listing.
        /// </returns>
        ListTopicsResult ListTopics();

        /// <summary>
        /// List all the topics available in the cluster given options.
        /// </summary>
        /// <param name="options">Options for topics listing.</param>
        /// <returns>
        /// Result of the topic listing.
        /// </returns>
        ListTopicsResult ListTopics(ListTopicsOptions options);

        /// <summary>
        /// Alter configuration for the specified resources in the cluster.
        /// This operation is supported by brokers with version 0.11.0.0 or higher.
        /// </summary>
        /// <param name="configs">Resources with the configs altered.</param>
        /// <returns>
        /// Result of the configurations alteration.
        /// </returns>
        AlterConfigsResult IncrementalAlterConfigs(IReadOnlyDictionary<ConfigResource, IReadOnlyCollection<AlterConfigOp>> configs);

        /// <summary>
        /// Alter configuration for the specified resources in the cluster.
        /// This operation is supported by brokers with version 0.11.0.0 or higher.
        /// </summary>
        /// <param name="configs">Resources with the configs altered.</param>
        /// <param name="options">
        /// Options for incremental configurations altering.
        /// </param>
        /// <returns>
        /// Result of the configurations alteration.
        /// </returns>
        AlterConfigsResult IncrementalAlterConfigs(IReadOnlyDictionary<ConfigResource, IReadOnlyCollection<AlterConfigOp>> configs, AlterConfigsOptions options);

        /// <summary>
        /// Increase the number of partitions of the topics given as specified.
        /// </summary>
        /// <param name="newPartitions">The topic names specified along with the number of partitions and optionally a partition assignment.</param>
        /// <returns>
        /// Result of the partitions creation.
        /// </returns>
        CreatePartitionsResult CreatePartitions(IReadOnlyDictionary<string, NewPartitions> newPartitions);

        /// <summary>
        /// Increase the number of partitions of the topics given as specified.
        /// </summary>
        /// <param name="newPartitions">The topic names specified along with the number of partitions and optionally a partition assignment.</param>
        /// <param name="options">
        /// Options for partitions creation.
        /// </param>
        /// <returns>
        /// Result of the partitions creation.
        /// </returns>
        CreatePartitionsResult CreatePartitions(IReadOnlyDictionary<string, NewPartitions> newPartitions, CreatePartitionsOptions options);

        /// <summary>
        /// The API is similar to Kafka's deleteRecords API for Admin client.
        /// Delete records whose offset is smaller than the given offset of the corresponding partition.
        /// </summary>
        /// <param name="recordsToDelete">The topic partitions and respective offsets specified.</param>
        /// <returns>
        /// Result of deleting the records.
        /// </returns>
        DeleteRecordsResult DeleteRecords(IReadOnlyDictionary<TopicPartition, RecordsToDelete> recordsToDelete);

        /// <summary>
        /// The API is similar to Kafka's deleteRecords API for Admin client.
        /// Delete records whose offset is smaller than the given offset of the corresponding partition.
        /// </summary>
        /// <param name="recordsToDelete">The topic partitions and respective offsets specified.</param>
        /// <param name="options">
        /// Options for records deletion.
        /// </param>
        /// <returns>
        /// Result of deleting the records.
        /// </returns>
        DeleteRecordsResult DeleteRecords(IReadOnlyDictionary<TopicPartition, RecordsToDelete> recordsToDelete, DeleteRecordsOptions options);

        /// <summary>
        /// Gets information about the nodes in the cluster.
        /// </summary>
        /// <returns>
        /// Result of the description of the cluster.
        /// </returns>
        DescribeClusterResult DescribeCluster();

        /// <summary>
        /// Gets information about the nodes in the cluster.
        /// </summary>
        /// <param name="options">
        /// The options to use when describing the cluster.
        /// </param>
        /// <returns>
        /// Result of the description of the cluster.
        /// </returns>
        DescribeClusterResult DescribeCluster(DescribeClusterOptions options);

        /// <summary>
        /// Lists the configuration keys and values for all the resources for all the <see cref="ConfigResourceType"/> of
        /// the configuration.
        /// </summary>
        /// <returns>
        /// List of <see cref="ConfigResource"/> with <see cref="ConfigEntry"/> list inside.
        /// </returns>
        ListConfigResourcesResult ListConfigResources();

        /// <summary>
        /// Lists the configuration keys and values for all the resources for all the <see cref="ConfigResourceType"/>
        /// given.
        /// </summary>
        /// <param name="configResourceTypes">Resource types to be fetched.</param>
        /// <param name="options">Options.</param>
        /// <returns>
        /// List of <see cref="ConfigResource"/> with <see cref="ConfigEntry"/> list inside.
        /// </returns>
        ListConfigResourcesResult ListConfigResources(IReadOnlyCollection<ConfigResourceType> configResourceTypes,
            ListConfigResourcesOptions options);

        /// <summary>
        /// Get the configuration for the specified resources.
        /// </summary>
        /// <param name="resources">The resources to get config of.</param>
        /// <returns>
        /// Result of describing the config.
        /// </returns>
        /// <remarks>
        /// The returned configuration includes default values,
        /// but does not include documentation.
        /// </remarks>
        DescribeConfigsResult DescribeConfigs(IReadOnlyCollection<ConfigResource> resources);

        /// <summary>
        /// Get the configuration for the specified resources.
        /// </summary>
        /// <param name="resources">The resources to get config of.</param>
        /// <param name="options">
        /// Options for describing the config.
        /// </param>
        /// <returns>
        /// Result of describing the config.
        /// </returns>
        /// <remarks>
        /// The returned configuration includes default values,
        /// but does not include documentation.
        /// </remarks>
        DescribeConfigsResult DescribeConfigs(IReadOnlyCollection<ConfigResource> resources,
            DescribeConfigsOptions options);

        /// <summary>
        /// Get information about the log directories on the given brokers.
        /// This operation is supported by brokers with version 1.0.0 or higher.
        /// </summary>
        /// <param name="brokers">List of brokerId of the brokers for which log directories are to be retrieved.</param>
        /// <returns>
        /// Result of Describing Log Directories.
        /// </returns>
        DescribeLogDirsResult DescribeLogDirs(IReadOnlyCollection<int> brokers);

        /// <summary>
        /// Get information about the log directories on the given brokers.
        /// This operation is supported by brokers with version 1.0.0 or higher.
        /// </summary>
        /// <param name="brokers">List of brokerId of the brokers for which log directories are to be retrieved.</param>
        /// <param name="options">
        /// Option for describing log dirs.
        /// </param>
        /// <returns>
        /// Result of Describing Log Directories.
        /// </returns>
        DescribeLogDirsResult DescribeLogDirs(IReadOnlyCollection<int> brokers, DescribeLogDirsOptions options);

        /// <summary>
        /// Change the path log events are written to (move log event .log files) between log dirs on the same broker.
        /// This operation is supported by brokers with version 1.0.0 or higher.
        /// </summary>
        /// <param name="replicaAssignment">Dictionary mapping TopicPartitionReplica to target log directory.</param>
        /// <returns>
        /// Result of Altering Replica Log Directories.
        /// </returns>
        AlterReplicaLogDirsResult AlterReplicaLogDirs(IReadOnlyDictionary<TopicPartitionReplica, string> replicaAssignment);
        
        /// <summary>
        /// Change the path log events are written to (move log event .log files) between log dirs on the same broker.
        /// This operation is supported by brokers with version 1.0.0 or higher.
        /// </summary>
        /// <param name="replicaAssignment">Dictionary mapping TopicPartitionReplica to target log directory.</param>
        /// <param name="options">
        /// Options for altering replica log dirs.
        /// </param>
        /// <returns>
        /// Result of Altering Replica Log Directories.
        /// </returns>
        AlterReplicaLogDirsResult AlterReplicaLogDirs(IReadOnlyDictionary<TopicPartitionReplica, string> replicaAssignment,
            AlterReplicaLogDirsOptions options);

        /// <summary>
        /// Describe the log directory of the replicas provided.
        /// </summary>
        /// <param name="replicas">Set of TopicPartitionReplica to query for.</param>
        /// <returns>
        /// Result of Describing multiple Replica's Log Directories.
        /// </returns>
        DescribeReplicaLogDirsResult DescribeReplicaLogDirs(IReadOnlyCollection<TopicPartitionReplica> replicas);
        
        /// <summary>
        /// Describe the log directory of the replicas provided.
        /// </summary>
        /// <param name="replicas">Set of TopicPartitionReplica to query for.</param>
        /// <param name="options">
        /// Options for describing replica log dirs.
        /// </param>
        /// <returns>
        /// Result of Describing multiple Replica's Log Directories.
        /// </returns>
        DescribeReplicaLogDirsResult DescribeReplicaLogDirs(IReadOnlyCollection<TopicPartitionReplica> replicas,
            DescribeReplicaLogDirsOptions options);

        /// <summary>
        /// Elect the leaders for the given topic partition pairs.
        /// </summary>
        /// <param name="electionType">Type of election.</param>
        /// <param name="partitions">Set of TopicPartition to elect leaders of, or null for all topic partitions.</param>
        /// <returns>Leader election results.</returns>
        ElectLeadersResult ElectLeaders(ElectionType electionType, IReadOnlyCollection<TopicPartition> partitions);

        /// <summary>
        /// Elect the leaders for the given topic partition pairs.
        /// </summary>
        /// <param name="electionType">Type of election.</param>
        /// <param name="partitions">Set of TopicPartition to elect leaders of, or null for all topic partitions.</param>
        /// <param name="options">Election leaders options.</param>
        /// <returns>Leader election results.</returns>
        ElectLeadersResult ElectLeaders(ElectionType electionType, IReadOnlyCollection<TopicPartition> partitions,
            ElectLeadersOptions options);

        /// <summary>
        /// Change the assignments of some partitions.
        /// </summary>
        /// <param name="reassignments">The changes to make to partition assignments</param>
        /// <returns>Result of the partition reassignment alteration.</returns>
        AlterPartitionReassignmentsResult AlterPartitionReassignments(IReadOnlyDictionary<TopicPartition, NewPartitionReassignment> reassignments);

        /// <summary>
        /// Change the assignments of some partitions.
        /// </summary>
        /// <param name="reassignments">The changes to make to partition assignments</param>
        /// <param name="options">Partition reassignments alteration options.</param>
        /// <returns>Result of the partition reassignment alteration.</returns>
        AlterPartitionReassignmentsResult AlterPartitionReassignments(IReadOnlyDictionary<TopicPartition, NewPartitionReassignment> reassignments,
            AlterPartitionReassignmentsOptions options);

        /// <summary>
        /// Alter offsets for the specified group. In order to succeed, the group must be empty.
        /// This is a convenience method for IAdminClient.AlterConsumerGroupOffsets(string, IReadOnlyDictionary&lt;TopicPartition, OffsetAndMetadata&gt;,
        /// AlterConsumerGroupOffsetsOptions) with default options.
        /// </summary>
        /// <param name="groupId">The group to alter offsets</param>
        /// <param name="offsets">A dictionary of topic partitions with OffsetAndMetadata</param>
        /// <returns>Result of the consumer group offsets alteration.</returns>
        AlterConsumerGroupOffsetsResult AlterConsumerGroupOffsets(string groupId,
            IReadOnlyDictionary<TopicPartition, OffsetAndMetadata> offsets);

        /// <summary>
        /// Alter offsets for the specified group. In order to succeed, the group must be empty.
        /// </summary>
        /// <param name="groupId">The group to alter offsets</param>
        /// <param name="offsets">A dictionary of topic partitions with OffsetAndMetadata</param>
        /// <param name="options">Options for the consumer group offsets alteration.</param>
        /// <returns>Result of the consumer group offsets alteration.</returns>
        AlterConsumerGroupOffsetsResult AlterConsumerGroupOffsets(string groupId,
            IReadOnlyDictionary<TopicPartition, OffsetAndMetadata> offsets,
            AlterConsumerGroupOffsetsOptions options);

        /// <summary>
        /// Delete committed offsets for a set of partitions in a consumer group. This will succeed at the partition level only
        /// if the group is not actively subscribed to the corresponding topic.
        /// This is a convenience method for AdminClient.DeleteConsumerGroupOffsets(string, IReadOnlyCollection&lt;TopicPartition&gt;,
        /// DeleteConsumerGroupOffsetsOptions) with default options.
        /// </summary>
        /// <param name="groupId">The group to delete offsets for.</param>
        /// <param name="partitions">The partitions to delete offsets for.</param>
        /// <returns>Result of the consumer group offsets deletion.</returns>
        DeleteConsumerGroupOffsetsResult DeleteConsumerGroupOffsets(string groupId,
            IReadOnlyCollection<TopicPartition> partitions);

        /// <summary>
        /// Delete committed offsets for a set of partitions in a consumer group. This will succeed at the partition level only
        /// if the group is not actively subscribed to the corresponding topic.
        /// </summary>
        /// <param name="groupId">The group to delete offsets for.</param>
        /// <param name="partitions">The partitions to delete offsets for.</param>
        /// <param name="options">Options to use when deleting offsets.</param>
        /// <returns>Result of the consumer group offsets deletion.</returns>
        DeleteConsumerGroupOffsetsResult DeleteConsumerGroupOffsets(string groupId,
            IReadOnlyCollection<TopicPartition> partitions,
            DeleteConsumerGroupOffsetsOptions options);

        /// <summary>
        /// List all of the current partition reassignments for all topics.
        /// </summary>
        /// <returns>List of all of the partition reassignments for all topics.</returns>
        ListPartitionReassignmentsResult ListPartitionReassignments();

        /// <summary>
        /// List all of the current partition reassignments with given partitions.
        /// </summary>
        /// <param name="partitions">Set of TopicPartition to query partition reassignments.</param>
        /// <returns>List of all the current partition reassignments with given partitions.</returns>
        ListPartitionReassignmentsResult ListPartitionReassignments(IReadOnlyCollection<TopicPartition> partitions);

        /// <summary>
        /// List all of the current partition reassignments with given partitions.
        /// </summary>
        /// <param name="partitions">Set of TopicPartition to query partition reassignments.</param>
        /// <param name="options">Partition reassignment listing options.</param>
        /// <returns>List of all the current partition reassignments with given partitions.</returns>
        ListPartitionReassignmentsResult ListPartitionReassignments(IReadOnlyCollection<TopicPartition> partitions,
            ListPartitionReassignmentsOptions options);

        /// <summary>
        /// List all of the current partition reassignments for all topics, given options.
        /// </summary>
        /// <param name="options">Partition reassignment listing options.</param>
        /// <returns>List of all of the partition reassignments for all topics.</returns>
        ListPartitionReassignmentsResult ListPartitionReassignments(ListPartitionReassignmentsOptions options);

        /// <summary>
        /// List The metadata of the Partition based on the <see cref="OffsetSpec"/>.
        /// </summary>
        /// <param name="topicPartitionOffsets">Dictionary of <see cref="TopicPartition"/> to <see cref="OffsetSpec"/> to list for.</param>
        /// <returns>Result of the offsets listing.</returns>
        ListOffsetsResult ListOffsets(IReadOnlyDictionary<TopicPartition, OffsetSpec> topicPartitionOffsets);

        /// <summary>
        /// List The metadata of the Partition based on the <see cref="OffsetSpec"/>.
        /// </summary>
        /// <param name="topicPartitionOffsets">Dictionary of <see cref="TopicPartition"/> to <see cref="OffsetSpec"/> to list for.</param>
        /// <param name="options">Options for listing the offsets</param>
        /// <returns>Result of the offsets listing.</returns>
        ListOffsetsResult ListOffsets(IReadOnlyDictionary<TopicPartition, OffsetSpec> topicPartitionOffsets,
            ListOffsetsOptions options);

        /// <summary>
        /// List the groups available in the cluster.
        /// </summary>
        /// <returns>Result of the groups listing.</returns>
        ListGroupsResult ListGroups();

        /// <summary>
        /// List the groups available in the cluster given options.
        /// </summary>
        /// <param name="options">Options for groups listing.</param>
        /// <returns>Result of the groups listing.</returns>
        ListGroupsResult ListGroups(ListGroupsOptions options);

        /// <summary>
        /// Describe the given consumer groups.
        /// </summary>
        /// <param name="groupIds">Ids of the groups to describe.</param>
        /// <returns>Result of the consumer groups description.</returns>
        DescribeConsumerGroupsResult DescribeConsumerGroups(IReadOnlyCollection<string> groupIds);

        /// <summary>
        /// Describe the given consumer groups.
        /// </summary>
        /// <param name="groupIds">Ids of the groups to describe.</param>
        /// <param name="options">Options for the description.</param>
        /// <returns>Result of the consumer groups description.</returns>
        DescribeConsumerGroupsResult DescribeConsumerGroups(IReadOnlyCollection<string> groupIds,
            DescribeConsumerGroupsOptions options);

        /// <summary>
        /// Describe the given classic groups.
        /// </summary>
        /// <param name="groupIds">Ids of the groups to describe.</param>
        /// <returns>Result of the classic groups description.</returns>
        DescribeClassicGroupsResult DescribeClassicGroups(IReadOnlyCollection<string> groupIds);

        /// <summary>
        /// Describe the given classic groups.
        /// </summary>
        /// <param name="groupIds">Ids of the groups to describe.</param>
        /// <param name="options">Options for the description.</param>
        /// <returns>Result of the classic groups description.</returns>
        DescribeClassicGroupsResult DescribeClassicGroups(IReadOnlyCollection<string> groupIds,
            DescribeClassicGroupsOptions options);

        /// <summary>
        /// List the committed offsets of a consumer group.
        /// </summary>
        /// <param name="groupId">The group to list offsets for.</param>
        /// <returns>Result of the consumer group offsets listing.</returns>
        ListConsumerGroupOffsetsResult ListConsumerGroupOffsets(string groupId);

        /// <summary>
        /// List the committed offsets of a consumer group.
        /// </summary>
        /// <param name="groupId">The group to list offsets for.</param>
        /// <param name="options">Options for the listing.</param>
        /// <returns>Result of the consumer group offsets listing.</returns>
        ListConsumerGroupOffsetsResult ListConsumerGroupOffsets(string groupId, ListConsumerGroupOffsetsOptions options);

        /// <summary>
        /// List the committed offsets of several consumer groups.
        /// </summary>
        /// <param name="groupSpecs">Dictionary of group ids to the specification of what to list.</param>
        /// <returns>Result of the consumer group offsets listing.</returns>
        ListConsumerGroupOffsetsResult ListConsumerGroupOffsets(IReadOnlyDictionary<string, ListConsumerGroupOffsetsSpec> groupSpecs);

        /// <summary>
        /// List the committed offsets of several consumer groups.
        /// </summary>
        /// <param name="groupSpecs">Dictionary of group ids to the specification of what to list.</param>
        /// <param name="options">Options for the listing.</param>
        /// <returns>Result of the consumer group offsets listing.</returns>
        ListConsumerGroupOffsetsResult ListConsumerGroupOffsets(IReadOnlyDictionary<string, ListConsumerGroupOffsetsSpec> groupSpecs,
            ListConsumerGroupOffsetsOptions options);

        /// <summary>
        /// Delete the given consumer groups.
        /// </summary>
        /// <param name="groupIds">Ids of the groups to delete.</param>
        /// <returns>Result of the consumer groups deletion.</returns>
        DeleteConsumerGroupsResult DeleteConsumerGroups(IReadOnlyCollection<string> groupIds);

        /// <summary>
        /// Delete the given consumer groups.
        /// </summary>
        /// <param name="groupIds">Ids of the groups to delete.</param>
        /// <param name="options">Options for the deletion.</param>
        /// <returns>Result of the consumer groups deletion.</returns>
        DeleteConsumerGroupsResult DeleteConsumerGroups(IReadOnlyCollection<string> groupIds,
            DeleteConsumerGroupsOptions options);

        /// <summary>
        /// Remove members from a consumer group.
        /// </summary>
        /// <param name="groupId">The group to remove members from.</param>
        /// <param name="options">Options describing the members to remove.</param>
        /// <returns>Result of the members removal.</returns>
        RemoveMembersFromConsumerGroupResult RemoveMembersFromConsumerGroup(string groupId,
            RemoveMembersFromConsumerGroupOptions options);

        /// <summary>
        /// Create the given ACL bindings.
        /// </summary>
        /// <param name="acls">ACL bindings to create.</param>
        /// <returns>Result of the ACLs creation.</returns>
        CreateAclsResult CreateAcls(IReadOnlyCollection<AclBinding> acls);

        /// <summary>
        /// Create the given ACL bindings.
        /// </summary>
        /// <param name="acls">ACL bindings to create.</param>
        /// <param name="options">Options for the creation.</param>
        /// <returns>Result of the ACLs creation.</returns>
        CreateAclsResult CreateAcls(IReadOnlyCollection<AclBinding> acls, CreateAclsOptions options);

        /// <summary>
        /// Delete the ACL bindings matching the given filters.
        /// </summary>
        /// <param name="filters">Filters selecting the ACL bindings to delete.</param>
        /// <returns>Result of the ACLs deletion.</returns>
        DeleteAclsResult DeleteAcls(IReadOnlyCollection<AclBindingFilter> filters);

        /// <summary>
        /// Delete the ACL bindings matching the given filters.
        /// </summary>
        /// <param name="filters">Filters selecting the ACL bindings to delete.</param>
        /// <param name="options">Options for the deletion.</param>
        /// <returns>Result of the ACLs deletion.</returns>
        DeleteAclsResult DeleteAcls(IReadOnlyCollection<AclBindingFilter> filters, DeleteAclsOptions options);

        /// <summary>
        /// Describe the ACL bindings matching the given filter.
        /// </summary>
        /// <param name="filter">Filter selecting the ACL bindings to describe.</param>
        /// <returns>Result of the ACLs description.</returns>
        DescribeAclsResult DescribeAcls(AclBindingFilter filter);

        /// <summary>
        /// Describe the ACL bindings matching the given filter.
        /// </summary>
        /// <param name="filter">Filter selecting the ACL bindings to describe.</param>
        /// <param name="options">Options for the description.</param>
        /// <returns>Result of the ACLs description.</returns>
        DescribeAclsResult DescribeAcls(AclBindingFilter filter, DescribeAclsOptions options);

        /// <summary>
        /// Describe the client quotas matching the given filter.
        /// </summary>
        /// <param name="filter">Filter selecting the client quotas.</param>
        /// <returns>Result of the client quotas description.</returns>
        DescribeClientQuotasResult DescribeClientQuotas(ClientQuotaFilter filter);

        /// <summary>
        /// Describe the client quotas matching the given filter.
        /// </summary>
        /// <param name="filter">Filter selecting the client quotas.</param>
        /// <param name="options">Options for the description.</param>
        /// <returns>Result of the client quotas description.</returns>
        DescribeClientQuotasResult DescribeClientQuotas(ClientQuotaFilter filter, DescribeClientQuotasOptions options);

        /// <summary>
        /// Alter the given client quotas.
        /// </summary>
        /// <param name="entries">Client quota alterations to apply.</param>
        /// <returns>Result of the client quotas alteration.</returns>
        AlterClientQuotasResult AlterClientQuotas(IReadOnlyCollection<ClientQuotaAlteration> entries);

        /// <summary>
        /// Alter the given client quotas.
        /// </summary>
        /// <param name="entries">Client quota alterations to apply.</param>
        /// <param name="options">Options for the alteration.</param>
        /// <returns>Result of the client quotas alteration.</returns>
        AlterClientQuotasResult AlterClientQuotas(IReadOnlyCollection<ClientQuotaAlteration> entries,
            AlterClientQuotasOptions options);

        /// <summary>
        /// Describe the SCRAM credentials of all users.
        /// </summary>
        /// <returns>Result of the user SCRAM credentials description.</returns>
        DescribeUserScramCredentialsResult DescribeUserScramCredentials();

        /// <summary>
        /// Describe the SCRAM credentials of the given users.
        /// </summary>
        /// <param name="users">Users to describe the credentials of.</param>
        /// <returns>Result of the user SCRAM credentials description.</returns>
        DescribeUserScramCredentialsResult DescribeUserScramCredentials(IReadOnlyList<string> users);

        /// <summary>
        /// Describe the SCRAM credentials of the given users.
        /// </summary>
        /// <param name="users">Users to describe the credentials of.</param>
        /// <param name="options">Options for the description.</param>
        /// <returns>Result of the user SCRAM credentials description.</returns>
        DescribeUserScramCredentialsResult DescribeUserScramCredentials(IReadOnlyList<string> users,
            DescribeUserScramCredentialsOptions options);

        /// <summary>
        /// Upsert or delete SCRAM credentials of users.
        /// </summary>
        /// <param name="alterations">Alterations to apply.</param>
        /// <returns>Result of the user SCRAM credentials alteration.</returns>
        AlterUserScramCredentialsResult AlterUserScramCredentials(IReadOnlyList<UserScramCredentialAlteration> alterations);

        /// <summary>
        /// Upsert or delete SCRAM credentials of users.
        /// </summary>
        /// <param name="alterations">Alterations to apply.</param>
        /// <param name="options">Options for the alteration.</param>
        /// <returns>Result of the user SCRAM credentials alteration.</returns>
        AlterUserScramCredentialsResult AlterUserScramCredentials(IReadOnlyList<UserScramCredentialAlteration> alterations,
            AlterUserScramCredentialsOptions options);

        /// <summary>
        /// Create a delegation token.
        /// </summary>
        /// <returns>Result of the delegation token creation.</returns>
        CreateDelegationTokenResult CreateDelegationToken();

        /// <summary>
        /// Create a delegation token.
        /// </summary>
        /// <param name="options">Options for the creation.</param>
        /// <returns>Result of the delegation token creation.</returns>
        CreateDelegationTokenResult CreateDelegationToken(CreateDelegationTokenOptions options);

        /// <summary>
        /// Renew a delegation token.
        /// </summary>
        /// <param name="hmac">HMAC of the token to renew.</param>
        /// <returns>Result of the delegation token renewal.</returns>
        RenewDelegationTokenResult RenewDelegationToken(byte[] hmac);

        /// <summary>
        /// Renew a delegation token.
        /// </summary>
        /// <param name="hmac">HMAC of the token to renew.</param>
        /// <param name="options">Options for the renewal.</param>
        /// <returns>Result of the delegation token renewal.</returns>
        RenewDelegationTokenResult RenewDelegationToken(byte[] hmac, RenewDelegationTokenOptions options);

        /// <summary>
        /// Expire a delegation token.
        /// </summary>
        /// <param name="hmac">HMAC of the token to expire.</param>
        /// <returns>Result of the delegation token expiry.</returns>
        ExpireDelegationTokenResult ExpireDelegationToken(byte[] hmac);

        /// <summary>
        /// Expire a delegation token.
        /// </summary>
        /// <param name="hmac">HMAC of the token to expire.</param>
        /// <param name="options">Options for the expiry.</param>
        /// <returns>Result of the delegation token expiry.</returns>
        ExpireDelegationTokenResult ExpireDelegationToken(byte[] hmac, ExpireDelegationTokenOptions options);

        /// <summary>
        /// Describe the delegation tokens.
        /// </summary>
        /// <returns>Result of the delegation tokens description.</returns>
        DescribeDelegationTokenResult DescribeDelegationToken();

        /// <summary>
        /// Describe the delegation tokens.
        /// </summary>
        /// <param name="options">Options for the description.</param>
        /// <returns>Result of the delegation tokens description.</returns>
        DescribeDelegationTokenResult DescribeDelegationToken(DescribeDelegationTokenOptions options);

        /// <summary>
        /// Describe the features of the cluster.
        /// </summary>
        /// <returns>Result of the features description.</returns>
        DescribeFeaturesResult DescribeFeatures();

        /// <summary>
        /// Describe the features of the cluster.
        /// </summary>
        /// <param name="options">Options for the description.</param>
        /// <returns>Result of the features description.</returns>
        DescribeFeaturesResult DescribeFeatures(DescribeFeaturesOptions options);

        /// <summary>
        /// Update the features of the cluster.
        /// </summary>
        /// <param name="featureUpdates">Dictionary of feature names to their updates.</param>
        /// <returns>Result of the features update.</returns>
        UpdateFeaturesResult UpdateFeatures(IReadOnlyDictionary<string, FeatureUpdate> featureUpdates);

        /// <summary>
        /// Update the features of the cluster.
        /// </summary>
        /// <param name="featureUpdates">Dictionary of feature names to their updates.</param>
        /// <param name="options">Options for the update.</param>
        /// <returns>Result of the features update.</returns>
        UpdateFeaturesResult UpdateFeatures(IReadOnlyDictionary<string, FeatureUpdate> featureUpdates,
            UpdateFeaturesOptions options);

        /// <summary>
        /// Unregister a controller from the cluster.
        /// </summary>
        /// <param name="controllerId">Id of the controller to unregister.</param>
        /// <returns>Result of the controller unregistration.</returns>
        UnregisterControllerResult UnregisterController(int controllerId);

        /// <summary>
        /// Unregister a controller from the cluster.
        /// </summary>
        /// <param name="controllerId">Id of the controller to unregister.</param>
        /// <param name="options">Options for the unregistration.</param>
        /// <returns>Result of the controller unregistration.</returns>
        UnregisterControllerResult UnregisterController(int controllerId, UnregisterControllerOptions options);

        /// <summary>
        /// Fence the producers with the given transactional ids.
        /// </summary>
        /// <param name="transactionalIds">Transactional ids of the producers to fence.</param>
        /// <returns>Result of the producers fencing.</returns>
        FenceProducersResult FenceProducers(IReadOnlyCollection<string> transactionalIds);

        /// <summary>
        /// Fence the producers with the given transactional ids.
        /// </summary>
        /// <param name="transactionalIds">Transactional ids of the producers to fence.</param>
        /// <param name="options">Options for the fencing.</param>
        /// <returns>Result of the producers fencing.</returns>
        FenceProducersResult FenceProducers(IReadOnlyCollection<string> transactionalIds, FenceProducersOptions options);

        /// <summary>
        /// Describe the transactions with the given transactional ids.
        /// </summary>
        /// <param name="transactionalIds">Transactional ids to describe.</param>
        /// <returns>Result of the transactions description.</returns>
        DescribeTransactionsResult DescribeTransactions(IReadOnlyCollection<string> transactionalIds);

        /// <summary>
        /// Describe the transactions with the given transactional ids.
        /// </summary>
        /// <param name="transactionalIds">Transactional ids to describe.</param>
        /// <param name="options">Options for the description.</param>
        /// <returns>Result of the transactions description.</returns>
        DescribeTransactionsResult DescribeTransactions(IReadOnlyCollection<string> transactionalIds,
            DescribeTransactionsOptions options);

        /// <summary>
        /// Describe the active producers of the given partitions.
        /// </summary>
        /// <param name="partitions">Partitions to describe the producers of.</param>
        /// <returns>Result of the producers description.</returns>
        DescribeProducersResult DescribeProducers(IReadOnlyCollection<TopicPartition> partitions);

        /// <summary>
        /// Describe the active producers of the given partitions.
        /// </summary>
        /// <param name="partitions">Partitions to describe the producers of.</param>
        /// <param name="options">Options for the description.</param>
        /// <returns>Result of the producers description.</returns>
        DescribeProducersResult DescribeProducers(IReadOnlyCollection<TopicPartition> partitions,
            DescribeProducersOptions options);

        /// <summary>
        /// List the transactions in the cluster.
        /// </summary>
        /// <returns>Result of the transactions listing.</returns>
        ListTransactionsResult ListTransactions();

        /// <summary>
        /// List the transactions in the cluster given options.
        /// </summary>
        /// <param name="options">Options for the listing.</param>
        /// <returns>Result of the transactions listing.</returns>
        ListTransactionsResult ListTransactions(ListTransactionsOptions options);

        /// <summary>
        /// Abort a transaction.
        /// </summary>
        /// <param name="spec">Specification of the transaction to abort.</param>
        /// <returns>Result of the transaction abort.</returns>
        AbortTransactionResult AbortTransaction(AbortTransactionSpec spec);

        /// <summary>
        /// Abort a transaction.
        /// </summary>
        /// <param name="spec">Specification of the transaction to abort.</param>
        /// <param name="options">Options for the abort.</param>
        /// <returns>Result of the transaction abort.</returns>
        AbortTransactionResult AbortTransaction(AbortTransactionSpec spec, AbortTransactionOptions options);

        /// <summary>
        /// Force the termination of a transaction.
        /// </summary>
        /// <param name="transactionalId">Transactional id of the transaction to terminate.</param>
        /// <returns>Result of the transaction termination.</returns>
        TerminateTransactionResult ForceTerminateTransaction(string transactionalId);

        /// <summary>
        /// Force the termination of a transaction.
        /// </summary>
        /// <param name="transactionalId">Transactional id of the transaction to terminate.</param>
        /// <param name="options">Options for the termination.</param>
        /// <returns>Result of the transaction termination.</returns>
        TerminateTransactionResult ForceTerminateTransaction(string transactionalId, TerminateTransactionOptions options);

        /// <summary>
        /// Close the admin client, waiting at most the given time.
        /// </summary>
        /// <param name="timeout">Maximum time to wait.</param>
        void Close(TimeSpan timeout);

        /// <summary>
        /// Close the admin client.
        /// </summary>
        void Close();
    }
}
