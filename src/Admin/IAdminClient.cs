/*
 * Declares the asynchronous admin interface of the client, plus four enums that admin requests and
 * replies use. Each admin operation is a plain method that returns its own result object rather
 * than a Task, so the call itself is not awaited; only Close returns a Task. Most operations come
 * in pairs: one takes only the request data, and the other also takes an options object. Some
 * operations accept the same request in more than one shape. The interface inherits both
 * IDisposable and IAsyncDisposable, so it can end in either a using or an await using block,
 * besides the explicit Close methods.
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


namespace Confluent.Kafka.Admin
{
    /// <summary>
    /// Implementations must provide both synchronous and asynchronous disposal because both
    /// interfaces are inherited; Close adds a shutdown that can be bounded by a timeout or
    /// cancelled.
    /// </summary>
    public interface IAsyncAdmin : IAsyncDisposable, IDisposable
    {

        /// <summary>
        /// The topics to create arrive as one read-only collection, so several topics are created
        /// in one call and a single result object is returned for the batch.
        /// </summary>
        AsyncCreateTopicsResult CreateTopics(IReadOnlyCollection<NewTopic> newTopics);

        AsyncCreateTopicsResult CreateTopics(IReadOnlyCollection<NewTopic> newTopics, CreateTopicsOptions options);


        /// <summary>
        /// Topics can be named by a TopicCollection or, in the overloads two lines down, by plain
        /// name strings; the options overloads add a DeleteTopicsOptions argument.
        /// </summary>
        AsyncDeleteTopicsResult DeleteTopics(TopicCollection topics);

        AsyncDeleteTopicsResult DeleteTopics(TopicCollection topics, DeleteTopicsOptions options);

        AsyncDeleteTopicsResult DeleteTopics(IReadOnlyCollection<string> topics);

        AsyncDeleteTopicsResult DeleteTopics(IReadOnlyCollection<string> topics, DeleteTopicsOptions options);

        /// <summary>
        /// As with DeleteTopics, the target topics may be given as a TopicCollection or as a
        /// collection of topic names.
        /// </summary>
        AsyncDescribeTopicsResult DescribeTopics(TopicCollection topics);

        AsyncDescribeTopicsResult DescribeTopics(TopicCollection topics, DescribeTopicsOptions options);

        AsyncDescribeTopicsResult DescribeTopics(IReadOnlyCollection<string> topicNames);

        AsyncDescribeTopicsResult DescribeTopics(IReadOnlyCollection<string> topicNames, DescribeTopicsOptions options);

        /// <summary>
        /// No topic argument is taken; the only possible input is the options object in the second
        /// overload.
        /// </summary>
        AsyncListTopicsResult ListTopics();

        AsyncListTopicsResult ListTopics(ListTopicsOptions options);


        /// <summary>
        /// Keyed by topic name, so each topic appears at most once per call with a single
        /// NewPartitions request.
        /// </summary>
        AsyncCreatePartitionsResult CreatePartitions(IReadOnlyDictionary<string, NewPartitions> newPartitions);

        AsyncCreatePartitionsResult CreatePartitions(IReadOnlyDictionary<string, NewPartitions> newPartitions, CreatePartitionsOptions options);


        /// <summary>
        /// Keyed by TopicPartition, so each partition carries exactly one RecordsToDelete entry in
        /// a call.
        /// </summary>
        AsyncDeleteRecordsResult DeleteRecords(IReadOnlyDictionary<TopicPartition, RecordsToDelete> recordsToDelete);

        AsyncDeleteRecordsResult DeleteRecords(IReadOnlyDictionary<TopicPartition, RecordsToDelete> recordsToDelete, DeleteRecordsOptions options);


        AsyncDescribeClusterResult DescribeCluster();

        AsyncDescribeClusterResult DescribeCluster(DescribeClusterOptions options);


        /// <summary>
        /// The parameterless form passes no resource types; types can be given only together with
        /// an options object, because there is no overload that takes types alone.
        /// </summary>
        AsyncListConfigResourcesResult ListConfigResources();

        AsyncListConfigResourcesResult ListConfigResources(IReadOnlyCollection<ConfigResourceType> configResourceTypes, ListConfigResourcesOptions options);

        AsyncDescribeConfigsResult DescribeConfigs(IReadOnlyCollection<ConfigResource> resources);

        AsyncDescribeConfigsResult DescribeConfigs(IReadOnlyCollection<ConfigResource> resources, DescribeConfigsOptions options);

        /// <summary>
        /// Each ConfigResource maps to a collection of AlterConfigOp, so several changes to one
        /// resource travel in one dictionary entry, and the same resource cannot be listed twice.
        /// </summary>
        AsyncAlterConfigsResult IncrementalAlterConfigs(IReadOnlyDictionary<ConfigResource, IReadOnlyCollection<AlterConfigOp>> configs);

        AsyncAlterConfigsResult IncrementalAlterConfigs(IReadOnlyDictionary<ConfigResource, IReadOnlyCollection<AlterConfigOp>> configs, AlterConfigsOptions options);




        /// <summary>
        /// Brokers are identified by int values, and one call can cover several of them.
        /// </summary>
        AsyncDescribeLogDirsResult DescribeLogDirs(IReadOnlyCollection<int> brokers);

        AsyncDescribeLogDirsResult DescribeLogDirs(IReadOnlyCollection<int> brokers, DescribeLogDirsOptions options);


        /// <summary>
        /// Each TopicPartitionReplica key maps to one string target, so a replica gets only one
        /// destination per call.
        /// </summary>
        AsyncAlterReplicaLogDirsResult AlterReplicaLogDirs(IReadOnlyDictionary<TopicPartitionReplica, string> replicaAssignment);

        AsyncAlterReplicaLogDirsResult AlterReplicaLogDirs(IReadOnlyDictionary<TopicPartitionReplica, string> replicaAssignment, AlterReplicaLogDirsOptions options);


        AsyncDescribeReplicaLogDirsResult DescribeReplicaLogDirs(IReadOnlyCollection<TopicPartitionReplica> replicas);

        AsyncDescribeReplicaLogDirsResult DescribeReplicaLogDirs(IReadOnlyCollection<TopicPartitionReplica> replicas, DescribeReplicaLogDirsOptions options);


        /// <summary>
        /// One ElectionType applies to every partition in the collection, so PREFERRED and UNCLEAN
        /// elections need separate calls.
        /// </summary>
        AsyncElectLeadersResult ElectLeaders(ElectionType electionType, IReadOnlyCollection<TopicPartition> partitions);

        AsyncElectLeadersResult ElectLeaders(ElectionType electionType, IReadOnlyCollection<TopicPartition> partitions, ElectLeadersOptions options);


        /// <summary>
        /// The dictionary key allows only one NewPartitionReassignment per TopicPartition in a
        /// call.
        /// </summary>
        AsyncAlterPartitionReassignmentsResult AlterPartitionReassignments(IReadOnlyDictionary<TopicPartition, NewPartitionReassignment> reassignments);

        AsyncAlterPartitionReassignmentsResult AlterPartitionReassignments(IReadOnlyDictionary<TopicPartition, NewPartitionReassignment> reassignments, AlterPartitionReassignmentsOptions options);

        /// <summary>
        /// Covers a single group id, with one OffsetAndMetadata per partition because partitions
        /// are dictionary keys.
        /// </summary>
        AsyncAlterConsumerGroupOffsetsResult AlterConsumerGroupOffsets(string groupId, IReadOnlyDictionary<TopicPartition, OffsetAndMetadata> offsets);

        AsyncAlterConsumerGroupOffsetsResult AlterConsumerGroupOffsets(string groupId, IReadOnlyDictionary<TopicPartition, OffsetAndMetadata> offsets, AlterConsumerGroupOffsetsOptions options);

        AsyncDeleteConsumerGroupOffsetsResult DeleteConsumerGroupOffsets(string groupId, IReadOnlyCollection<TopicPartition> partitions);

        AsyncDeleteConsumerGroupOffsetsResult DeleteConsumerGroupOffsets(string groupId, IReadOnlyCollection<TopicPartition> partitions, DeleteConsumerGroupOffsetsOptions options);

        /// <summary>
        /// Four shapes follow: no arguments, a partition collection, partitions with options, or
        /// options alone; the two forms without a partition argument give no partition list.
        /// </summary>
        AsyncListPartitionReassignmentsResult ListPartitionReassignments();

        AsyncListPartitionReassignmentsResult ListPartitionReassignments(IReadOnlyCollection<TopicPartition> partitions);

        AsyncListPartitionReassignmentsResult ListPartitionReassignments(IReadOnlyCollection<TopicPartition> partitions, ListPartitionReassignmentsOptions options);

        AsyncListPartitionReassignmentsResult ListPartitionReassignments(ListPartitionReassignmentsOptions options);

        /// <summary>
        /// Each TopicPartition is paired with its own OffsetSpec, so one call can ask for
        /// differently specified offsets per partition.
        /// </summary>
        AsyncListOffsetsResult ListOffsets(IReadOnlyDictionary<TopicPartition, OffsetSpec> topicPartitionOffsets);

        AsyncListOffsetsResult ListOffsets(IReadOnlyDictionary<TopicPartition, OffsetSpec> topicPartitionOffsets, ListOffsetsOptions options);



        AsyncListGroupsResult ListGroups();

        AsyncListGroupsResult ListGroups(ListGroupsOptions options);

        AsyncDescribeConsumerGroupsResult DescribeConsumerGroups(IReadOnlyCollection<string> groupIds);

        AsyncDescribeConsumerGroupsResult DescribeConsumerGroups(IReadOnlyCollection<string> groupIds,
            DescribeConsumerGroupsOptions options);

        /// <summary>
        /// Classic groups are described through a separate method and result type from the consumer
        /// groups above, though both take a collection of group id strings.
        /// </summary>
        AsyncDescribeClassicGroupsResult DescribeClassicGroups(IReadOnlyCollection<string> groupIds);

        AsyncDescribeClassicGroupsResult DescribeClassicGroups(IReadOnlyCollection<string> groupIds,
            DescribeClassicGroupsOptions options);

        /// <summary>
        /// The single-group form takes only an id and no spec; the dictionary overloads take one
        /// ListConsumerGroupOffsetsSpec per group id, so several groups are queried in one call.
        /// </summary>
        AsyncListConsumerGroupOffsetsResult ListConsumerGroupOffsets(string groupId);

        AsyncListConsumerGroupOffsetsResult ListConsumerGroupOffsets(string groupId, ListConsumerGroupOffsetsOptions options);

        AsyncListConsumerGroupOffsetsResult ListConsumerGroupOffsets(IReadOnlyDictionary<string, ListConsumerGroupOffsetsSpec> groupSpecs);

        AsyncListConsumerGroupOffsetsResult ListConsumerGroupOffsets(IReadOnlyDictionary<string, ListConsumerGroupOffsetsSpec> groupSpecs, ListConsumerGroupOffsetsOptions options);

        AsyncDeleteConsumerGroupsResult DeleteConsumerGroups(IReadOnlyCollection<string> groupIds);

        AsyncDeleteConsumerGroupsResult DeleteConsumerGroups(IReadOnlyCollection<string> groupIds, DeleteConsumerGroupsOptions options);

        /// <summary>
        /// Unlike most operations here, this one has no overload without options; the options
        /// argument is part of its only signature.
        /// </summary>
        AsyncRemoveMembersFromConsumerGroupResult RemoveMembersFromConsumerGroup(string groupId, RemoveMembersFromConsumerGroupOptions options);

        AsyncCreateAclsResult CreateAcls(IReadOnlyCollection<AclBinding> acls);

        AsyncCreateAclsResult CreateAcls(IReadOnlyCollection<AclBinding> acls, CreateAclsOptions options);

        AsyncDeleteAclsResult DeleteAcls(IReadOnlyCollection<AclBindingFilter> filters);

        AsyncDeleteAclsResult DeleteAcls(IReadOnlyCollection<AclBindingFilter> filters, DeleteAclsOptions options);

        /// <summary>
        /// CreateAcls and DeleteAcls take collections, while this method takes a single
        /// AclBindingFilter per call.
        /// </summary>
        AsyncDescribeAclsResult DescribeAcls(AclBindingFilter filter);

        AsyncDescribeAclsResult DescribeAcls(AclBindingFilter filter, DescribeAclsOptions options);

        AsyncDescribeClientQuotasResult DescribeClientQuotas(ClientQuotaFilter filter);

        AsyncDescribeClientQuotasResult DescribeClientQuotas(ClientQuotaFilter filter, DescribeClientQuotasOptions options);

        AsyncAlterClientQuotasResult AlterClientQuotas(IReadOnlyCollection<ClientQuotaAlteration> entries);

        AsyncAlterClientQuotasResult AlterClientQuotas(IReadOnlyCollection<ClientQuotaAlteration> entries, AlterClientQuotasOptions options);

        /// <summary>
        /// Three forms follow: no users, an ordered list of user names, or that list plus options.
        /// </summary>
        AsyncDescribeUserScramCredentialsResult DescribeUserScramCredentials();

        AsyncDescribeUserScramCredentialsResult DescribeUserScramCredentials(IReadOnlyList<string> users);

        AsyncDescribeUserScramCredentialsResult DescribeUserScramCredentials(IReadOnlyList<string> users, DescribeUserScramCredentialsOptions options);

        AsyncAlterUserScramCredentialsResult AlterUserScramCredentials(IReadOnlyList<UserScramCredentialAlteration> alterations);

        AsyncAlterUserScramCredentialsResult AlterUserScramCredentials(IReadOnlyList<UserScramCredentialAlteration> alterations, AlterUserScramCredentialsOptions options);

        /// <summary>
        /// Creating a token needs no input other than the optional options object.
        /// </summary>
        AsyncCreateDelegationTokenResult CreateDelegationToken();

        AsyncCreateDelegationTokenResult CreateDelegationToken(CreateDelegationTokenOptions options);

        /// <summary>
        /// The token is identified only by the byte array passed as hmac, and ExpireDelegationToken
        /// below takes the same argument.
        /// </summary>
        AsyncRenewDelegationTokenResult RenewDelegationToken(byte[] hmac);

        AsyncRenewDelegationTokenResult RenewDelegationToken(byte[] hmac, RenewDelegationTokenOptions options);

        AsyncExpireDelegationTokenResult ExpireDelegationToken(byte[] hmac);

        AsyncExpireDelegationTokenResult ExpireDelegationToken(byte[] hmac, ExpireDelegationTokenOptions options);

        AsyncDescribeDelegationTokenResult DescribeDelegationToken();

        AsyncDescribeDelegationTokenResult DescribeDelegationToken(DescribeDelegationTokenOptions options);

        AsyncDescribeFeaturesResult DescribeFeatures();

        AsyncDescribeFeaturesResult DescribeFeatures(DescribeFeaturesOptions options);

        /// <summary>
        /// Updates are keyed by a string name, so each name receives exactly one FeatureUpdate per
        /// call.
        /// </summary>
        AsyncUpdateFeaturesResult UpdateFeatures(IReadOnlyDictionary<string, FeatureUpdate> featureUpdates);

        AsyncUpdateFeaturesResult UpdateFeatures(IReadOnlyDictionary<string, FeatureUpdate> featureUpdates, UpdateFeaturesOptions options);

        /// <summary>
        /// The controller is identified by a single int id.
        /// </summary>
        AsyncUnregisterControllerResult UnregisterController(int controllerId);

        AsyncUnregisterControllerResult UnregisterController(int controllerId, UnregisterControllerOptions options);

        AsyncFenceProducersResult FenceProducers(IReadOnlyCollection<string> transactionalIds);

        AsyncFenceProducersResult FenceProducers(IReadOnlyCollection<string> transactionalIds, FenceProducersOptions options);

        AsyncDescribeTransactionsResult DescribeTransactions(IReadOnlyCollection<string> transactionalIds);

        AsyncDescribeTransactionsResult DescribeTransactions(IReadOnlyCollection<string> transactionalIds, DescribeTransactionsOptions options);

        /// <summary>
        /// Producers are looked up per TopicPartition, and several partitions can be given in one
        /// collection.
        /// </summary>
        AsyncDescribeProducersResult DescribeProducers(IReadOnlyCollection<TopicPartition> partitions);

        AsyncDescribeProducersResult DescribeProducers(IReadOnlyCollection<TopicPartition> partitions, DescribeProducersOptions options);

        AsyncListTransactionsResult ListTransactions();

        AsyncListTransactionsResult ListTransactions(ListTransactionsOptions options);

        /// <summary>
        /// Takes one AbortTransactionSpec, so each call carries a single spec rather than a batch.
        /// </summary>
        AsyncAbortTransactionResult AbortTransaction(AbortTransactionSpec spec);

        AsyncAbortTransactionResult AbortTransaction(AbortTransactionSpec spec, AbortTransactionOptions options);

        /// <summary>
        /// Takes one transactional id string and returns an AsyncTerminateTransactionResult.
        /// </summary>
        AsyncTerminateTransactionResult ForceTerminateTransaction(string transactionalId);

        AsyncTerminateTransactionResult ForceTerminateTransaction(string transactionalId, TerminateTransactionOptions options);


        /// <summary>
        ///     Close the AdminClient and free all resources used by it.
        /// </summary>
        /// <param name="timeout">
        ///     Maximum amount of time to wait for all pending requests to be flushed before exiting.
        /// </param>
        /// <param name="cancellationToken">
        ///     Optional cancellation token.
        /// </param>
        Task Close(TimeSpan timeout, CancellationToken cancellationToken = default);

        /// <summary>
        ///     Close the AdminClient and free all resources used by it.
        /// </summary>
        Task Close(CancellationToken cancellationToken = default);
    }

    /// <summary>
    /// Every number is set explicitly, and UNKNOWN is 7, so default(TransactionState), which is 0,
    /// is ONGOING rather than UNKNOWN.
    /// </summary>
    public enum TransactionState
    {
        ONGOING = 0,
        PREPARE_ABORT = 1,
        PREPARE_COMMIT = 2,
        COMPLETE_ABORT = 3,
        COMPLETE_COMMIT = 4,
        EMPTY = 5,
        PREPARE_EPOCH_FENCE = 6,
        UNKNOWN = 7
    }

    /// <summary>
    /// Backed by a byte, so every member must fit in 0 to 255; UNKNOWN is 0 and therefore the
    /// default value.
    /// </summary>
    public enum ScramMechanism : System.Byte
    {
        UNKNOWN = 0,
        SCRAM_SHA_256 = 1,
        SCRAM_SHA_512 = 2
    }

    /// <summary>
    /// Backed by a byte like ScramMechanism; UNKNOWN is 0, so an unset field reads as UNKNOWN.
    /// </summary>
    public enum UpgradeType : System.Byte
    {
        UNKNOWN = 0,
        UPGRADE = 1,
        SAFE_DOWNGRADE = 2,
        UNSAFE_DOWNGRADE = 3    
    }

    /// <summary>
    /// Backed by int with explicit numbers; SET is 0, so an unset OpType field reads as SET.
    /// </summary>
    public enum OpType
    {
        SET = 0,    
        DELETE = 1,
        APPEND = 2,
        SUBTRACT = 3
    }

}
