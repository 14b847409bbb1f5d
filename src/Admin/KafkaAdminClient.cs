/*
 * Exposes Kafka administration operations through one sealed class that owns a single native admin
 * client created in the synchronous flavour. Most operations come in pairs: a short overload
 * builds a fresh default options object and forwards to the full overload. The full overload hands
 * its inputs to the matching native method and wraps the native return in the operation's result
 * type through that type's OfClient factory. Several full overloads first pass the inputs and
 * options through an AdminEarlyReturns helper and send its return value to the native call in
 * place of the options. ListTopics builds its result from the returned future and handle directly,
 * and the lifecycle methods delegate to the same native client.
 */
using System;
using System.Collections.Generic;
using Confluent.Kafka.Admin;
using Confluent.Kafka.Common;
using Confluent.Kafka.Common.Acl;
using Confluent.Kafka.Common.Config;
using Confluent.Kafka.Common.Quota;
using Confluent.Kafka.Consumer;
using Confluent.Kafka.Internal;
using Confluent.Kafka.Internal.Interop;

namespace Confluent.Kafka.Admin;

/// <summary>
/// Every public member forwards to _native. The class itself adds only the overload defaults, null
/// checks in the two name-based topic overloads, and the wrapping of native returns into result
/// objects.
/// </summary>
public sealed class KafkaAdminClient : IAdmin, IDisposable
{
    /// <summary>
    /// The one native client shared by every operation and by Close and Dispose. It is readonly, so
    /// it is set only in the constructor and an instance never switches to another client.
    /// </summary>
    private readonly NativeAdminClient _native;

    /// <summary>
    /// Reached through the public Create factory. The configuration dictionary goes unchanged to
    /// NativeAdminClient.Create together with AdminFlavour.Sync, so any failure there surfaces from
    /// this constructor.
    /// </summary>
    internal KafkaAdminClient(IReadOnlyDictionary<string, object> configs)
    {
        _native = NativeAdminClient.Create(configs, AdminFlavour.Sync);
    }

    /// <summary>Creates an admin client from the configuration.</summary>
    public static KafkaAdminClient Create(IReadOnlyDictionary<string, object> configs)
        => new KafkaAdminClient(configs);

    // ---- Topics ----

    public CreateTopicsResult CreateTopics(IReadOnlyCollection<NewTopic> newTopics)
        => CreateTopics(newTopics, new CreateTopicsOptions());

    /// <summary>
    /// newTopics is passed by ref, so AdminEarlyReturns.CreateTopics may replace the caller's
    /// collection. The native call receives whatever collection is left in the variable after that
    /// helper returns, which need not be the one the caller supplied.
    /// </summary>
    public CreateTopicsResult CreateTopics(IReadOnlyCollection<NewTopic> newTopics, CreateTopicsOptions? options)
    {
        var opts = AdminEarlyReturns.CreateTopics(ref newTopics, options);
        // Passes opts: the caller's options when given; for null options, a default when no topic
        // has a name, otherwise null.
        return CreateTopicsResult.OfClient(_native.CreateTopics(newTopics, opts));
    }

    public DeleteTopicsResult DeleteTopics(TopicCollection topics)
        => DeleteTopics(topics, new DeleteTopicsOptions());

    /// <summary>
    /// C# evaluates arguments left to right, so _native.CheckTopicIds runs on the collection before
    /// AdminEarlyReturns.DeleteTopics sees the options, and the helper is never called if the check
    /// throws. The helper still receives the original topics, while the native delete receives the
    /// checked value.
    /// </summary>
    public DeleteTopicsResult DeleteTopics(TopicCollection topics, DeleteTopicsOptions options)
        => DeleteTopicsResult.OfClient(_native.DeleteTopics(_native.CheckTopicIds(topics), AdminEarlyReturns.DeleteTopics(topics, options)));

    public DeleteTopicsResult DeleteTopics(IReadOnlyCollection<string> topics)
        => DeleteTopics(topics, new DeleteTopicsOptions());

    /// <summary>
    /// A null topic list throws ArgumentNullException while the first argument is being evaluated,
    /// before the early-return helper runs, so neither the helper nor the native client is reached
    /// with null. An empty list is not rejected here and goes on to the helper.
    /// </summary>
    public DeleteTopicsResult DeleteTopics(IReadOnlyCollection<string> topics, DeleteTopicsOptions options)
        => DeleteTopicsResult.OfClient(_native.DeleteTopics(topics ?? throw new ArgumentNullException(nameof(topics)), AdminEarlyReturns.DeleteTopics(topics, options)));

    public DescribeTopicsResult DescribeTopics(TopicCollection topics)
        => DescribeTopics(topics, new DescribeTopicsOptions());

    /// <summary>
    /// This uses the same argument order as the TopicCollection delete. The ID check runs first,
    /// AdminEarlyReturns.DescribeTopics then resolves the options, and the native describe is
    /// issued with both results.
    /// </summary>
    public DescribeTopicsResult DescribeTopics(TopicCollection topics, DescribeTopicsOptions options)
        => DescribeTopicsResult.OfClient(_native.DescribeTopics(_native.CheckTopicIds(topics), AdminEarlyReturns.DescribeTopics(topics, options)));

    public DescribeTopicsResult DescribeTopics(IReadOnlyCollection<string> topicNames)
        => DescribeTopics(topicNames, new DescribeTopicsOptions());

    /// <summary>
    /// This mirrors the name-based delete: a null topicNames throws ArgumentNullException before
    /// the helper is evaluated. Otherwise the same list reference goes to both the helper and the
    /// native call.
    /// </summary>
    public DescribeTopicsResult DescribeTopics(IReadOnlyCollection<string> topicNames, DescribeTopicsOptions options)
        => DescribeTopicsResult.OfClient(_native.DescribeTopics(topicNames ?? throw new ArgumentNullException(nameof(topicNames)), AdminEarlyReturns.DescribeTopics(topicNames, options)));

    public ListTopicsResult ListTopics()
        => ListTopics(new ListTopicsOptions());

    /// <summary>
    /// options may be null and is passed through without an early-return helper. Unlike the other
    /// operations, the native call returns a future and handle pair that is deconstructed here. The
    /// future is adapted with SyncAdminFutures.Of, and the result is built with its constructor
    /// rather than an OfClient factory.
    /// </summary>
    public ListTopicsResult ListTopics(ListTopicsOptions? options)
    {
        var (future, native) = _native.ListTopics(options);
        return new ListTopicsResult(SyncAdminFutures.Of(future), native);
    }

    public CreatePartitionsResult CreatePartitions(IReadOnlyDictionary<string, NewPartitions> newPartitions)
        => CreatePartitions(newPartitions, new CreatePartitionsOptions());

    /// <summary>
    /// The partition map is forwarded as given. Only the options go through
    /// AdminEarlyReturns.CreatePartitions, and its return value replaces them in the native call.
    /// </summary>
    public CreatePartitionsResult CreatePartitions(IReadOnlyDictionary<string, NewPartitions> newPartitions, CreatePartitionsOptions options)
        => CreatePartitionsResult.OfClient(_native.CreatePartitions(newPartitions, AdminEarlyReturns.CreatePartitions(newPartitions, options)));

    public DeleteRecordsResult DeleteRecords(IReadOnlyDictionary<TopicPartition, RecordsToDelete> recordsToDelete)
        => DeleteRecords(recordsToDelete, new DeleteRecordsOptions());

    /// <summary>
    /// No early-return helper runs here: both the record map and the options reach the native call
    /// exactly as the caller passed them.
    /// </summary>
    public DeleteRecordsResult DeleteRecords(IReadOnlyDictionary<TopicPartition, RecordsToDelete> recordsToDelete, DeleteRecordsOptions options)
        => DeleteRecordsResult.OfClient(_native.DeleteRecords(recordsToDelete, options));

    public DescribeClusterResult DescribeCluster()
        => DescribeCluster(new DescribeClusterOptions());

    public DescribeClusterResult DescribeCluster(DescribeClusterOptions options)
        => DescribeClusterResult.OfClient(_native.DescribeCluster(options));

    // ---- Config ----

    public ListConfigResourcesResult ListConfigResources()
        => ListConfigResources(Array.Empty<ConfigResourceType>(), new ListConfigResourcesOptions());

    /// <summary>
    /// The parameterless overload lands here with an empty ConfigResourceType array and a new
    /// default options object. The collection, empty or not, is forwarded unchanged, and no
    /// early-return helper runs for this operation.
    /// </summary>
    public ListConfigResourcesResult ListConfigResources(IReadOnlyCollection<ConfigResourceType> configResourceTypes, ListConfigResourcesOptions options)
        => ListConfigResourcesResult.OfClient(_native.ListConfigResources(configResourceTypes, options));

    public DescribeConfigsResult DescribeConfigs(IReadOnlyCollection<ConfigResource> resources)
        => DescribeConfigs(resources, new DescribeConfigsOptions());

    /// <summary>
    /// Only the options pass through AdminEarlyReturns.DescribeConfigs, which also sees the
    /// resource collection. The resources themselves reach the native call unchanged.
    /// </summary>
    public DescribeConfigsResult DescribeConfigs(IReadOnlyCollection<ConfigResource> resources, DescribeConfigsOptions options)
        => DescribeConfigsResult.OfClient(_native.DescribeConfigs(resources, AdminEarlyReturns.DescribeConfigs(resources, options)));

    public AlterConfigsResult IncrementalAlterConfigs(IReadOnlyDictionary<ConfigResource, IReadOnlyCollection<AlterConfigOp>> configs)
        => IncrementalAlterConfigs(configs, new AlterConfigsOptions());

    /// <summary>
    /// The per-resource operation collections go to the native call as given. The options are
    /// replaced by whatever AdminEarlyReturns.IncrementalAlterConfigs returns for those same
    /// configs.
    /// </summary>
    public AlterConfigsResult IncrementalAlterConfigs(IReadOnlyDictionary<ConfigResource, IReadOnlyCollection<AlterConfigOp>> configs, AlterConfigsOptions options)
        => AlterConfigsResult.OfClient(_native.IncrementalAlterConfigs(configs, AdminEarlyReturns.IncrementalAlterConfigs(configs, options)));

    // ---- Log dirs ----

    public DescribeLogDirsResult DescribeLogDirs(IReadOnlyCollection<int> brokers)
        => DescribeLogDirs(brokers, new DescribeLogDirsOptions());

    /// <summary>
    /// Broker IDs are plain ints forwarded as given. As in the other helper-backed operations, the
    /// helper decides which options object the native call receives.
    /// </summary>
    public DescribeLogDirsResult DescribeLogDirs(IReadOnlyCollection<int> brokers, DescribeLogDirsOptions options)
        => DescribeLogDirsResult.OfClient(_native.DescribeLogDirs(brokers, AdminEarlyReturns.DescribeLogDirs(brokers, options)));

    public AlterReplicaLogDirsResult AlterReplicaLogDirs(IReadOnlyDictionary<TopicPartitionReplica, string> replicaAssignment)
        => AlterReplicaLogDirs(replicaAssignment, new AlterReplicaLogDirsOptions());

    /// <summary>
    /// Each replica maps to a target log directory string. The map is forwarded unchanged, and the
    /// options are resolved by AdminEarlyReturns.AlterReplicaLogDirs from that same map.
    /// </summary>
    public AlterReplicaLogDirsResult AlterReplicaLogDirs(IReadOnlyDictionary<TopicPartitionReplica, string> replicaAssignment, AlterReplicaLogDirsOptions options)
        => AlterReplicaLogDirsResult.OfClient(_native.AlterReplicaLogDirs(replicaAssignment, AdminEarlyReturns.AlterReplicaLogDirs(replicaAssignment, options)));

    public DescribeReplicaLogDirsResult DescribeReplicaLogDirs(IReadOnlyCollection<TopicPartitionReplica> replicas)
        => DescribeReplicaLogDirs(replicas, new DescribeReplicaLogDirsOptions());

    public DescribeReplicaLogDirsResult DescribeReplicaLogDirs(IReadOnlyCollection<TopicPartitionReplica> replicas, DescribeReplicaLogDirsOptions options)
        => DescribeReplicaLogDirsResult.OfClient(_native.DescribeReplicaLogDirs(replicas, AdminEarlyReturns.DescribeReplicaLogDirs(replicas, options)));

    // ---- Leaders / reassignments ----

    public ElectLeadersResult ElectLeaders(ElectionType electionType, IReadOnlyCollection<TopicPartition>? partitions)
        => ElectLeaders(electionType, partitions, new ElectLeadersOptions());

    /// <summary>
    /// partitions is nullable, and both overloads pass a null straight to the native call. No
    /// helper or null check runs here, so the native client alone decides what a null partition set
    /// means.
    /// </summary>
    public ElectLeadersResult ElectLeaders(ElectionType electionType, IReadOnlyCollection<TopicPartition>? partitions, ElectLeadersOptions options)
        => ElectLeadersResult.OfClient(_native.ElectLeaders(electionType, partitions, options));

    public AlterPartitionReassignmentsResult AlterPartitionReassignments(IReadOnlyDictionary<TopicPartition, NewPartitionReassignment> reassignments)
        => AlterPartitionReassignments(reassignments, new AlterPartitionReassignmentsOptions());

    public AlterPartitionReassignmentsResult AlterPartitionReassignments(IReadOnlyDictionary<TopicPartition, NewPartitionReassignment> reassignments, AlterPartitionReassignmentsOptions options)
        => AlterPartitionReassignmentsResult.OfClient(_native.AlterPartitionReassignments(reassignments, options));

    public AlterConsumerGroupOffsetsResult AlterConsumerGroupOffsets(string groupId, IReadOnlyDictionary<TopicPartition, OffsetAndMetadata> offsets)
        => AlterConsumerGroupOffsets(groupId, offsets, new AlterConsumerGroupOffsetsOptions());

    /// <summary>
    /// groupId and the offsets map reach the native call unchanged. This class checks neither of
    /// them for null.
    /// </summary>
    public AlterConsumerGroupOffsetsResult AlterConsumerGroupOffsets(string groupId, IReadOnlyDictionary<TopicPartition, OffsetAndMetadata> offsets, AlterConsumerGroupOffsetsOptions options)
        => AlterConsumerGroupOffsetsResult.OfClient(_native.AlterConsumerGroupOffsets(groupId, offsets, options));

    public DeleteConsumerGroupOffsetsResult DeleteConsumerGroupOffsets(string groupId, IReadOnlyCollection<TopicPartition> partitions)
        => DeleteConsumerGroupOffsets(groupId, partitions, new DeleteConsumerGroupOffsetsOptions());

    public DeleteConsumerGroupOffsetsResult DeleteConsumerGroupOffsets(string groupId, IReadOnlyCollection<TopicPartition> partitions, DeleteConsumerGroupOffsetsOptions options)
        => DeleteConsumerGroupOffsetsResult.OfClient(_native.DeleteConsumerGroupOffsets(groupId, partitions, options));

    /// <summary>
    /// Routes to the options-only overload, which passes null partitions rather than an empty
    /// collection.
    /// </summary>
    public ListPartitionReassignmentsResult ListPartitionReassignments()
        => ListPartitionReassignments(new ListPartitionReassignmentsOptions());

    public ListPartitionReassignmentsResult ListPartitionReassignments(IReadOnlyCollection<TopicPartition> partitions)
        => ListPartitionReassignments(partitions, new ListPartitionReassignmentsOptions());

    /// <summary>
    /// The explicit partition collection goes through AdminEarlyReturns.ListPartitionReassignments
    /// together with the options, unlike in the options-only overload below.
    /// </summary>
    public ListPartitionReassignmentsResult ListPartitionReassignments(IReadOnlyCollection<TopicPartition> partitions, ListPartitionReassignmentsOptions options)
        => ListPartitionReassignmentsResult.OfClient(_native.ListPartitionReassignments(partitions, AdminEarlyReturns.ListPartitionReassignments(partitions, options)));

    /// <summary>
    /// Sends null for partitions and skips the early-return helper, so the options reach the native
    /// call exactly as given.
    /// </summary>
    public ListPartitionReassignmentsResult ListPartitionReassignments(ListPartitionReassignmentsOptions options)
        => ListPartitionReassignmentsResult.OfClient(_native.ListPartitionReassignments(null, options));

    // ---- Offsets ----

    public ListOffsetsResult ListOffsets(IReadOnlyDictionary<TopicPartition, OffsetSpec> topicPartitionOffsets)
        => ListOffsets(topicPartitionOffsets, new ListOffsetsOptions());

    public ListOffsetsResult ListOffsets(IReadOnlyDictionary<TopicPartition, OffsetSpec> topicPartitionOffsets, ListOffsetsOptions options)
        => ListOffsetsResult.OfClient(_native.ListOffsets(topicPartitionOffsets, options));

    // ---- Consumer groups ----

    public ListGroupsResult ListGroups()
        => ListGroups(new ListGroupsOptions());

    public ListGroupsResult ListGroups(ListGroupsOptions options)
        => ListGroupsResult.OfClient(_native.ListGroups(options));

    public DescribeConsumerGroupsResult DescribeConsumerGroups(IReadOnlyCollection<string> groupIds)
        => DescribeConsumerGroups(groupIds, new DescribeConsumerGroupsOptions());

    public DescribeConsumerGroupsResult DescribeConsumerGroups(IReadOnlyCollection<string> groupIds, DescribeConsumerGroupsOptions options)
        => DescribeConsumerGroupsResult.OfClient(_native.DescribeConsumerGroups(groupIds, options));

    public DescribeClassicGroupsResult DescribeClassicGroups(IReadOnlyCollection<string> groupIds)
        => DescribeClassicGroups(groupIds, new DescribeClassicGroupsOptions());

    public DescribeClassicGroupsResult DescribeClassicGroups(IReadOnlyCollection<string> groupIds, DescribeClassicGroupsOptions options)
        => DescribeClassicGroupsResult.OfClient(_native.DescribeClassicGroups(groupIds, options));

    public ListConsumerGroupOffsetsResult ListConsumerGroupOffsets(string groupId)
        => ListConsumerGroupOffsets(groupId, new ListConsumerGroupOffsetsOptions());

    public ListConsumerGroupOffsetsResult ListConsumerGroupOffsets(string groupId, ListConsumerGroupOffsetsOptions options)
        => ListConsumerGroupOffsetsResult.OfClient(_native.ListConsumerGroupOffsets(groupId, options));

    public ListConsumerGroupOffsetsResult ListConsumerGroupOffsets(IReadOnlyDictionary<string, ListConsumerGroupOffsetsSpec> groupSpecs)
        => ListConsumerGroupOffsets(groupSpecs, new ListConsumerGroupOffsetsOptions());

    /// <summary>
    /// This overload takes specs keyed by group ID and shares its options type with the
    /// single-group overload above. The map goes to the native call without a helper or a null
    /// check.
    /// </summary>
    public ListConsumerGroupOffsetsResult ListConsumerGroupOffsets(IReadOnlyDictionary<string, ListConsumerGroupOffsetsSpec> groupSpecs, ListConsumerGroupOffsetsOptions options)
        => ListConsumerGroupOffsetsResult.OfClient(_native.ListConsumerGroupOffsets(groupSpecs, options));

    public DeleteConsumerGroupsResult DeleteConsumerGroups(IReadOnlyCollection<string> groupIds)
        => DeleteConsumerGroups(groupIds, new DeleteConsumerGroupsOptions());

    public DeleteConsumerGroupsResult DeleteConsumerGroups(IReadOnlyCollection<string> groupIds, DeleteConsumerGroupsOptions options)
        => DeleteConsumerGroupsResult.OfClient(_native.DeleteConsumerGroups(groupIds, options));

    /// <summary>
    /// This is the only operation here with no default-options overload, so callers must always
    /// supply options. The same options object is passed twice, once to the native call and again
    /// to RemoveMembersFromConsumerGroupResult.OfClient, so the result is built with access to it.
    /// </summary>
    public RemoveMembersFromConsumerGroupResult RemoveMembersFromConsumerGroup(string groupId, RemoveMembersFromConsumerGroupOptions options)
        => RemoveMembersFromConsumerGroupResult.OfClient(_native.RemoveMembersFromConsumerGroup(groupId, options), options);

    // ---- ACLs ----

    public CreateAclsResult CreateAcls(IReadOnlyCollection<AclBinding> acls)
        => CreateAcls(acls, new CreateAclsOptions());

    public CreateAclsResult CreateAcls(IReadOnlyCollection<AclBinding> acls, CreateAclsOptions options)
        => CreateAclsResult.OfClient(_native.CreateAcls(acls, options));

    public DeleteAclsResult DeleteAcls(IReadOnlyCollection<AclBindingFilter> filters)
        => DeleteAcls(filters, new DeleteAclsOptions());

    public DeleteAclsResult DeleteAcls(IReadOnlyCollection<AclBindingFilter> filters, DeleteAclsOptions options)
        => DeleteAclsResult.OfClient(_native.DeleteAcls(filters, options));

    public DescribeAclsResult DescribeAcls(AclBindingFilter filter)
        => DescribeAcls(filter, new DescribeAclsOptions());

    /// <summary>
    /// Unlike CreateAcls and DeleteAcls, the describe path resolves its options through
    /// AdminEarlyReturns.DescribeAcls with the filter before the native call.
    /// </summary>
    public DescribeAclsResult DescribeAcls(AclBindingFilter filter, DescribeAclsOptions options)
        => DescribeAclsResult.OfClient(_native.DescribeAcls(filter, AdminEarlyReturns.DescribeAcls(filter, options)));

    // ---- Quotas ----

    public DescribeClientQuotasResult DescribeClientQuotas(ClientQuotaFilter filter)
        => DescribeClientQuotas(filter, new DescribeClientQuotasOptions());

    public DescribeClientQuotasResult DescribeClientQuotas(ClientQuotaFilter filter, DescribeClientQuotasOptions options)
        => DescribeClientQuotasResult.OfClient(_native.DescribeClientQuotas(filter, options));

    public AlterClientQuotasResult AlterClientQuotas(IReadOnlyCollection<ClientQuotaAlteration> entries)
        => AlterClientQuotas(entries, new AlterClientQuotasOptions());

    public AlterClientQuotasResult AlterClientQuotas(IReadOnlyCollection<ClientQuotaAlteration> entries, AlterClientQuotasOptions options)
        => AlterClientQuotasResult.OfClient(_native.AlterClientQuotas(entries, options));

    // ---- SCRAM ----

    public DescribeUserScramCredentialsResult DescribeUserScramCredentials()
        => DescribeUserScramCredentials(null, new DescribeUserScramCredentialsOptions());

    /// <summary>
    /// The parameterless overload passes null for users, and both overloads forward a null list
    /// unchanged to the native call.
    /// </summary>
    public DescribeUserScramCredentialsResult DescribeUserScramCredentials(IReadOnlyList<string>? users)
        => DescribeUserScramCredentials(users, new DescribeUserScramCredentialsOptions());

    public DescribeUserScramCredentialsResult DescribeUserScramCredentials(IReadOnlyList<string>? users, DescribeUserScramCredentialsOptions options)
        => DescribeUserScramCredentialsResult.OfClient(_native.DescribeUserScramCredentials(users, options));

    public AlterUserScramCredentialsResult AlterUserScramCredentials(IReadOnlyList<UserScramCredentialAlteration> alterations)
        => AlterUserScramCredentials(alterations, new AlterUserScramCredentialsOptions());

    public AlterUserScramCredentialsResult AlterUserScramCredentials(IReadOnlyList<UserScramCredentialAlteration> alterations, AlterUserScramCredentialsOptions options)
        => AlterUserScramCredentialsResult.OfClient(_native.AlterUserScramCredentials(alterations, options));

    // ---- Delegation tokens ----

    public CreateDelegationTokenResult CreateDelegationToken()
        => CreateDelegationToken(new CreateDelegationTokenOptions());

    public CreateDelegationTokenResult CreateDelegationToken(CreateDelegationTokenOptions options)
        => CreateDelegationTokenResult.OfClient(_native.CreateDelegationToken(options));

    /// <summary>
    /// Renew and expire both identify the token by its hmac bytes and forward them to the native
    /// client without any check in this class.
    /// </summary>
    public RenewDelegationTokenResult RenewDelegationToken(byte[] hmac)
        => RenewDelegationToken(hmac, new RenewDelegationTokenOptions());

    public RenewDelegationTokenResult RenewDelegationToken(byte[] hmac, RenewDelegationTokenOptions options)
        => RenewDelegationTokenResult.OfClient(_native.RenewDelegationToken(hmac, options));

    public ExpireDelegationTokenResult ExpireDelegationToken(byte[] hmac)
        => ExpireDelegationToken(hmac, new ExpireDelegationTokenOptions());

    public ExpireDelegationTokenResult ExpireDelegationToken(byte[] hmac, ExpireDelegationTokenOptions options)
        => ExpireDelegationTokenResult.OfClient(_native.ExpireDelegationToken(hmac, options));

    public DescribeDelegationTokenResult DescribeDelegationToken()
        => DescribeDelegationToken(new DescribeDelegationTokenOptions());

    public DescribeDelegationTokenResult DescribeDelegationToken(DescribeDelegationTokenOptions options)
        => DescribeDelegationTokenResult.OfClient(_native.DescribeDelegationToken(options));

    // ---- Features ----

    public DescribeFeaturesResult DescribeFeatures()
        => DescribeFeatures(new DescribeFeaturesOptions());

    public DescribeFeaturesResult DescribeFeatures(DescribeFeaturesOptions options)
        => DescribeFeaturesResult.OfClient(_native.DescribeFeatures(options));

    public UpdateFeaturesResult UpdateFeatures(IReadOnlyDictionary<string, FeatureUpdate> featureUpdates)
        => UpdateFeatures(featureUpdates, new UpdateFeaturesOptions());

    /// <summary>
    /// Feature updates are keyed by feature name. AdminEarlyReturns.UpdateFeatures resolves the
    /// options from the same map before the native call.
    /// </summary>
    public UpdateFeaturesResult UpdateFeatures(IReadOnlyDictionary<string, FeatureUpdate> featureUpdates, UpdateFeaturesOptions options)
        => UpdateFeaturesResult.OfClient(_native.UpdateFeatures(featureUpdates, AdminEarlyReturns.UpdateFeatures(featureUpdates, options)));

    public UnregisterControllerResult UnregisterController(int controllerId)
        => UnregisterController(controllerId, new UnregisterControllerOptions());

    public UnregisterControllerResult UnregisterController(int controllerId, UnregisterControllerOptions options)
        => UnregisterControllerResult.OfClient(_native.UnregisterController(controllerId, options));

    // ---- Transactions ----

    public FenceProducersResult FenceProducers(IReadOnlyCollection<string> transactionalIds)
        => FenceProducers(transactionalIds, new FenceProducersOptions());

    public FenceProducersResult FenceProducers(IReadOnlyCollection<string> transactionalIds, FenceProducersOptions options)
        => FenceProducersResult.OfClient(_native.FenceProducers(transactionalIds, options));

    public DescribeTransactionsResult DescribeTransactions(IReadOnlyCollection<string> transactionalIds)
        => DescribeTransactions(transactionalIds, new DescribeTransactionsOptions());

    public DescribeTransactionsResult DescribeTransactions(IReadOnlyCollection<string> transactionalIds, DescribeTransactionsOptions options)
        => DescribeTransactionsResult.OfClient(_native.DescribeTransactions(transactionalIds, options));

    public DescribeProducersResult DescribeProducers(IReadOnlyCollection<TopicPartition> partitions)
        => DescribeProducers(partitions, new DescribeProducersOptions());

    public DescribeProducersResult DescribeProducers(IReadOnlyCollection<TopicPartition> partitions, DescribeProducersOptions options)
        => DescribeProducersResult.OfClient(_native.DescribeProducers(partitions, options));

    public ListTransactionsResult ListTransactions()
        => ListTransactions(new ListTransactionsOptions());

    public ListTransactionsResult ListTransactions(ListTransactionsOptions options)
        => ListTransactionsResult.OfClient(_native.ListTransactions(options));

    public AbortTransactionResult AbortTransaction(AbortTransactionSpec spec)
        => AbortTransaction(spec, new AbortTransactionOptions());

    public AbortTransactionResult AbortTransaction(AbortTransactionSpec spec, AbortTransactionOptions options)
        => AbortTransactionResult.OfClient(_native.AbortTransaction(spec, options));

    public TerminateTransactionResult ForceTerminateTransaction(string transactionalId)
        => ForceTerminateTransaction(transactionalId, new TerminateTransactionOptions());

    public TerminateTransactionResult ForceTerminateTransaction(string transactionalId, TerminateTransactionOptions options)
        => TerminateTransactionResult.OfClient(_native.ForceTerminateTransaction(transactionalId, options));

    // ---- Lifecycle ----

    public void Close() => _native.Close();

    /// <summary>
    /// The timed close calls the native CloseSync, while the parameterless Close calls the native
    /// Close. Both act on the shared native client.
    /// </summary>
    public void Close(TimeSpan timeout) => _native.CloseSync(timeout);

    /// <summary>
    /// Dispose has no state of its own to release and forwards to the native client's Dispose. It
    /// does not call either Close overload first.
    /// </summary>
    public void Dispose() => _native.Dispose();
}
