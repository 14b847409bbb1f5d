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
//   Group        committed offsets per TopicPartition (offset, leader epoch, metadata).
//   TransactionState  producer id/epoch, state, timeout, partitions in the transaction, offsets sent to it per
//                group (they become the group's committed offsets at commit).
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

struct Partition {
    int32_t id = 0;
    int32_t leader = -1;             // broker id, -1 = none
    int32_t leader_epoch = 0;
    std::vector<int32_t> replicas, isr;
    std::deque<LogRecord> log;       // log.front().offset == log_start_offset (while not empty)
    int64_t log_start_offset = 0;    // DeleteRecords moves it (and drops the records before it)
    int64_t high_watermark = 0;      // the next offset
    std::map<int64_t, int64_t> open_txns;   // producer id -> first offset of its open transaction here

    /// The first offset of the oldest open transaction, else the high watermark.
    int64_t last_stable_offset() const;
    /// The record at offset, or NULL when it is outside [log_start_offset, high_watermark).
    const LogRecord* at(int64_t offset) const;
    LogRecord* at(int64_t offset);
};

struct Topic {
    std::string name;
    Uuid id;
    bool internal = false;
    std::map<std::string, std::string> configs;   // set on the topic; the rest come from broker_defaults
    std::vector<Partition> partitions;
};

struct Broker {
    int32_t id = 0;
    std::string host;
    int32_t port = 9092;
    std::optional<std::string> rack;
    std::string log_dir;             // "/var/lib/kafka/data-<id>"
};

// ---------------------------------------------------------------------------------------------- groups, txns

struct Group {
    std::string id;
    std::map<TopicPartition, OffsetAndMetadata> committed;
};

enum class TxnState {
    Empty, Ongoing, PrepareCommit, PrepareAbort, CompleteCommit, CompleteAbort, Dead, PrepareEpochFence
};
/// "Empty", "Ongoing", "PrepareCommit", ...
const char* txn_state_name(TxnState state);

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
    Uuid new_uuid();
    Group& group(const std::string& id);   // found or added

    /// Marks a partition as part of the transaction; the transaction becomes Ongoing.
    void add_to_transaction(TransactionState& txn, const TopicPartition& tp);
    /// Records offsets sent to the transaction for a group; the transaction becomes Ongoing.
    void add_offsets_to_transaction(TransactionState& txn, const std::string& group_id,
                                    const std::vector<std::pair<TopicPartition, OffsetAndMetadata>>& offsets);
    /// Ends the transaction. Commit: its records become Committed and its offsets the groups' committed
    /// offsets. Abort: its records become Aborted and its offsets are dropped. Either way a control marker is
    /// appended to each of its partitions, the partitions' open transactions of the producer close, and the
    /// state becomes CompleteCommit / CompleteAbort. Notifies `changed`.
    void end_transaction(TransactionState& txn, bool commit);
};

/// The process-wide cluster of a bootstrap.servers value (the same instance for the same string; kept for the
/// life of the process).
std::shared_ptr<Cluster> cluster_for(const std::string& bootstrap);
/// A cluster not in the registry (e.g. owned by a mock admin client).
std::shared_ptr<Cluster> new_private_cluster(const std::string& bootstrap);

}  // namespace kc
