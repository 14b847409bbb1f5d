// Stand-in for the native client core `confluent_kafka`, written for this project: the in-memory cluster that
// the producer, consumer and admin stand-ins share. All of its state is in the process; nothing leaves it.
//
// Model (everything is plain data; read and change it only with Cluster::mutex held):
//   Cluster      one per distinct bootstrap.servers string (cluster_for), or private (new_private_cluster).
//                brokers (one per bootstrap entry, ids from 0), cluster id, controller id, broker defaults,
//                topics by name, groups by id, transactions by transactional.id.
//   Topic        name, Uuid id, internal flag, configs set on the topic (over broker_defaults), partitions.
//   Partition    leader / replicas / isr (broker ids), leader epoch, the log (a deque whose front has offset
//                log_start_offset), high_watermark (= next offset), open transactions (producer id -> first
//                offset of its open transaction here), last_stable_offset().
//   LogRecord    offset, timestamp + type, key/value (optional bytes), headers (optional values), producer
//                id/epoch, transactional flag, txn state (None/Open/Committed/Aborted), and `control` for the
//                commit/abort markers a transaction end writes (a marker takes an offset but is no data record).
//   Group        committed offsets per TopicPartition (offset, leader epoch, metadata); the members of its
//                consumers (member id, client id, host, group instance id, subscription, assignment), generation,
//                state, protocol type "consumer" and assignor "range" once a member joined (consumer.cpp keeps
//                them; rebalance_group recomputes the assignment).
//   TransactionState  producer id/epoch, state, timeout, partitions in the transaction, offsets sent to it per
//                group (they become the group's committed offsets at commit).
//   Security state  ACL bindings, client quotas per entity, SCRAM credentials per user and mechanism, delegation
//                tokens, feature levels with their supported ranges, controller ids (admin_security.cpp).
//   Records state  a partition's pending reassignment and its replicas' log dirs; dynamic broker configs
//                (admin_records.cpp).
//
// Readers: read_uncommitted sees offsets [log_start_offset, high_watermark); read_committed sees offsets below
// last_stable_offset() and skips records whose txn is Aborted. Both skip control markers.
// `changed` is notified (notify_all) on every append, transaction end, and any other change made through the
// methods below; consumers wait on it for records.
#pragma once

#include "core.h"

#include <map>
#include <set>

namespace kc {

// ---------------------------------------------------------------------------------------------- bytes, headers

/// Interop/KafkaBytes.cs: { data, len }; data NULL = null bytes; a present empty buffer has a non-NULL data.
struct KafkaBytes {
    const uint8_t* data;
    int32_t len;
};

/// Optional bytes: nullopt = null (absent), an empty vector = present but empty.
using Bytes = std::optional<std::vector<uint8_t>>;

/// Copies borrowed bytes (NULL pointer or NULL data = null).
Bytes copy_bytes(const KafkaBytes* bytes);
/// A borrowed view of b (null -> data NULL; empty -> a non-NULL data with len 0).
KafkaBytes view_bytes(const Bytes& b);
/// -1 for null bytes, else the length.
inline int32_t size_of(const Bytes& b) { return b ? static_cast<int32_t>(b->size()) : -1; }

/// One record header; also the handle type of a RecordHeader and of a Header view (the same pointer).
struct Header {
    std::string key;
    Bytes value;
};

/// A header set (RecordHeadersNew); RecordHeadersAsHeaders returns the same pointer as the Headers view.
struct RecordHeaders {
    std::vector<Header> items;
};

// ---------------------------------------------------------------------------------------------- group metadata

/// The consumer-group-metadata handle a producer receives in SendOffsetsToTransaction. Whoever makes such a
/// handle (the consumer's own snapshot, or ConsumerGroupMetadataNew, which reads the managed getters once at
/// creation) makes one of these.
struct ConsumerGroupMetadata {
    std::string group_id;
    int32_t generation_id = -1;
    std::string member_id;
    std::optional<std::string> group_instance_id;
};

// ---------------------------------------------------------------------------------------------- log

/// TimestampType as the protocol numbers it.
enum class TimestampType : int32_t { NoTimestamp = -1, CreateTime = 0, LogAppendTime = 1 };

/// Where a record's transaction stands (None for records written outside a transaction).
enum class RecordTxn : int8_t { None, Open, Committed, Aborted };

/// A control marker written when a transaction ends (None for data records).
enum class ControlKind : int8_t { None, Commit, Abort };

struct LogRecord {
    int64_t offset = -1;
    int64_t timestamp = -1;
    TimestampType timestamp_type = TimestampType::CreateTime;
    Bytes key, value;
    std::vector<Header> headers;
    int32_t leader_epoch = 0;        // the partition's leader epoch when appended
    int64_t producer_id = -1;
    int16_t producer_epoch = -1;
    bool transactional = false;
    RecordTxn txn = RecordTxn::None;
    ControlKind control = ControlKind::None;
};

/// A pending partition reassignment (admin_records.cpp). While pending, the partition's replicas are the target
/// followed by the original replicas not in it, and its isr the original replicas; it completes (replicas and isr =
/// target, a leader outside the target hands over to the target's first) once its adding replicas caught up, a
/// fixed time after it started (see admin_records.cpp). Without adding replicas it completes at once.
struct Reassignment {
    std::vector<int32_t> original, target;
    int64_t started_ms = 0;          // steady clock
};

struct Partition {
    int32_t id = 0;
    int32_t leader = -1;             // broker id, -1 = none
    int32_t leader_epoch = 0;
    std::vector<int32_t> replicas, isr;
    std::deque<LogRecord> log;       // log.front().offset == log_start_offset (while not empty)
    int64_t log_start_offset = 0;    // DeleteRecords moves it (and drops the records before it)
    int64_t high_watermark = 0;      // the next offset
    std::map<int64_t, int64_t> open_txns;   // producer id -> first offset of its open transaction here

    // ---- reassignment and replica log dirs (admin_records.cpp)
    std::optional<Reassignment> reassignment;          // the pending one, if any
    std::map<int32_t, std::string> replica_log_dirs;   // broker id -> log dir of its replica (absent: its log_dir)

    /// The first offset of the oldest open transaction, else the high watermark.
    int64_t last_stable_offset() const;
    /// The record at offset, or NULL when it is outside [log_start_offset, high_watermark).
    const LogRecord* at(int64_t offset) const;
    LogRecord* at(int64_t offset);
    /// Drops the records before offset, which becomes the log start offset.
    void truncate_before(int64_t offset);
};

struct Topic {
    std::string name;
    Uuid id;
    bool internal = false;
    std::map<std::string, std::string> configs;   // set on the topic; the rest come from broker_defaults
    std::vector<Partition> partitions;

    // ---- mock admin client controls (mock_admin.cpp sets them; ListTopics and DescribeTopics honour them)
    bool marked_for_deletion = false;   // MarkTopicForDeletion: no longer listed or described
    int32_t fetches_until_visible = 0;  // SetFetchesRemainingUntilVisible: hidden while > 0
    /// One metadata fetch (a listing, or a description of this topic): true when the topic is visible; a hidden
    /// topic that is not marked for deletion has one fetch fewer to go.
    bool fetch_visible()
    {
        if (marked_for_deletion) return false;
        if (fetches_until_visible <= 0) return true;
        --fetches_until_visible;
        return false;
    }
};

struct Broker {
    int32_t id = 0;
    std::string host;
    int32_t port = 9092;
    std::optional<std::string> rack;
    std::string log_dir;             // "/var/lib/kafka/data-<id>"

    // ---- mock admin client (mock_admin.cpp): a broker with several log dirs (MockAdminClient.Builder.BrokerLogDirs)
    std::vector<std::string> more_log_dirs;   // its log dirs after log_dir, each a log dir of the broker like it
};

// ---------------------------------------------------------------------------------------------- groups, txns

/// A consumer group's state as a describe reports it.
enum class GroupState { Empty, PreparingRebalance, CompletingRebalance, Stable, Dead };

/// One member of a consumer group (a subscribed consumer that joined at its poll).
struct GroupMember {
    std::string member_id;                        // "<client id or group instance id>-<uuid>"
    std::string client_id;
    std::string host;                             // "/127.0.0.1"
    std::optional<std::string> group_instance_id; // static membership
    std::vector<std::string> subscription;        // the subscribed topics that exist (a pattern's matches)
    std::vector<TopicPartition> assignment;       // its range assignment in the current generation
    int32_t synced_generation = -1;               // the generation whose assignment it has taken up
    bool orphaned = false;                        // its consumer closed without leaving the group: it is removed
    int64_t orphaned_at_ms = -1;                  //   once session_timeout_ms passed (steady clock)
    int32_t session_timeout_ms = 45000;
};

struct Group {
    std::string id;
    std::map<TopicPartition, OffsetAndMetadata> committed;
    std::vector<GroupMember> members;             // in join order
    int32_t generation = 0;                       // bumped by every rebalance
    /// Empty without members; PreparingRebalance after a rebalance until every member took up the new assignment
    /// (at its next poll); then Stable.
    GroupState state = GroupState::Empty;
    std::string protocol_type;                    // "consumer" once a member joined ("" for offsets only)
    std::string protocol;                         // the assignor: "range" once a member joined
    int32_t type = 2;                             // GroupType code of the group.protocol its first member joined
                                                  //   with: 1 CONSUMER, 2 CLASSIC (also for offsets only)
};

enum class TxnState {
    Empty, Ongoing, PrepareCommit, PrepareAbort, CompleteCommit, CompleteAbort, Dead, PrepareEpochFence
};

struct TransactionState {
    std::string transactional_id;
    int64_t producer_id = -1;
    int16_t producer_epoch = -1;
    TxnState state = TxnState::Empty;
    int32_t timeout_ms = 60000;
    int64_t start_ms = -1;           // wall clock when it became Ongoing; -1 when none is open
    std::set<TopicPartition> partitions;
    std::map<std::string, std::map<TopicPartition, OffsetAndMetadata>> offsets;   // per group, until the end
};

// ---------------------------------------------------------------------------------------------- security state

// ACL bindings, client quotas, SCRAM credentials, delegation tokens and feature levels, kept for the admin
// operations of admin_security.cpp (which also uses the ACL structs and DelegationTokenState as its handles).
// Enum codes as the managed enums number them: resource type 0..7, pattern type 0..4 (1 ANY, 2 MATCH,
// 3 LITERAL, 4 PREFIXED), operation 0..15, permission type 0..3 (0 UNKNOWN, 1 ANY, 2 DENY, 3 ALLOW).

struct ResourcePattern {
    int8_t resource_type = 0;
    std::string name;
    int8_t pattern_type = 0;
};

struct AccessControlEntry {
    std::string principal, host;
    int8_t operation = 0, permission = 0;
};

struct AclBinding {
    ResourcePattern pattern;
    AccessControlEntry entry;
};

/// A client quota entity: entity type ("user", "client-id", "ip") -> name (nullopt = the type's default entity).
using QuotaEntity = std::map<std::string, std::optional<std::string>>;

/// One SCRAM credential of a user (per mechanism: 1 = SCRAM-SHA-256, 2 = SCRAM-SHA-512).
struct ScramCredential {
    int32_t iterations = 0;
    std::vector<uint8_t> salt, salted_password;
};

struct KafkaPrincipal {
    std::string type, name;
    bool token_authenticated = false;
};

/// A delegation token: its id, HMAC, principals and times (ms since the epoch).
struct DelegationTokenState {
    std::string token_id;
    std::vector<uint8_t> hmac;
    KafkaPrincipal owner, requester;
    std::vector<KafkaPrincipal> renewers;
    int64_t issue_ms = 0, max_ms = 0, expiry_ms = 0;
};

/// A feature's supported version range and its finalized level (0 = not finalized).
struct FeatureLevel {
    int16_t min_supported = 0, max_supported = 0, level = 0;
};

// ---------------------------------------------------------------------------------------------- cluster

class Cluster {
public:
    /// Brokers from the bootstrap entries "host:port,host:port" (a "scheme://" prefix is dropped; no port =
    /// 9092); at least one broker ("localhost:9092" for an empty string).
    explicit Cluster(const std::string& bootstrap);
    Cluster(const Cluster&) = delete;
    Cluster& operator=(const Cluster&) = delete;

    const std::string bootstrap;

    std::mutex mutex;                       // guards everything below
    std::condition_variable changed;        // notify_all on every append, transaction end, other change

    std::string cluster_id;
    int32_t controller_id = 0;
    std::vector<Broker> brokers;
    std::map<std::string, std::string> broker_defaults;   // topic config defaults (num.partitions, ...)
    std::map<std::string, Topic> topics;
    std::map<std::string, Group> groups;
    std::map<std::string, TransactionState> transactions;
    int64_t next_producer_id = 1000;

    // ---- security state (admin_security.cpp)
    std::vector<AclBinding> acls;                                     // no two equal
    std::map<QuotaEntity, std::map<std::string, double>> quotas;       // entity -> quota key -> value
    std::map<std::string, std::map<int8_t, ScramCredential>> scram_credentials;   // user -> mechanism -> credential
    std::vector<DelegationTokenState> delegation_tokens;
    std::map<std::string, FeatureLevel> features{{"kraft.version", {0, 1, 1}}, {"metadata.version", {1, 25, 25}}};
    int64_t features_epoch = 0;                                       // bumped by every applied feature update
    std::optional<std::vector<int32_t>> controllers;                  // controller ids; unset = every broker id

    // ---- dynamic broker configs (admin_records.cpp): broker id -> broker config name -> value, set by
    // IncrementalAlterConfigs on a BROKER resource (the defaults are broker_defaults and a table there)
    std::map<int32_t, std::map<std::string, std::string>> broker_configs;

    // ---- mock admin client (mock_admin.cpp): UpdateConsumerGroupOffsets names no group, so its offsets are
    // committed offsets of every group id, known or not: the update writes them into the groups that exist, a group
    // added later starts from them (group), and a group id that no group has lists them (group_offsets below).
    std::map<TopicPartition, OffsetAndMetadata> mock_group_offsets;

    // ---- everything below: call with `mutex` held

    Topic* find_topic(const std::string& name);
    Topic* find_topic_by_id(const Uuid& id);
    Partition* find_partition(const TopicPartition& tp);
    const Broker* broker(int32_t id) const;
    /// The node of a broker id (id -1 host "" when unknown).
    Node node(int32_t broker_id) const;
    PartitionInfo partition_info(const Topic& topic, const Partition& partition) const;
    TopicPartitionInfo topic_partition_info(const Partition& partition) const;
    /// The topic's own value of key, else the broker default, else "".
    std::string topic_config(const Topic& topic, const std::string& key) const;

    /// Adds a topic (the caller checks that the name is free): partitions get replication_factor replicas
    /// (at most the broker count), spread round-robin over the brokers; the first replica leads.
    Topic& create_topic(const std::string& name, int32_t partitions, int16_t replication_factor,
                        std::map<std::string, std::string> configs = {});
    /// Adds partitions to a topic up to `total`, spread like create_topic.
    void add_partitions(Topic& topic, int32_t total, int16_t replication_factor);
    /// The topic a producer writes to: the existing one, or a new one with num.partitions partitions
    /// (auto-create).
    Topic& topic_for_write(const std::string& name);

    /// Appends the record to the partition: sets its offset (the high watermark), leader epoch and, for an
    /// Open transactional record, the partition's open transaction of its producer. Notifies `changed`.
    /// Returns the offset.
    int64_t append(Partition& partition, LogRecord record);

    int64_t new_producer_id();
    /// Bumps the transactional id's producer epoch; once the epoch is exhausted, a new producer id with epoch 0.
    void bump_epoch(TransactionState& txn);
    Uuid new_uuid();
    Group& group(const std::string& id);   // found or added

    /// Marks a partition as part of the transaction; the transaction becomes Ongoing.
    void add_to_transaction(TransactionState& txn, const TopicPartition& tp);
    /// Records offsets sent to the transaction for a group; the transaction becomes Ongoing.
    void add_offsets_to_transaction(TransactionState& txn, const std::string& group_id,
                                    const std::vector<std::pair<TopicPartition, OffsetAndMetadata>>& offsets);
    /// Writes a commit or abort marker for a producer on the partition: its open records there become Committed /
    /// Aborted and its open transaction there closes. Notifies `changed`.
    void write_marker(Partition& partition, int64_t producer_id, int16_t producer_epoch, bool commit);
    /// Ends the transaction. Commit: its records become Committed and its offsets the groups' committed
    /// offsets. Abort: its records become Aborted and its offsets are dropped. Either way a control marker is
    /// appended to each of its partitions, the partitions' open transactions of the producer close, and the
    /// state becomes CompleteCommit / CompleteAbort. Notifies `changed`.
    void end_transaction(TransactionState& txn, bool commit);
};

/// Recomputes the range assignment of the group's members over their subscriptions and bumps its generation; the
/// state becomes Empty without members, else PreparingRebalance until every member took up the new assignment at
/// its next poll (a member removed from `members` finds out at its next poll: its partitions are lost and it joins
/// again). Notifies `changed`. Call with Cluster::mutex held (consumer.cpp).
void rebalance_group(Cluster& cluster, Group& group);
/// The coordinator's session expiry: drops the members whose consumer closed without leaving once their session
/// timed out, and rebalances the group if any went. Call with Cluster::mutex held (consumer.cpp).
void expire_orphans(Cluster& cluster, Group& group);

/// The committed offsets of group id `id` as ListConsumerGroupOffsets reports them: the group's own commits, or,
/// when the cluster has no such group, the mock admin client's Cluster::mock_group_offsets (empty except on a
/// mock's cluster). Call with Cluster::mutex held (mock_admin.cpp).
std::map<TopicPartition, OffsetAndMetadata> group_offsets(const Cluster& cluster, const std::string& id);

/// The process-wide cluster of a bootstrap.servers value (the same instance for the same string; kept for the
/// life of the process).
std::shared_ptr<Cluster> cluster_for(const std::string& bootstrap);
/// A cluster not in the registry (e.g. owned by a mock admin client).
std::shared_ptr<Cluster> new_private_cluster(const std::string& bootstrap);

}  // namespace kc
