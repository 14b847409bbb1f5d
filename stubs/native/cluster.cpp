// Stand-in for the native client core `confluent_kafka`, written for this project: the in-memory cluster
// (see cluster.h). All of its state is in the process.
#include "cluster.h"

#include <algorithm>
#include <cstdlib>
#include <random>

namespace kc {

// ---------------------------------------------------------------------------------------------- bytes

Bytes copy_bytes(const KafkaBytes* bytes)
{
    if (!bytes || !bytes->data) return std::nullopt;
    return std::vector<uint8_t>(bytes->data, bytes->data + (bytes->len > 0 ? bytes->len : 0));
}

KafkaBytes view_bytes(const Bytes& b)
{
    static const uint8_t empty = 0;
    if (!b) return KafkaBytes{nullptr, 0};
    if (b->empty()) return KafkaBytes{&empty, 0};
    return KafkaBytes{b->data(), static_cast<int32_t>(b->size())};
}

// ---------------------------------------------------------------------------------------------- log

int64_t Partition::last_stable_offset() const
{
    int64_t lso = high_watermark;
    for (const auto& open : open_txns)
        if (open.second < lso) lso = open.second;
    return lso;
}

const LogRecord* Partition::at(int64_t offset) const
{
    if (offset < log_start_offset || offset >= high_watermark) return nullptr;
    size_t index = static_cast<size_t>(offset - log_start_offset);
    return index < log.size() ? &log[index] : nullptr;
}

LogRecord* Partition::at(int64_t offset)
{
    return const_cast<LogRecord*>(static_cast<const Partition*>(this)->at(offset));
}

void Partition::truncate_before(int64_t offset)
{
    while (!log.empty() && log.front().offset < offset) log.pop_front();
    log_start_offset = offset;
}

// ---------------------------------------------------------------------------------------------- cluster

namespace {

std::mt19937_64& rng()
{
    static std::mt19937_64 engine{std::random_device{}()};
    return engine;
}

std::mutex& rng_mutex()
{
    static std::mutex m;
    return m;
}

uint64_t random_u64()
{
    std::lock_guard<std::mutex> lock(rng_mutex());
    return rng()();
}

/// 22 characters of URL-safe base64 for 16 random bytes (the usual cluster id form).
std::string random_id()
{
    static const char alphabet[] = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789-_";
    uint64_t a = random_u64(), b = random_u64();
    std::string id;
    for (int i = 0; i < 22; ++i)
    {
        id.push_back(alphabet[a & 63]);
        a = (a >> 6) | (b << 58);
        b >>= 6;
    }
    return id;
}

}  // namespace

Cluster::Cluster(const std::string& bootstrap_servers) : bootstrap(bootstrap_servers)
{
    size_t start = 0;
    while (start <= bootstrap.size())
    {
        size_t comma = bootstrap.find(',', start);
        std::string entry = trim(bootstrap.substr(start, comma == std::string::npos ? std::string::npos : comma - start));
        if (!entry.empty())
        {
            size_t scheme = entry.find("://");
            if (scheme != std::string::npos) entry = entry.substr(scheme + 3);
            Broker b;
            b.id = static_cast<int32_t>(brokers.size());
            size_t colon = entry.rfind(':');
            if (colon != std::string::npos && colon + 1 < entry.size())
            {
                b.host = entry.substr(0, colon);
                b.port = static_cast<int32_t>(std::strtol(entry.c_str() + colon + 1, nullptr, 10));
            }
            else
            {
                b.host = colon == std::string::npos ? entry : entry.substr(0, colon);
            }
            b.log_dir = "/var/lib/kafka/data-" + std::to_string(b.id);
            brokers.push_back(b);
        }
        if (comma == std::string::npos) break;
        start = comma + 1;
    }
    if (brokers.empty())
    {
        Broker b;
        b.host = "localhost";
        b.log_dir = "/var/lib/kafka/data-0";
        brokers.push_back(b);
    }
    cluster_id = random_id();
    controller_id = brokers.front().id;
    broker_defaults = {
        {"num.partitions", "1"},
        {"default.replication.factor", "1"},
        {"auto.create.topics.enable", "true"},
        {"cleanup.policy", "delete"},
        {"compression.type", "producer"},
        {"max.message.bytes", "1048588"},
        {"message.timestamp.type", "CreateTime"},
        {"min.insync.replicas", "1"},
        {"retention.bytes", "-1"},
        {"retention.ms", "604800000"},
        {"segment.bytes", "1073741824"},
    };
}

Topic* Cluster::find_topic(const std::string& name)
{
    auto it = topics.find(name);
    return it == topics.end() ? nullptr : &it->second;
}

Topic* Cluster::find_topic_by_id(const Uuid& id)
{
    for (auto& entry : topics)
        if (entry.second.id.msb == id.msb && entry.second.id.lsb == id.lsb) return &entry.second;
    return nullptr;
}

Partition* Cluster::find_partition(const TopicPartition& tp)
{
    Topic* t = find_topic(tp.topic);
    if (!t || tp.partition < 0 || static_cast<size_t>(tp.partition) >= t->partitions.size()) return nullptr;
    return &t->partitions[tp.partition];
}

const Broker* Cluster::broker(int32_t id) const
{
    for (const auto& b : brokers)
        if (b.id == id) return &b;
    return nullptr;
}

Node Cluster::node(int32_t broker_id) const
{
    const Broker* b = broker(broker_id);
    if (!b) return Node{broker_id, std::string(), -1, std::nullopt, false};
    return Node{b->id, b->host, b->port, b->rack, false};
}

PartitionInfo Cluster::partition_info(const Topic& topic, const Partition& partition) const
{
    PartitionInfo info;
    info.topic = topic.name;
    info.partition = partition.id;
    if (partition.leader >= 0) info.leader = node(partition.leader);
    for (int32_t r : partition.replicas) info.replicas.push_back(node(r));
    for (int32_t r : partition.isr) info.in_sync_replicas.push_back(node(r));
    return info;
}

TopicPartitionInfo Cluster::topic_partition_info(const Partition& partition) const
{
    TopicPartitionInfo info;
    info.partition = partition.id;
    if (partition.leader >= 0) info.leader = node(partition.leader);
    for (int32_t r : partition.replicas) info.replicas.push_back(node(r));
    for (int32_t r : partition.isr) info.isr.push_back(node(r));
    return info;
}

std::string Cluster::topic_config(const Topic& topic, const std::string& key) const
{
    auto own = topic.configs.find(key);
    if (own != topic.configs.end()) return own->second;
    auto def = broker_defaults.find(key);
    return def != broker_defaults.end() ? def->second : std::string();
}

Topic& Cluster::create_topic(const std::string& name, int32_t partitions, int16_t replication_factor,
                             std::map<std::string, std::string> configs)
{
    Topic& t = topics[name];
    t.name = name;
    t.id = new_uuid();
    t.internal = !name.empty() && name[0] == '_' && (name == "__consumer_offsets" || name == "__transaction_state");
    t.configs = std::move(configs);
    add_partitions(t, partitions, replication_factor);   // notifies `changed`
    return t;
}

void Cluster::add_partitions(Topic& topic, int32_t total, int16_t replication_factor)
{
    size_t n = brokers.size();
    size_t rf = replication_factor < 1 ? 1 : static_cast<size_t>(replication_factor);
    if (rf > n) rf = n;
    // A per-topic start spreads the leaders of different topics over the brokers.
    size_t start = topics.size();
    while (static_cast<int32_t>(topic.partitions.size()) < total)
    {
        Partition p;
        p.id = static_cast<int32_t>(topic.partitions.size());
        for (size_t r = 0; r < rf; ++r) p.replicas.push_back(brokers[(start + p.id + r) % n].id);
        p.isr = p.replicas;
        p.leader = p.replicas.front();
        topic.partitions.push_back(std::move(p));
    }
    changed.notify_all();
}

Topic& Cluster::topic_for_write(const std::string& name)
{
    if (Topic* t = find_topic(name)) return *t;
    int32_t partitions = static_cast<int32_t>(std::strtol(broker_defaults["num.partitions"].c_str(), nullptr, 10));
    int16_t rf = static_cast<int16_t>(std::strtol(broker_defaults["default.replication.factor"].c_str(), nullptr, 10));
    return create_topic(name, partitions < 1 ? 1 : partitions, rf);
}

int64_t Cluster::append(Partition& partition, LogRecord record)
{
    record.offset = partition.high_watermark++;
    record.leader_epoch = partition.leader_epoch;
    if (record.transactional && record.txn == RecordTxn::Open && record.control == ControlKind::None)
        partition.open_txns.emplace(record.producer_id, record.offset);   // kept if already open
    int64_t offset = record.offset;
    partition.log.push_back(std::move(record));
    changed.notify_all();
    return offset;
}

int64_t Cluster::new_producer_id() { return next_producer_id++; }

void Cluster::bump_epoch(TransactionState& txn)
{
    if (txn.producer_epoch >= INT16_MAX - 1)
    {
        txn.producer_id = new_producer_id();
        txn.producer_epoch = 0;
    }
    else
    {
        ++txn.producer_epoch;
    }
}

Uuid Cluster::new_uuid()
{
    Uuid id;
    do
    {
        id.msb = random_u64();
        id.lsb = random_u64();
    } while (id.msb == 0 && id.lsb <= 1);   // 0 and 1 are reserved ids
    return id;
}

Group& Cluster::group(const std::string& id)
{
    bool added = groups.count(id) == 0;
    Group& g = groups[id];
    g.id = id;
    if (added) g.committed = mock_group_offsets;
    return g;
}

/// The transaction becomes Ongoing (started now), unless it already is.
static void mark_ongoing(TransactionState& txn)
{
    if (txn.state != TxnState::Ongoing)
    {
        txn.state = TxnState::Ongoing;
        txn.start_ms = now_ms();
    }
}

void Cluster::add_to_transaction(TransactionState& txn, const TopicPartition& tp)
{
    mark_ongoing(txn);
    txn.partitions.insert(tp);
}

void Cluster::add_offsets_to_transaction(TransactionState& txn, const std::string& group_id,
                                         const std::vector<std::pair<TopicPartition, OffsetAndMetadata>>& offsets)
{
    mark_ongoing(txn);
    auto& pending = txn.offsets[group_id];
    for (const auto& entry : offsets) pending[entry.first] = entry.second;
}

void Cluster::write_marker(Partition& p, int64_t producer_id, int16_t producer_epoch, bool commit)
{
    RecordTxn outcome = commit ? RecordTxn::Committed : RecordTxn::Aborted;
    auto open = p.open_txns.find(producer_id);
    if (open != p.open_txns.end())
    {
        for (int64_t o = std::max(open->second, p.log_start_offset); o < p.high_watermark; ++o)
        {
            LogRecord* r = p.at(o);
            if (r && r->producer_id == producer_id && r->txn == RecordTxn::Open) r->txn = outcome;
        }
        p.open_txns.erase(open);
    }
    LogRecord marker;
    marker.timestamp = now_ms();
    marker.producer_id = producer_id;
    marker.producer_epoch = producer_epoch;
    marker.transactional = true;
    marker.txn = outcome;
    marker.control = commit ? ControlKind::Commit : ControlKind::Abort;
    append(p, std::move(marker));
}

void Cluster::end_transaction(TransactionState& txn, bool commit)
{
    txn.state = commit ? TxnState::PrepareCommit : TxnState::PrepareAbort;
    for (const TopicPartition& tp : txn.partitions)
        if (Partition* p = find_partition(tp)) write_marker(*p, txn.producer_id, txn.producer_epoch, commit);
    if (commit)
    {
        for (const auto& per_group : txn.offsets)
        {
            Group& g = group(per_group.first);
            for (const auto& entry : per_group.second) g.committed[entry.first] = entry.second;
        }
    }
    txn.partitions.clear();
    txn.offsets.clear();
    txn.start_ms = -1;
    txn.state = commit ? TxnState::CompleteCommit : TxnState::CompleteAbort;
    changed.notify_all();
}

// ---------------------------------------------------------------------------------------------- registry

std::shared_ptr<Cluster> cluster_for(const std::string& bootstrap)
{
    static std::mutex registry_mutex;
    static std::map<std::string, std::shared_ptr<Cluster>> registry;
    std::lock_guard<std::mutex> lock(registry_mutex);
    auto& slot = registry[bootstrap];
    if (!slot) slot = std::make_shared<Cluster>(bootstrap);
    return slot;
}

std::shared_ptr<Cluster> new_private_cluster(const std::string& bootstrap)
{
    return std::make_shared<Cluster>(bootstrap);
}

}  // namespace kc
