// Stand-in for the native client core `confluent_kafka`, written for this project: the admin operations on
// records, offsets, configs, leaders, reassignments and log dirs (DeleteRecords, ListOffsets, DescribeConfigs,
// IncrementalAlterConfigs, ListConfigResources, ElectLeaders, AlterPartitionReassignments,
// ListPartitionReassignments, DescribeLogDirs, AlterReplicaLogDirs, DescribeReplicaLogDirs) and their model
// objects. All of its state is in the process (the cluster's, see cluster.h).
//
// Configs: topic configs (set on the topic over broker_defaults) and broker configs (set per broker over the same
// defaults) are the names of the table CONFIGS below; an unknown name is an invalid config. Reassignments: a
// reassignment that adds replicas stays pending until they caught up, REASSIGNMENT_CATCH_UP_MS after it started;
// the operations here complete the due ones first. Log dirs: a broker's are its log_dir and more_log_dirs; a
// replica is in its broker's log_dir until moved; its size is the bytes of its records' keys, values and headers.
#include "admin.h"

#include <algorithm>
#include <cctype>
#include <cerrno>
#include <cstdlib>
#include <set>

namespace kc {
namespace {

// ---------------------------------------------------------------------------------------------- codes

/// Protocol error codes of the ErrorClasses table used here (besides kc::code).
namespace records_code {
constexpr int32_t OFFSET_OUT_OF_RANGE = 1;
constexpr int32_t BROKER_NOT_AVAILABLE = 8;
constexpr int32_t REPLICA_NOT_AVAILABLE = 9;
constexpr int32_t LOG_DIR_NOT_FOUND = 57;
constexpr int32_t PREFERRED_LEADER_NOT_AVAILABLE = 80;
constexpr int32_t ELIGIBLE_LEADERS_NOT_AVAILABLE = 83;
constexpr int32_t ELECTION_NOT_NEEDED = 84;
constexpr int32_t NO_REASSIGNMENT_IN_PROGRESS = 85;
}  // namespace records_code

const char* const UNKNOWN_PARTITION_MESSAGE = "This server does not host this topic-partition.";

/// How long the adding replicas of a reassignment take to catch up.
constexpr int64_t REASSIGNMENT_CATCH_UP_MS = 10000;
/// The size of every broker's log dir.
constexpr int64_t LOG_DIR_TOTAL_BYTES = int64_t(1) << 40;

// ---------------------------------------------------------------------------------------------- model objects

struct RecordsToDelete {
    int64_t before_offset;
};

struct DeletedRecords {
    int64_t low_watermark;
};

struct IsolationLevel {
    bool read_committed;
};

enum class SpecKind { Earliest, Latest, MaxTimestamp, EarliestLocal, LatestTiered, EarliestPendingUpload, Timestamp };

/// The timestamp spec is owned (OffsetSpecDestroy); the others are singletons.
struct OffsetSpec {
    SpecKind kind;
    int64_t timestamp;
    bool owned;
};

struct ListOffsetsResultInfo {
    int64_t offset, timestamp;
    int32_t leader_epoch;   // -1 = none
};

/// AlterConfigOpType singletons: 0 SET, 1 DELETE, 2 APPEND, 3 SUBTRACT.
struct AlterConfigOpType {
    int8_t code;
};

struct AlterConfigOp {
    std::string name;
    std::optional<std::string> value;
    int8_t type;
};

/// ElectionType singletons: 0 PREFERRED, 1 UNCLEAN.
struct ElectionType {
    int8_t code;
};

struct NewPartitionReassignment {
    std::vector<int32_t> target;
};

/// A ListPartitionReassignments value.
struct PartitionReassignment {
    std::vector<int32_t> replicas, adding, removing;
};

struct ReplicaInfo {
    int64_t size, offset_lag;
    bool is_future;
};

struct LogDirDescription {
    std::vector<std::pair<TopicPartition, ReplicaInfo>> replicas;
    int64_t total_bytes = LOG_DIR_TOTAL_BYTES, usable_bytes = LOG_DIR_TOTAL_BYTES;
};

struct ReplicaLogDirInfo {
    std::optional<std::string> current, future;
    int64_t current_lag = -1, future_lag = -1;
};

const OffsetSpec* offset_spec(SpecKind kind)
{
    static const OffsetSpec specs[] = {
        {SpecKind::Earliest, 0, false},     {SpecKind::Latest, 0, false},       {SpecKind::MaxTimestamp, 0, false},
        {SpecKind::EarliestLocal, 0, false}, {SpecKind::LatestTiered, 0, false},
        {SpecKind::EarliestPendingUpload, 0, false},
    };
    return &specs[static_cast<int>(kind)];
}

// ---------------------------------------------------------------------------------------------- helpers

List* new_int_list(const std::vector<int32_t>& values)
{
    List* list = new List(delete_as<int32_t>);
    for (int32_t v : values) list->items.push_back(new int32_t(v));
    return list;
}

bool contains(const std::vector<int32_t>& values, int32_t v)
{
    return std::find(values.begin(), values.end(), v) != values.end();
}

/// The values of a not in b, in a's order.
std::vector<int32_t> minus(const std::vector<int32_t>& a, const std::vector<int32_t>& b)
{
    std::vector<int32_t> out;
    for (int32_t v : a)
        if (!contains(b, v)) out.push_back(v);
    return out;
}

ResultKey config_resource_key(const ConfigResource& r)
{
    ConfigResource copy = r;
    return ResultKey{std::to_string(r.type->id) + '\x1f' + r.name,
                     [copy] { return static_cast<void*>(new ConfigResource(copy)); }, delete_as<ConfigResource>};
}

ResultKey replica_key(const TopicPartitionReplica& r)
{
    TopicPartitionReplica copy = r;
    return ResultKey{r.topic + '\x1f' + std::to_string(r.partition) + '\x1f' + std::to_string(r.broker_id),
                     [copy] { return static_cast<void*>(new TopicPartitionReplica(copy)); },
                     delete_as<TopicPartitionReplica>};
}

// ---------------------------------------------------------------------------------------------- reassignments

/// The brokers become the partition's replicas and isr; log dirs of replicas on other brokers are forgotten.
void set_replicas(Partition& p, const std::vector<int32_t>& brokers)
{
    p.replicas = brokers;
    p.isr = brokers;
    for (auto it = p.replica_log_dirs.begin(); it != p.replica_log_dirs.end();)
        it = contains(brokers, it->first) ? std::next(it) : p.replica_log_dirs.erase(it);
}

/// Ends the partition's reassignment: the target becomes its replicas and isr; a leader outside it hands over.
void complete_reassignment(Partition& p)
{
    const std::vector<int32_t> target = p.reassignment->target;
    p.reassignment.reset();
    set_replicas(p, target);
    if (!contains(target, p.leader))
    {
        p.leader = target.front();
        ++p.leader_epoch;
    }
}

/// Every partition of every topic, in topic order.
std::vector<TopicPartition> all_partitions(const Cluster& c)
{
    std::vector<TopicPartition> out;
    for (const auto& t : c.topics)
        for (const auto& p : t.second.partitions) out.push_back(TopicPartition{t.first, p.id});
    return out;
}

/// Completes the reassignments whose adding replicas caught up.
void complete_due_reassignments(Cluster& c)
{
    int64_t now = steady_ms();
    bool any = false;
    for (auto& entry : c.topics)
        for (auto& p : entry.second.partitions)
            if (p.reassignment && now - p.reassignment->started_ms >= REASSIGNMENT_CATCH_UP_MS)
            {
                complete_reassignment(p);
                any = true;
            }
    if (any) c.changed.notify_all();
}

/// The replicas the reassignment adds and removes.
std::vector<int32_t> adding_of(const Reassignment& r) { return minus(r.target, r.original); }
std::vector<int32_t> removing_of(const Reassignment& r) { return minus(r.original, r.target); }

// ---------------------------------------------------------------------------------------------- configs

enum class Scope { Topic, Broker };

/// A known config: a topic config (its default is the broker config broker_name) or a broker-only config.
struct ConfigDef {
    const char* name;
    Scope scope;
    const char* broker_name;   // topic configs: the broker config of their default
    int32_t type;              // ConfigType code
    const char* fallback;      // the default when broker_defaults has none (NULL = no value)
    bool sensitive, read_only;
    const char* doc;
};

const ConfigDef CONFIGS[] = {
    {"cleanup.policy", Scope::Topic, "log.cleanup.policy", 7, "delete", false, false,
     "The retention policy of old log segments: \"delete\", \"compact\", or both."},
    {"compression.type", Scope::Topic, "compression.type", 2, "producer", false, false,
     "The compression type of the topic's records; \"producer\" keeps the producer's codec."},
    {"max.message.bytes", Scope::Topic, "message.max.bytes", 3, "1048588", false, false,
     "The largest record batch size the topic accepts."},
    {"message.timestamp.type", Scope::Topic, "log.message.timestamp.type", 2, "CreateTime", false, false,
     "Whether a record's timestamp is its create time (CreateTime) or its append time (LogAppendTime)."},
    {"min.insync.replicas", Scope::Topic, "min.insync.replicas", 3, "1", false, false,
     "The fewest in-sync replicas that must acknowledge a write made with acks=all."},
    {"retention.bytes", Scope::Topic, "log.retention.bytes", 5, "-1", false, false,
     "The size a partition's log may grow to before old segments are deleted; -1 = no limit."},
    {"retention.ms", Scope::Topic, "log.retention.ms", 5, "604800000", false, false,
     "How long records are kept before their segments are deleted; -1 = no limit."},
    {"segment.bytes", Scope::Topic, "log.segment.bytes", 3, "1073741824", false, false,
     "The size of a log segment file."},
    {"num.partitions", Scope::Broker, nullptr, 3, "1", false, false,
     "The number of partitions of a topic created without a count."},
    {"default.replication.factor", Scope::Broker, nullptr, 3, "1", false, false,
     "The replication factor of a topic created without one."},
    {"auto.create.topics.enable", Scope::Broker, nullptr, 1, "true", false, false,
     "Whether writing to or fetching metadata of an unknown topic creates it."},
    {"broker.id", Scope::Broker, nullptr, 3, nullptr, false, true, "The id of this broker."},
    {"log.dirs", Scope::Broker, nullptr, 2, nullptr, false, true, "The directories this broker keeps its logs in."},
    {"ssl.key.password", Scope::Broker, nullptr, 9, nullptr, true, false,
     "The password of the private key in the key store."},
};

/// The name of a config on a BROKER resource.
std::string broker_name_of(const ConfigDef& d) { return d.scope == Scope::Topic ? d.broker_name : d.name; }

const ConfigDef* topic_def(const std::string& name)
{
    for (const auto& d : CONFIGS)
        if (d.scope == Scope::Topic && name == d.name) return &d;
    return nullptr;
}

const ConfigDef* broker_def(const std::string& name)
{
    for (const auto& d : CONFIGS)
        if (broker_name_of(d) == name) return &d;
    return nullptr;
}

/// The default (static) value of a config: broker_defaults (keyed by the topic name), else the table's; broker.id
/// and log.dirs are the broker's.
std::optional<std::string> default_value(const Cluster& c, const ConfigDef& d, const Broker* b)
{
    std::string name = d.name;
    if (b && name == "broker.id") return std::to_string(b->id);
    if (b && name == "log.dirs") return b->log_dir;
    auto it = c.broker_defaults.find(name);
    if (it != c.broker_defaults.end()) return it->second;
    return d.fallback ? std::optional<std::string>(d.fallback) : std::nullopt;
}

struct DescribeFlags {
    bool synonyms, documentation;
};

ConfigEntry entry_of(const std::string& name, const ConfigDef* d, std::optional<std::string> value, int32_t source,
                     std::vector<ConfigSynonym> synonyms, DescribeFlags flags)
{
    ConfigEntry e;
    e.name = name;
    e.type = d ? d->type : 2;
    e.sensitive = d && d->sensitive;
    e.read_only = d && d->read_only;
    e.value = e.sensitive ? std::nullopt : std::move(value);
    e.source = source;
    if (flags.documentation && d) e.documentation = std::string(d->doc);
    if (flags.synonyms)
    {
        for (auto& s : synonyms)
            if (e.sensitive) s.value.reset();
        e.synonyms = std::move(synonyms);
    }
    return e;
}

/// A topic's configs: every known topic config and every key set on the topic, by name. Keys set on the topic
/// are DYNAMIC_TOPIC_CONFIG (0) with the broker default as synonym, the rest DEFAULT_CONFIG (7).
Config describe_topic(const Cluster& c, const Topic& t, DescribeFlags flags)
{
    std::set<std::string> names;
    for (const auto& d : CONFIGS)
        if (d.scope == Scope::Topic) names.insert(d.name);
    for (const auto& own : t.configs) names.insert(own.first);
    Config config;
    for (const auto& name : names)
    {
        const ConfigDef* d = topic_def(name);
        std::optional<std::string> def = d ? default_value(c, *d, nullptr) : std::nullopt;
        std::vector<ConfigSynonym> synonyms;
        auto own = t.configs.find(name);
        if (own != t.configs.end()) synonyms.push_back(ConfigSynonym{name, own->second, 0});
        if (d) synonyms.push_back(ConfigSynonym{d->broker_name, def, 7});
        if (own != t.configs.end())
            config.entries.push_back(entry_of(name, d, own->second, 0, std::move(synonyms), flags));
        else
            config.entries.push_back(entry_of(name, d, def, 7, std::move(synonyms), flags));
    }
    return config;
}

/// A broker's configs: every broker config, by name; those set on the broker are DYNAMIC_BROKER_CONFIG (2), the
/// broker's own (read-only) ones STATIC_BROKER_CONFIG (6), the rest DEFAULT_CONFIG (7).
Config describe_broker(const Cluster& c, const Broker& b, DescribeFlags flags)
{
    static const std::map<std::string, std::string> none;
    auto set = c.broker_configs.find(b.id);
    const auto& overrides = set == c.broker_configs.end() ? none : set->second;
    std::vector<const ConfigDef*> defs;
    for (const auto& d : CONFIGS) defs.push_back(&d);
    std::sort(defs.begin(), defs.end(),
              [](const ConfigDef* x, const ConfigDef* y) { return broker_name_of(*x) < broker_name_of(*y); });
    Config config;
    for (const ConfigDef* d : defs)
    {
        std::string name = broker_name_of(*d);
        std::optional<std::string> def = default_value(c, *d, &b);
        int32_t def_source = d->read_only ? 6 : 7;
        std::vector<ConfigSynonym> synonyms;
        auto own = overrides.find(name);
        if (own != overrides.end()) synonyms.push_back(ConfigSynonym{name, own->second, 2});
        synonyms.push_back(ConfigSynonym{name, def, def_source});
        if (own != overrides.end())
            config.entries.push_back(entry_of(name, d, own->second, 2, std::move(synonyms), flags));
        else
            config.entries.push_back(entry_of(name, d, def, def_source, std::move(synonyms), flags));
    }
    return config;
}

/// The broker a BROKER resource names (its decimal id), or NULL.
const Broker* named_broker(const Cluster& c, const std::string& name)
{
    if (name.empty() || name.size() > 9) return nullptr;
    for (char ch : name)
        if (!std::isdigit(static_cast<unsigned char>(ch))) return nullptr;
    return c.broker(static_cast<int32_t>(std::strtol(name.c_str(), nullptr, 10)));
}

Error* unknown_broker_error(const std::string& name)
{
    return make_error(code::INVALID_REQUEST, "Broker '" + name + "' is not a broker id of this cluster.");
}

Error* unsupported_type_error(const ConfigResource& r)
{
    return make_error(code::INVALID_REQUEST, "The cluster keeps no configs of resource type " +
                                                 std::to_string(r.type->id) + " ('" + r.name + "').");
}

bool parses_as(int32_t type, const std::string& value)
{
    if (type == 1)
    {
        std::string lower;
        for (char ch : value) lower.push_back(static_cast<char>(std::tolower(static_cast<unsigned char>(ch))));
        return lower == "true" || lower == "false";
    }
    if (type == 3 || type == 4 || type == 5)
    {
        std::string trimmed = value;
        trimmed.erase(0, trimmed.find_first_not_of(" \t"));
        trimmed.erase(trimmed.find_last_not_of(" \t") + 1);
        if (trimmed.empty()) return false;
        errno = 0;
        char* end = nullptr;
        long long n = std::strtoll(trimmed.c_str(), &end, 10);
        if (errno != 0 || *end != '\0') return false;
        if (type == 3) return n >= INT32_MIN && n <= INT32_MAX;
        if (type == 4) return n >= INT16_MIN && n <= INT16_MAX;
    }
    return true;
}

std::vector<std::string> split_list(const std::string& value)
{
    std::vector<std::string> items;
    size_t start = 0;
    while (start <= value.size())
    {
        size_t comma = value.find(',', start);
        std::string item = value.substr(start, comma == std::string::npos ? std::string::npos : comma - start);
        item.erase(0, item.find_first_not_of(" \t"));
        item.erase(item.find_last_not_of(" \t") + 1);
        if (!item.empty()) items.push_back(item);
        if (comma == std::string::npos) break;
        start = comma + 1;
    }
    return items;
}

std::string join_list(const std::vector<std::string>& items)
{
    std::string out;
    for (const auto& item : items) out += (out.empty() ? "" : ",") + item;
    return out;
}

/// Applies the ops to a copy of `overrides` (a topic's configs or a broker's); the first invalid op gives an
/// error and leaves `overrides` as it was. `def_of` finds the config of a name; `what` is "topic" or "broker".
Error* apply_config_ops(const Cluster& c, const std::vector<AlterConfigOp>& ops,
                        std::map<std::string, std::string>& overrides, const Broker* broker, const char* what,
                        const ConfigDef* (*def_of)(const std::string&))
{
    std::map<std::string, std::string> next = overrides;
    for (const auto& op : ops)
    {
        const ConfigDef* d = def_of(op.name);
        if (!d) return make_error(code::INVALID_CONFIG, std::string("Unknown ") + what + " config name: " + op.name);
        if (d->read_only)
            return make_error(code::INVALID_REQUEST, "Cannot update these configs dynamically: [" + op.name + "]");
        switch (op.type)
        {
        case 0:   // SET
            if (!op.value) return make_error(code::INVALID_REQUEST, "Null value not supported for : " + op.name);
            if (!parses_as(d->type, *op.value))
                return make_error(code::INVALID_CONFIG, "Invalid value " + *op.value + " for configuration " +
                                                            op.name + ": not a value of its type.");
            next[op.name] = *op.value;
            break;
        case 1:   // DELETE
            next.erase(op.name);
            break;
        default:  // APPEND, SUBTRACT
        {
            bool append = op.type == 2;
            if (d->type != 7)
                return make_error(code::INVALID_CONFIG, std::string("Config value ") + (append ? "append" : "subtract") +
                                                            " is not allowed for config key: " + op.name);
            auto current = next.find(op.name);
            std::vector<std::string> items =
                split_list(current != next.end() ? current->second : default_value(c, *d, broker).value_or(""));
            for (const auto& item : split_list(op.value.value_or("")))
            {
                auto at = std::find(items.begin(), items.end(), item);
                if (append && at == items.end()) items.push_back(item);
                if (!append && at != items.end()) items.erase(at);
            }
            next[op.name] = join_list(items);
            break;
        }
        }
    }
    overrides = std::move(next);
    return nullptr;
}

// ---------------------------------------------------------------------------------------------- log dirs

int64_t log_bytes(const Partition& p)
{
    int64_t bytes = 0;
    for (const auto& r : p.log)
    {
        bytes += std::max(size_of(r.key), 0) + std::max(size_of(r.value), 0);
        for (const auto& h : r.headers) bytes += static_cast<int64_t>(h.key.size()) + std::max(size_of(h.value), 0);
    }
    return bytes;
}

/// A broker's replica of the partition (the broker is one of its replicas): its size and lag. A replica a
/// pending reassignment adds has copied nothing yet.
ReplicaInfo replica_info(const Partition& p, int32_t broker_id)
{
    if (p.reassignment && !contains(p.reassignment->original, broker_id))
        return ReplicaInfo{0, p.high_watermark - p.log_start_offset, false};
    return ReplicaInfo{log_bytes(p), 0, false};
}

std::string replica_dir(const Cluster& c, const Partition& p, int32_t broker_id)
{
    auto it = p.replica_log_dirs.find(broker_id);
    if (it != p.replica_log_dirs.end()) return it->second;
    const Broker* b = c.broker(broker_id);
    return b ? b->log_dir : std::string();
}

bool is_log_dir_of(const Broker& b, const std::string& dir)
{
    return dir == b.log_dir || std::find(b.more_log_dirs.begin(), b.more_log_dirs.end(), dir) != b.more_log_dirs.end();
}

Error* broker_not_available(int32_t id)
{
    return make_error(records_code::BROKER_NOT_AVAILABLE, "Broker " + std::to_string(id) + " is not available.");
}

}  // namespace
}  // namespace kc

// ================================================================================================ exports

using namespace kc;

// ---------------------------------------------------------------------------------------------- DeleteRecords

KC_ADMIN_OPTIONS(DeleteRecords)
KC_ADMIN_RESULT_DESTROY(DeleteRecords)
KC_ADMIN_MAP_ACCESSOR(DeleteRecords, lowWatermarks, "lowWatermarks")

KAFKA_EXPORT void* kafka_admin_RecordsToDelete_withOffset_err(int64_t offset, void**)
{
    return new RecordsToDelete{offset};
}

KAFKA_EXPORT void kafka_admin_RecordsToDelete_destroy_err(void* recordsToDelete, void**)
{
    delete static_cast<RecordsToDelete*>(recordsToDelete);
}

KAFKA_EXPORT int64_t kafka_admin_DeletedRecords_lowWatermark_err(void* deletedRecords, void** err)
{
    DeletedRecords* d = need<DeletedRecords>(deletedRecords, err, "deleted records");
    return d ? d->low_watermark : -1;
}

/// recordsToDelete: a Map TopicPartition* -> RecordsToDelete*. Each partition's log start moves up to the offset
/// (-1 = the high watermark; an offset below the log start leaves it); its "lowWatermarks" future is a
/// DeletedRecords* with the new log start. An offset past the high watermark is out of range.
KAFKA_EXPORT void* kafka_admin_Admin_deleteRecords_err(void* admin, void* recordsToDelete, void* options, void** err)
{
    std::vector<std::pair<TopicPartition, int64_t>> requests;
    for (const auto& entry : entries_of(recordsToDelete))
        if (entry.first && entry.second)
            requests.emplace_back(*static_cast<TopicPartition*>(entry.first),
                                  static_cast<RecordsToDelete*>(entry.second)->before_offset);
    return run_admin_op(admin, options, err, [&](AdminOp& op) {
        bool changed = false;
        for (const auto& r : requests)
        {
            ResultKey key = ResultKey::of_topic_partition(r.first);
            Partition* p = op.cluster.find_partition(r.first);
            if (!p)
            {
                op.fail("lowWatermarks", key, code::UNKNOWN_TOPIC_OR_PARTITION, UNKNOWN_PARTITION_MESSAGE);
                continue;
            }
            int64_t before = r.second == -1 ? p->high_watermark : r.second;
            if (before < 0 || before > p->high_watermark)
            {
                op.fail("lowWatermarks", key, records_code::OFFSET_OUT_OF_RANGE,
                        "The offset " + std::to_string(r.second) + " to delete records before is out of range for " +
                            partition_name(r.first) + ": its high watermark is " + std::to_string(p->high_watermark) + ".");
                continue;
            }
            if (before > p->log_start_offset)
            {
                p->truncate_before(before);
                changed = true;
            }
            op.ok("lowWatermarks", key, new DeletedRecords{p->log_start_offset}, delete_as<DeletedRecords>);
        }
        if (changed) op.cluster.changed.notify_all();
    });
}

// ---------------------------------------------------------------------------------------------- ListOffsets

KC_ADMIN_OPTIONS(ListOffsets)
KC_ADMIN_RESULT_DESTROY(ListOffsets)

KAFKA_EXPORT void* kafka_admin_IsolationLevel_readCommitted_err(void**)
{
    static const IsolationLevel level{true};
    return const_cast<IsolationLevel*>(&level);
}

KAFKA_EXPORT void* kafka_admin_IsolationLevel_readUncommitted_err(void**)
{
    static const IsolationLevel level{false};
    return const_cast<IsolationLevel*>(&level);
}

KAFKA_EXPORT void kafka_admin_ListOffsetsOptions_setIsolationLevel_err(void* options, void* isolationLevel, void** err)
{
    auto* o = need<AdminOptions>(options, err, "options");
    auto* level = o ? need<IsolationLevel>(isolationLevel, err, "isolation level") : nullptr;
    if (level) o->set("readCommitted", level->read_committed);
}

#define KC_OFFSET_SPEC(method, kind)                                                                            \
    KAFKA_EXPORT void* kafka_admin_OffsetSpec_##method##_err(void**)                                           \
    {                                                                                                           \
        return const_cast<OffsetSpec*>(offset_spec(SpecKind::kind));                                           \
    }
KC_OFFSET_SPEC(earliest, Earliest)
KC_OFFSET_SPEC(latest, Latest)
KC_OFFSET_SPEC(maxTimestamp, MaxTimestamp)
KC_OFFSET_SPEC(earliestLocal, EarliestLocal)
KC_OFFSET_SPEC(latestTiered, LatestTiered)
KC_OFFSET_SPEC(earliestPendingUpload, EarliestPendingUpload)
#undef KC_OFFSET_SPEC

KAFKA_EXPORT void* kafka_admin_OffsetSpec_forTimestamp_err(int64_t timestamp, void**)
{
    return new OffsetSpec{SpecKind::Timestamp, timestamp, true};
}

KAFKA_EXPORT void kafka_admin_OffsetSpec_destroy_err(void* offsetSpec, void**)
{
    auto* spec = static_cast<OffsetSpec*>(offsetSpec);
    if (spec && spec->owned) delete spec;
}

KAFKA_EXPORT int64_t kafka_admin_ListOffsetsResultInfo_offset_err(void* info, void** err)
{
    auto* i = need<ListOffsetsResultInfo>(info, err, "list offsets result info");
    return i ? i->offset : -1;
}

KAFKA_EXPORT int64_t kafka_admin_ListOffsetsResultInfo_timestamp_err(void* info, void** err)
{
    auto* i = need<ListOffsetsResultInfo>(info, err, "list offsets result info");
    return i ? i->timestamp : -1;
}

KAFKA_EXPORT int32_t kafka_admin_ListOffsetsResultInfo_leaderEpoch_err(void* info, void** err)
{
    auto* i = need<ListOffsetsResultInfo>(info, err, "list offsets result info");
    return i ? i->leader_epoch : -1;
}

KAFKA_EXPORT void* kafka_admin_ListOffsetsResult_partitionResult_err(void* result, void* key, void** err)
{
    auto* tp = need<TopicPartition>(key, err, "topic partition");
    return tp ? result_future(result, "partitionResult", ResultKey::of_topic_partition(*tp), err) : nullptr;
}

/// topicPartitionOffsets: a Map TopicPartition* -> OffsetSpec*. Each partition's "partitionResult" future is a
/// ListOffsetsResultInfo*. Offsets are looked up below the high watermark, or below the last stable offset when
/// the options ask for read_committed: latest is that bound, earliest the log start, max timestamp the first
/// record with the largest timestamp, a timestamp the first record at or after it (offset -1 when none).
KAFKA_EXPORT void* kafka_admin_Admin_listOffsets_err(void* admin, void* topicPartitionOffsets, void* options, void** err)
{
    std::vector<std::pair<TopicPartition, OffsetSpec>> requests;
    for (const auto& entry : entries_of(topicPartitionOffsets))
        if (entry.first && entry.second)
            requests.emplace_back(*static_cast<TopicPartition*>(entry.first), *static_cast<OffsetSpec*>(entry.second));
    return run_admin_op(admin, options, err, [&](AdminOp& op) {
        bool read_committed = op.options.get<bool>("readCommitted", false);
        for (const auto& r : requests)
        {
            ResultKey key = ResultKey::of_topic_partition(r.first);
            const Partition* p = op.cluster.find_partition(r.first);
            if (!p)
            {
                op.fail("partitionResult", key, code::UNKNOWN_TOPIC_OR_PARTITION, UNKNOWN_PARTITION_MESSAGE);
                continue;
            }
            int64_t bound = read_committed ? p->last_stable_offset() : p->high_watermark;
            ListOffsetsResultInfo info{-1, -1, -1};
            auto found = [&](const LogRecord& rec) { info = ListOffsetsResultInfo{rec.offset, rec.timestamp, rec.leader_epoch}; };
            switch (r.second.kind)
            {
            case SpecKind::Earliest:
            case SpecKind::EarliestLocal:
            {
                const LogRecord* first = p->at(p->log_start_offset);
                info = ListOffsetsResultInfo{p->log_start_offset, -1, first ? first->leader_epoch : p->leader_epoch};
                break;
            }
            case SpecKind::Latest:
                info = ListOffsetsResultInfo{bound, -1, p->leader_epoch};
                break;
            case SpecKind::MaxTimestamp:
            {
                const LogRecord* best = nullptr;
                for (int64_t o = p->log_start_offset; o < bound; ++o)
                {
                    const LogRecord* rec = p->at(o);
                    if (rec && rec->control == ControlKind::None && (!best || rec->timestamp > best->timestamp)) best = rec;
                }
                if (best) found(*best);
                break;
            }
            case SpecKind::Timestamp:
                for (int64_t o = p->log_start_offset; o < bound; ++o)
                {
                    const LogRecord* rec = p->at(o);
                    if (rec && rec->control == ControlKind::None && rec->timestamp >= r.second.timestamp)
                    {
                        found(*rec);
                        break;
                    }
                }
                break;
            case SpecKind::LatestTiered:
            case SpecKind::EarliestPendingUpload:
                break;   // no tiered storage: none
            }
            op.ok("partitionResult", key, new ListOffsetsResultInfo(info), delete_as<ListOffsetsResultInfo>);
        }
    });
}

// ---------------------------------------------------------------------------------------------- DescribeConfigs

KC_ADMIN_OPTIONS(DescribeConfigs)
KC_ADMIN_FLAG_SETTER(DescribeConfigs, setIncludeSynonyms, "includeSynonyms")
KC_ADMIN_FLAG_SETTER(DescribeConfigs, setIncludeDocumentation, "includeDocumentation")
KC_ADMIN_RESULT_DESTROY(DescribeConfigs)
KC_ADMIN_MAP_ACCESSOR(DescribeConfigs, values, "values")

/// resources: a List of ConfigResource*. Each resource's "values" future is a Config* (TOPIC and BROKER resources;
/// synonyms and documentation only when asked for).
KAFKA_EXPORT void* kafka_admin_Admin_describeConfigs_err(void* admin, void* resources, void* options, void** err)
{
    auto requests = copy_items<ConfigResource>(resources);
    return run_admin_op(admin, options, err, [&](AdminOp& op) {
        DescribeFlags flags{op.options.get<bool>("includeSynonyms", false),
                            op.options.get<bool>("includeDocumentation", false)};
        for (const auto& r : requests)
        {
            ResultKey key = config_resource_key(r);
            if (r.type->id == 2)
            {
                if (const Topic* t = op.cluster.find_topic(r.name))
                    op.ok("values", key, new Config(describe_topic(op.cluster, *t, flags)), delete_as<Config>);
                else
                    op.fail("values", key, code::UNKNOWN_TOPIC_OR_PARTITION, UNKNOWN_PARTITION_MESSAGE);
            }
            else if (r.type->id == 4)
            {
                if (const Broker* b = named_broker(op.cluster, r.name))
                    op.ok("values", key, new Config(describe_broker(op.cluster, *b, flags)), delete_as<Config>);
                else
                    op.fail("values", key, unknown_broker_error(r.name));
            }
            else
            {
                op.fail("values", key, unsupported_type_error(r));
            }
        }
    });
}

// ---------------------------------------------------------------------------------------------- IncrementalAlterConfigs

KC_ADMIN_OPTIONS(AlterConfigs)
KC_ADMIN_FLAG_SETTER(AlterConfigs, setValidateOnly, "validateOnly")
KC_ADMIN_RESULT_DESTROY(AlterConfigs)
KC_ADMIN_MAP_ACCESSOR(AlterConfigs, values, "values")

#define KC_ALTER_CONFIG_OP_TYPE(method, code_)                                                                  \
    KAFKA_EXPORT void* kafka_admin_AlterConfigOpType_##method##_err(void**)                                    \
    {                                                                                                           \
        static const AlterConfigOpType type{code_};                                                             \
        return const_cast<AlterConfigOpType*>(&type);                                                           \
    }
KC_ALTER_CONFIG_OP_TYPE(set, 0)
KC_ALTER_CONFIG_OP_TYPE(delete, 1)
KC_ALTER_CONFIG_OP_TYPE(append, 2)
KC_ALTER_CONFIG_OP_TYPE(subtract, 3)
#undef KC_ALTER_CONFIG_OP_TYPE

/// A copy of the entry's name and value, and the type.
KAFKA_EXPORT void* kafka_admin_AlterConfigOp_new_err(void* entry, void* opType, void** err)
{
    auto* e = need<ConfigEntry>(entry, err, "config entry");
    auto* type = e ? need<AlterConfigOpType>(opType, err, "alter config op type") : nullptr;
    return type ? new AlterConfigOp{e->name, e->value, type->code} : nullptr;
}

KAFKA_EXPORT void kafka_admin_AlterConfigOp_destroy_err(void* alterConfigOp, void**)
{
    delete static_cast<AlterConfigOp*>(alterConfigOp);
}

/// configs: a Map ConfigResource* -> List of AlterConfigOp*. Each resource's ops apply in order, all or none (a
/// TOPIC's configs, or a BROKER's); its "values" future is void. validateOnly only checks them.
KAFKA_EXPORT void* kafka_admin_Admin_incrementalAlterConfigs_err(void* admin, void* configs, void* options, void** err)
{
    std::vector<std::pair<ConfigResource, std::vector<AlterConfigOp>>> requests;
    for (const auto& entry : entries_of(configs))
    {
        if (!entry.first) continue;
        requests.emplace_back(*static_cast<ConfigResource*>(entry.first), copy_items<AlterConfigOp>(entry.second));
    }
    return run_admin_op(admin, options, err, [&](AdminOp& op) {
        Cluster& c = op.cluster;
        bool validate_only = op.options.get<bool>("validateOnly", false);
        for (const auto& r : requests)
        {
            const ConfigResource& resource = r.first;
            ResultKey key = config_resource_key(resource);
            Error* problem = nullptr;
            if (resource.type->id == 2)
            {
                Topic* t = c.find_topic(resource.name);
                if (!t)
                {
                    problem = make_error(code::UNKNOWN_TOPIC_OR_PARTITION, UNKNOWN_PARTITION_MESSAGE);
                }
                else
                {
                    std::map<std::string, std::string> configs_after = t->configs;
                    problem = apply_config_ops(c, r.second, configs_after, nullptr, "topic", topic_def);
                    if (!problem && !validate_only) t->configs = std::move(configs_after);
                }
            }
            else if (resource.type->id == 4)
            {
                const Broker* b = named_broker(c, resource.name);
                if (!b)
                {
                    problem = unknown_broker_error(resource.name);
                }
                else
                {
                    std::map<std::string, std::string> configs_after = c.broker_configs[b->id];
                    problem = apply_config_ops(c, r.second, configs_after, b, "broker", broker_def);
                    if (!problem && !validate_only) c.broker_configs[b->id] = std::move(configs_after);
                }
            }
            else
            {
                problem = unsupported_type_error(resource);
            }
            if (problem) op.fail("values", key, problem);
            else op.ok("values", key);
        }
    });
}

// ---------------------------------------------------------------------------------------------- ListConfigResources

KC_ADMIN_OPTIONS(ListConfigResources)
KC_ADMIN_RESULT_DESTROY(ListConfigResources)
KC_ADMIN_OWNED_ACCESSOR(ListConfigResources, all, "all")

/// configResourceTypes: a List of ConfigResourceType singletons; NULL or an empty List asks for every type. The
/// "all" future is a List of ConfigResource*: the topics (TOPIC), the brokers (BROKER) and the groups (GROUP) of the
/// cluster.
KAFKA_EXPORT void* kafka_admin_Admin_listConfigResources_err(void* admin, void* configResourceTypes, void* options,
                                                             void** err)
{
    std::set<int8_t> types;
    for (void* item : items_of(configResourceTypes))
        if (item) types.insert(static_cast<ConfigResourceType*>(item)->id);
    bool all = items_of(configResourceTypes).empty();
    return run_admin_op(admin, options, err, [&](AdminOp& op) {
        const Cluster& c = op.cluster;
        List* resources = new List(delete_as<ConfigResource>);
        auto add = [&](int8_t type, const std::string& name) {
            if (all || types.count(type)) resources->items.push_back(new ConfigResource{config_resource_type(type), name});
        };
        for (const auto& t : c.topics) add(2, t.first);
        for (const auto& b : c.brokers) add(4, std::to_string(b.id));
        for (const auto& g : c.groups) add(32, g.first);
        op.ok("all", ResultKey::none(), resources, delete_as<List>);
    });
}

// ---------------------------------------------------------------------------------------------- ElectLeaders

KC_ADMIN_OPTIONS(ElectLeaders)
KC_ADMIN_RESULT_DESTROY(ElectLeaders)
KC_ADMIN_OWNED_ACCESSOR(ElectLeaders, partitions, "partitions")

KAFKA_EXPORT void* kafka_admin_ElectionType_preferred_err(void**)
{
    static const ElectionType type{0};
    return const_cast<ElectionType*>(&type);
}

KAFKA_EXPORT void* kafka_admin_ElectionType_unclean_err(void**)
{
    static const ElectionType type{1};
    return const_cast<ElectionType*>(&type);
}

/// partitions: a List of TopicPartition*, or NULL for every partition. The "partitions" future is a Map
/// TopicPartition* -> Error* (NULL = elected). Preferred: the first replica leads if it is in sync; unclean: a
/// partition without a leader gets its first in-sync replica, else its first replica. A partition whose leader
/// already is the one the election would pick reports ELECTION_NOT_NEEDED (left out when all were asked for).
KAFKA_EXPORT void* kafka_admin_Admin_electLeaders_err(void* admin, void* electionType, void* partitions, void* options,
                                                      void** err)
{
    auto* type = need<ElectionType>(electionType, err, "election type");
    if (!type) return nullptr;
    bool preferred = type->code == 0;
    bool all = partitions == nullptr;
    std::vector<TopicPartition> requested = copy_topic_partitions(partitions);
    return run_admin_op(admin, options, err, [&](AdminOp& op) {
        Cluster& c = op.cluster;
        complete_due_reassignments(c);
        if (all) requested = all_partitions(c);
        Map* results = new Map(delete_as<TopicPartition>, delete_as<Error>);
        bool changed = false;
        for (const auto& tp : requested)
        {
            Partition* p = c.find_partition(tp);
            Error* outcome = nullptr;
            if (!p)
            {
                outcome = make_error(code::UNKNOWN_TOPIC_OR_PARTITION, UNKNOWN_PARTITION_MESSAGE);
            }
            else if (preferred)
            {
                int32_t first = p->replicas.empty() ? -1 : p->replicas.front();
                if (first >= 0 && p->leader == first)
                    outcome = make_error(records_code::ELECTION_NOT_NEEDED,
                                         "Leader election not needed for topic partition " + partition_name(tp) + ".");
                else if (first < 0 || !contains(p->isr, first))
                    outcome = make_error(records_code::PREFERRED_LEADER_NOT_AVAILABLE,
                                         "The preferred leader of " + partition_name(tp) + " is not in sync.");
                else
                {
                    p->leader = first;
                    ++p->leader_epoch;
                    changed = true;
                }
            }
            else
            {
                int32_t pick = -1;
                for (int32_t id : p->isr)
                    if (pick < 0 && c.broker(id)) pick = id;
                for (int32_t id : p->replicas)
                    if (pick < 0 && c.broker(id)) pick = id;
                if (p->leader >= 0 && c.broker(p->leader))
                    outcome = make_error(records_code::ELECTION_NOT_NEEDED,
                                         "Leader election not needed for topic partition " + partition_name(tp) + ".");
                else if (pick < 0)
                    outcome = make_error(records_code::ELIGIBLE_LEADERS_NOT_AVAILABLE,
                                         "No replica of " + partition_name(tp) + " can lead.");
                else
                {
                    p->leader = pick;
                    ++p->leader_epoch;
                    changed = true;
                }
            }
            if (all && outcome && outcome->code == records_code::ELECTION_NOT_NEEDED)
            {
                delete outcome;
                continue;
            }
            results->entries.emplace_back(new TopicPartition(tp), outcome);
        }
        if (changed) c.changed.notify_all();
        op.ok("partitions", ResultKey::none(), results, delete_as<Map>);
    });
}

// ---------------------------------------------------------------------------------------------- AlterPartitionReassignments

KC_ADMIN_OPTIONS(AlterPartitionReassignments)
KC_ADMIN_FLAG_SETTER(AlterPartitionReassignments, setAllowReplicationFactorChange, "allowReplicationFactorChange")
KC_ADMIN_RESULT_DESTROY(AlterPartitionReassignments)
KC_ADMIN_MAP_ACCESSOR(AlterPartitionReassignments, values, "values")

KAFKA_EXPORT void* kafka_admin_NewPartitionReassignment_new_err(void* targetReplicas, void**)
{
    return new NewPartitionReassignment{copy_items<int32_t>(targetReplicas)};
}

KAFKA_EXPORT void kafka_admin_NewPartitionReassignment_destroy_err(void* reassignment, void**)
{
    delete static_cast<NewPartitionReassignment*>(reassignment);
}

/// reassignments: a Map TopicPartition* -> NewPartitionReassignment* (NULL = cancel the pending one). Void
/// futures under "values". A target that adds no replica takes effect at once; otherwise the reassignment stays
/// pending (replicas = target + the original ones it removes) until the adding replicas caught up. A new target
/// replaces a pending one. Cancelling puts the original replicas back; without a pending one it is
/// NO_REASSIGNMENT_IN_PROGRESS.
KAFKA_EXPORT void* kafka_admin_Admin_alterPartitionReassignments_err(void* admin, void* reassignments, void* options,
                                                                     void** err)
{
    std::vector<std::pair<TopicPartition, std::optional<std::vector<int32_t>>>> requests;
    for (const auto& entry : entries_of(reassignments))
    {
        if (!entry.first) continue;
        std::optional<std::vector<int32_t>> target;
        if (entry.second) target = static_cast<NewPartitionReassignment*>(entry.second)->target;
        requests.emplace_back(*static_cast<TopicPartition*>(entry.first), std::move(target));
    }
    return run_admin_op(admin, options, err, [&](AdminOp& op) {
        Cluster& c = op.cluster;
        complete_due_reassignments(c);
        bool allow_rf_change = op.options.get<bool>("allowReplicationFactorChange", true);
        for (const auto& r : requests)
        {
            ResultKey key = ResultKey::of_topic_partition(r.first);
            Partition* p = c.find_partition(r.first);
            if (!p)
            {
                op.fail("values", key, code::UNKNOWN_TOPIC_OR_PARTITION, UNKNOWN_PARTITION_MESSAGE);
                continue;
            }
            if (!r.second)
            {
                if (!p->reassignment)
                {
                    op.fail("values", key, records_code::NO_REASSIGNMENT_IN_PROGRESS,
                            "No reassignment is in progress for partition " + partition_name(r.first) + ".");
                    continue;
                }
                std::vector<int32_t> original = p->reassignment->original;
                p->reassignment.reset();
                set_replicas(*p, original);
                c.changed.notify_all();
                op.ok("values", key);
                continue;
            }
            const std::vector<int32_t>& target = *r.second;
            std::vector<int32_t> original = p->reassignment ? p->reassignment->original : p->replicas;
            Error* problem = nullptr;
            std::set<int32_t> seen;
            if (target.empty())
                problem = make_error(code::INVALID_REPLICA_ASSIGNMENT, "The target replicas of " + partition_name(r.first) +
                                                                           " are empty.");
            for (int32_t id : target)
            {
                if (problem) break;
                if (!c.broker(id))
                    problem = make_error(code::INVALID_REPLICA_ASSIGNMENT, "The target replicas of " +
                                                                               partition_name(r.first) + " name broker " +
                                                                               std::to_string(id) +
                                                                               ", which is not in the cluster.");
                else if (!seen.insert(id).second)
                    problem = make_error(code::INVALID_REPLICA_ASSIGNMENT, "The target replicas of " +
                                                                               partition_name(r.first) + " list broker " +
                                                                               std::to_string(id) + " twice.");
            }
            if (!problem && !allow_rf_change && target.size() != original.size())
                problem = make_error(code::INVALID_REPLICATION_FACTOR,
                                     "The replication factor of " + partition_name(r.first) + " would change from " +
                                         std::to_string(original.size()) + " to " + std::to_string(target.size()) +
                                         ", which the options do not allow.");
            if (problem)
            {
                op.fail("values", key, problem);
                continue;
            }
            p->reassignment = Reassignment{original, target, steady_ms()};
            if (adding_of(*p->reassignment).empty())
            {
                complete_reassignment(*p);
            }
            else
            {
                std::vector<int32_t> replicas = target;
                for (int32_t id : removing_of(*p->reassignment)) replicas.push_back(id);
                p->replicas = replicas;
                p->isr = original;
            }
            c.changed.notify_all();
            op.ok("values", key);
        }
    });
}

// ---------------------------------------------------------------------------------------------- ListPartitionReassignments

KC_ADMIN_OPTIONS(ListPartitionReassignments)
KC_ADMIN_RESULT_DESTROY(ListPartitionReassignments)
KC_ADMIN_OWNED_ACCESSOR(ListPartitionReassignments, reassignments, "reassignments")

KAFKA_EXPORT void* kafka_admin_PartitionReassignment_replicas_err(void* reassignment, void** err)
{
    auto* r = need<PartitionReassignment>(reassignment, err, "partition reassignment");
    return r ? new_int_list(r->replicas) : nullptr;
}

KAFKA_EXPORT void* kafka_admin_PartitionReassignment_addingReplicas_err(void* reassignment, void** err)
{
    auto* r = need<PartitionReassignment>(reassignment, err, "partition reassignment");
    return r ? new_int_list(r->adding) : nullptr;
}

KAFKA_EXPORT void* kafka_admin_PartitionReassignment_removingReplicas_err(void* reassignment, void** err)
{
    auto* r = need<PartitionReassignment>(reassignment, err, "partition reassignment");
    return r ? new_int_list(r->removing) : nullptr;
}

/// partitions: a List of TopicPartition*, or NULL for every partition. The "reassignments" future is a Map
/// TopicPartition* -> PartitionReassignment* of the pending reassignments among them; an unknown partition fails
/// it with UNKNOWN_TOPIC_OR_PARTITION.
KAFKA_EXPORT void* kafka_admin_Admin_listPartitionReassignments_err(void* admin, void* partitions, void* options,
                                                                    void** err)
{
    bool all = partitions == nullptr;
    std::vector<TopicPartition> requested = copy_topic_partitions(partitions);
    return run_admin_op(admin, options, err, [&](AdminOp& op) {
        Cluster& c = op.cluster;
        complete_due_reassignments(c);
        if (all) requested = all_partitions(c);
        Map* pending = new Map(delete_as<TopicPartition>, delete_as<PartitionReassignment>);
        for (const auto& tp : requested)
        {
            const Partition* p = c.find_partition(tp);
            if (!p)
            {
                delete pending;
                op.fail("reassignments", ResultKey::none(), code::UNKNOWN_TOPIC_OR_PARTITION,
                        "Partition " + partition_name(tp) + " does not exist.");
                return;
            }
            if (!p->reassignment) continue;
            pending->entries.emplace_back(
                new TopicPartition(tp),
                new PartitionReassignment{p->replicas, adding_of(*p->reassignment), removing_of(*p->reassignment)});
        }
        op.ok("reassignments", ResultKey::none(), pending, delete_as<Map>);
    });
}

// ---------------------------------------------------------------------------------------------- DescribeLogDirs

KC_ADMIN_OPTIONS(DescribeLogDirs)
KC_ADMIN_RESULT_DESTROY(DescribeLogDirs)
KC_ADMIN_MAP_ACCESSOR(DescribeLogDirs, descriptions, "descriptions")

KAFKA_EXPORT void* kafka_admin_LogDirDescription_errorOf_err(void* description, void** err)
{
    need<LogDirDescription>(description, err, "log dir description");
    return nullptr;   // every log dir is online
}

KAFKA_EXPORT int64_t kafka_admin_LogDirDescription_totalBytesOf_err(void* description, void** err)
{
    auto* d = need<LogDirDescription>(description, err, "log dir description");
    return d ? d->total_bytes : -1;
}

KAFKA_EXPORT int64_t kafka_admin_LogDirDescription_usableBytesOf_err(void* description, void** err)
{
    auto* d = need<LogDirDescription>(description, err, "log dir description");
    return d ? d->usable_bytes : -1;
}

KAFKA_EXPORT int8_t kafka_admin_LogDirDescription_isCordonedOf_err(void* description, void** err)
{
    need<LogDirDescription>(description, err, "log dir description");
    return 0;
}

/// An owned Map TopicPartition* -> ReplicaInfo*.
KAFKA_EXPORT void* kafka_admin_LogDirDescription_replicaInfos_err(void* description, void** err)
{
    auto* d = need<LogDirDescription>(description, err, "log dir description");
    if (!d) return nullptr;
    Map* map = new Map(delete_as<TopicPartition>, delete_as<ReplicaInfo>);
    for (const auto& r : d->replicas) map->entries.emplace_back(new TopicPartition(r.first), new ReplicaInfo(r.second));
    return map;
}

KAFKA_EXPORT int64_t kafka_admin_ReplicaInfo_size_err(void* info, void** err)
{
    auto* i = need<ReplicaInfo>(info, err, "replica info");
    return i ? i->size : -1;
}

KAFKA_EXPORT int64_t kafka_admin_ReplicaInfo_offsetLag_err(void* info, void** err)
{
    auto* i = need<ReplicaInfo>(info, err, "replica info");
    return i ? i->offset_lag : -1;
}

KAFKA_EXPORT int8_t kafka_admin_ReplicaInfo_isFuture_err(void* info, void** err)
{
    auto* i = need<ReplicaInfo>(info, err, "replica info");
    return i && i->is_future ? 1 : 0;
}

/// brokers: a List of int32_t* broker ids. Each broker's "descriptions" future is a Map char* path ->
/// LogDirDescription*: each of its log dirs with the replicas it holds there.
KAFKA_EXPORT void* kafka_admin_Admin_describeLogDirsWithOptions_err(void* admin, void* brokers, void* options,
                                                                    void** err)
{
    std::vector<int32_t> ids = copy_items<int32_t>(brokers);
    return run_admin_op(admin, options, err, [&](AdminOp& op) {
        Cluster& c = op.cluster;
        complete_due_reassignments(c);
        for (int32_t id : ids)
        {
            ResultKey key = ResultKey::of_int(id);
            const Broker* b = c.broker(id);
            if (!b)
            {
                op.fail("descriptions", key, broker_not_available(id));
                continue;
            }
            std::map<std::string, LogDirDescription> dirs;
            dirs[b->log_dir];
            for (const auto& dir : b->more_log_dirs) dirs[dir];
            for (const auto& t : c.topics)
                for (const auto& p : t.second.partitions)
                    if (contains(p.replicas, id))
                        dirs[replica_dir(c, p, id)].replicas.emplace_back(TopicPartition{t.first, p.id},
                                                                           replica_info(p, id));
            Map* map = new Map(free_cstr, delete_as<LogDirDescription>);
            for (auto& dir : dirs)
            {
                int64_t used = 0;
                for (const auto& r : dir.second.replicas) used += r.second.size;
                dir.second.usable_bytes = dir.second.total_bytes - used;
                map->entries.emplace_back(dup_cstr(dir.first.c_str()), new LogDirDescription(std::move(dir.second)));
            }
            op.ok("descriptions", key, map, delete_as<Map>);
        }
    });
}

// ---------------------------------------------------------------------------------------------- AlterReplicaLogDirs

KC_ADMIN_OPTIONS(AlterReplicaLogDirs)
KC_ADMIN_RESULT_DESTROY(AlterReplicaLogDirs)
KC_ADMIN_MAP_ACCESSOR(AlterReplicaLogDirs, values, "values")

/// replicaAssignment: a Map TopicPartitionReplica* -> char* log dir. Void futures under "values": the replica
/// moves to the dir, which must be a log dir of its broker.
KAFKA_EXPORT void* kafka_admin_Admin_alterReplicaLogDirs_err(void* admin, void* replicaAssignment, void* options,
                                                             void** err)
{
    std::vector<std::pair<TopicPartitionReplica, std::string>> requests;
    for (const auto& entry : entries_of(replicaAssignment))
        if (entry.first && entry.second)
            requests.emplace_back(*static_cast<TopicPartitionReplica*>(entry.first),
                                  static_cast<const char*>(entry.second));
    return run_admin_op(admin, options, err, [&](AdminOp& op) {
        Cluster& c = op.cluster;
        complete_due_reassignments(c);
        for (const auto& r : requests)
        {
            const TopicPartitionReplica& replica = r.first;
            ResultKey key = replica_key(replica);
            const Broker* b = c.broker(replica.broker_id);
            Partition* p = c.find_partition(TopicPartition{replica.topic, replica.partition});
            if (!b)
                op.fail("values", key, broker_not_available(replica.broker_id));
            else if (!is_log_dir_of(*b, r.second))
                op.fail("values", key, records_code::LOG_DIR_NOT_FOUND,
                        "The log dir " + r.second + " is not a log dir of broker " + std::to_string(b->id) + ".");
            else if (!p)
                op.fail("values", key, code::UNKNOWN_TOPIC_OR_PARTITION, UNKNOWN_PARTITION_MESSAGE);
            else if (!contains(p->replicas, replica.broker_id))
                op.fail("values", key, records_code::REPLICA_NOT_AVAILABLE,
                        "Broker " + std::to_string(b->id) + " holds no replica of " +
                            partition_name({replica.topic, replica.partition}) + ".");
            else
            {
                p->replica_log_dirs[replica.broker_id] = r.second;
                op.ok("values", key);
            }
        }
    });
}

// ---------------------------------------------------------------------------------------------- DescribeReplicaLogDirs

KC_ADMIN_OPTIONS(DescribeReplicaLogDirs)
KC_ADMIN_RESULT_DESTROY(DescribeReplicaLogDirs)
KC_ADMIN_MAP_ACCESSOR(DescribeReplicaLogDirs, values, "values")

KAFKA_EXPORT const char* kafka_admin_ReplicaLogDirInfo_currentReplicaLogDirOf_err(void* info, void** err)
{
    auto* i = need<ReplicaLogDirInfo>(info, err, "replica log dir info");
    return i ? c_str_or_null(i->current) : nullptr;
}

KAFKA_EXPORT int64_t kafka_admin_ReplicaLogDirInfo_currentReplicaOffsetLagOf_err(void* info, void** err)
{
    auto* i = need<ReplicaLogDirInfo>(info, err, "replica log dir info");
    return i ? i->current_lag : -1;
}

KAFKA_EXPORT const char* kafka_admin_ReplicaLogDirInfo_futureReplicaLogDirOf_err(void* info, void** err)
{
    auto* i = need<ReplicaLogDirInfo>(info, err, "replica log dir info");
    return i ? c_str_or_null(i->future) : nullptr;
}

KAFKA_EXPORT int64_t kafka_admin_ReplicaLogDirInfo_futureReplicaOffsetLagOf_err(void* info, void** err)
{
    auto* i = need<ReplicaLogDirInfo>(info, err, "replica log dir info");
    return i ? i->future_lag : -1;
}

/// replicas: a List of TopicPartitionReplica*. Each one's "values" future is a ReplicaLogDirInfo*: the dir and lag
/// of the replica, or no dir (lag -1) when its broker holds no such replica; no future dir (nothing is moving).
KAFKA_EXPORT void* kafka_admin_Admin_describeReplicaLogDirs_err(void* admin, void* replicas, void* options, void** err)
{
    auto requests = copy_items<TopicPartitionReplica>(replicas);
    return run_admin_op(admin, options, err, [&](AdminOp& op) {
        Cluster& c = op.cluster;
        complete_due_reassignments(c);
        for (const auto& replica : requests)
        {
            ResultKey key = replica_key(replica);
            if (!c.broker(replica.broker_id))
            {
                op.fail("values", key, broker_not_available(replica.broker_id));
                continue;
            }
            auto* info = new ReplicaLogDirInfo();
            const Partition* p = c.find_partition(TopicPartition{replica.topic, replica.partition});
            if (p && contains(p->replicas, replica.broker_id))
            {
                info->current = replica_dir(c, *p, replica.broker_id);
                info->current_lag = replica_info(*p, replica.broker_id).offset_lag;
            }
            op.ok("values", key, info, delete_as<ReplicaLogDirInfo>);
        }
    });
}
