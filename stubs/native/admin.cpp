// Stand-in for the native client core `confluent_kafka`, written for this project: the admin client, the
// framework all admin operations share (admin.h), the shared admin model objects, and the topic and cluster
// operations (CreateTopics, ListTopics, DescribeTopics, DeleteTopics, CreatePartitions, DescribeCluster). All of
// its state is in the process.
#include "admin.h"

#include <algorithm>
#include <cctype>
#include <cstdlib>
#include <set>

namespace kc {

// ---------------------------------------------------------------------------------------------- result keys

ResultKey ResultKey::of_string(const std::string& s)
{
    return ResultKey{s, [s] { return static_cast<void*>(dup_cstr(s.c_str())); }, free_cstr};
}

ResultKey ResultKey::of_uuid(const Uuid& id)
{
    return ResultKey{uuid_text(id), [id] { return static_cast<void*>(new Uuid(id)); }, delete_as<Uuid>};
}

ResultKey ResultKey::of_topic_partition(const TopicPartition& tp)
{
    return ResultKey{tp.topic + '\x1f' + std::to_string(tp.partition),
                     [tp] { return static_cast<void*>(new TopicPartition(tp)); }, delete_as<TopicPartition>};
}

ResultKey ResultKey::of_int(int32_t value)
{
    return ResultKey{std::to_string(value), [value] { return static_cast<void*>(new int32_t(value)); },
                     delete_as<int32_t>};
}

// ---------------------------------------------------------------------------------------------- results

ResultCore::~ResultCore()
{
    for (auto& s : slots_)
    {
        if (s.outcome.del && s.outcome.value) s.outcome.del(s.outcome.value);
        delete s.outcome.error;
    }
    for (auto& entry : borrowed_) delete_future_handle(entry.second);
    delete all_error_;
}

ResultCore::Slot* ResultCore::find(const std::string& family, const std::string& key_text)
{
    for (auto& s : slots_)
        if (s.family == family && s.key.text == key_text) return &s;
    return nullptr;
}

ResultCore::Slot& ResultCore::slot(const std::string& family, const ResultKey& key)
{
    if (Slot* s = find(family, key.text)) return *s;
    slots_.push_back(Slot{family, key, Outcome{}, false, nullptr});
    return slots_.back();
}

void ResultCore::record(const std::string& family, const ResultKey& key, Outcome outcome)
{
    std::lock_guard<std::mutex> lock(mutex_);
    Slot& s = slot(family, key);
    if (s.recorded)
    {
        if (outcome.del && outcome.value) outcome.del(outcome.value);
        delete outcome.error;
        return;
    }
    s.outcome = outcome;
    s.recorded = true;
}

void ResultCore::fail_all(Error* e)
{
    std::lock_guard<std::mutex> lock(mutex_);
    delete all_error_;
    all_error_ = e;
}

Outcome ResultCore::take(Slot& s)
{
    if (all_error_) return Outcome{nullptr, nullptr, copy_error(all_error_)};
    if (s.recorded)
    {
        if (s.outcome.error) return Outcome{nullptr, nullptr, copy_error(s.outcome.error)};
        Outcome out = s.outcome;
        s.outcome.value = nullptr;   // the future owns it now
        return out;
    }
    // A key that failed in another family fails here too.
    for (auto& other : slots_)
        if (other.recorded && other.outcome.error && other.key.text == s.key.text)
            return Outcome{nullptr, nullptr, copy_error(other.outcome.error)};
    std::string what = s.key.text.empty() ? s.family : s.family + " of " + s.key.text;
    return Outcome{nullptr, nullptr, make_error(code::ILLEGAL_ARGUMENT, "The request has no result for " + what)};
}

namespace {

using Settlement = std::pair<std::shared_ptr<Future>, Outcome>;

void apply(std::vector<Settlement>& settlements)
{
    for (auto& s : settlements)
    {
        if (s.second.error) s.first->settle_error(s.second.error);
        else s.first->settle_value(s.second.value, s.second.del);
    }
}

}  // namespace

void ResultCore::ensure_future(Slot& s, std::vector<Settlement>& settlements)
{
    if (s.future) return;
    s.future = new_future(queue_);
    if (settled_) settlements.emplace_back(s.future, take(s));
}

void ResultCore::settle()
{
    std::vector<Settlement> settlements;
    {
        std::lock_guard<std::mutex> lock(mutex_);
        settled_ = true;
        for (auto& s : slots_)
            if (s.future) settlements.emplace_back(s.future, take(s));
    }
    apply(settlements);
}

std::shared_ptr<Future> ResultCore::future(const std::string& family, const ResultKey& key)
{
    std::vector<Settlement> settlements;
    std::shared_ptr<Future> f;
    {
        std::lock_guard<std::mutex> lock(mutex_);
        Slot& s = slot(family, key);
        ensure_future(s, settlements);
        f = s.future;
    }
    apply(settlements);
    return f;
}

Map* ResultCore::map_of(const std::string& family)
{
    std::vector<Settlement> settlements;
    Map* map = new Map(nullptr, delete_future_handle);
    {
        std::lock_guard<std::mutex> lock(mutex_);
        for (auto& s : slots_)
        {
            if (s.family != family || !s.recorded) continue;
            ensure_future(s, settlements);
            map->key_del = s.key.del;
            map->entries.emplace_back(s.key.make ? s.key.make() : nullptr, future_handle(s.future));
        }
    }
    apply(settlements);
    return map;
}

void* ResultCore::borrowed(const std::string& family)
{
    std::shared_ptr<Future> f = future(family, ResultKey::none());
    std::lock_guard<std::mutex> lock(mutex_);
    FutureHandle*& handle = borrowed_[family];
    if (!handle) handle = new FutureHandle(f);
    return handle;
}

namespace {

/// A copy of the cluster's data, for a request the admin intercepts (nothing the body does there is kept).
std::unique_ptr<Cluster> scratch_copy(const Cluster& c)
{
    auto copy = std::make_unique<Cluster>(c.bootstrap);
    copy->cluster_id = c.cluster_id;
    copy->controller_id = c.controller_id;
    copy->brokers = c.brokers;
    copy->broker_defaults = c.broker_defaults;
    copy->topics = c.topics;
    copy->groups = c.groups;
    copy->transactions = c.transactions;
    copy->next_producer_id = c.next_producer_id;
    return copy;
}

}  // namespace

void* run_admin_op(void* admin, void* options, void** err, const std::function<void(AdminOp&)>& body)
{
    Admin* a = need<Admin>(admin, err, "admin");
    if (!a) return nullptr;
    static const AdminOptions defaults;
    const AdminOptions& opts = options ? *static_cast<AdminOptions*>(options) : defaults;
    auto core = std::make_shared<ResultCore>(a->queue);
    {
        std::lock_guard<std::mutex> lock(a->cluster->mutex);
        if (Error* intercepted = a->intercept())
        {
            std::unique_ptr<Cluster> scratch = scratch_copy(*a->cluster);
            AdminOp op{*a, *scratch, opts, *core};
            body(op);
            core->fail_all(intercepted);
        }
        else
        {
            AdminOp op{*a, *a->cluster, opts, *core};
            body(op);
        }
    }
    a->queue->post([core] { core->settle(); });
    return new AdminResult{core};
}

static ResultCore* core_of(void* result, void** err)
{
    AdminResult* r = need<AdminResult>(result, err, "result");
    return r ? r->core.get() : nullptr;
}

void* result_map(void* result, const char* family, void** err)
{
    ResultCore* core = core_of(result, err);
    return core ? core->map_of(family) : nullptr;
}

void* result_future(void* result, const char* family, const ResultKey& key, void** err)
{
    ResultCore* core = core_of(result, err);
    return core ? future_handle(core->future(family, key)) : nullptr;
}

void* result_borrowed(void* result, const char* family, void** err)
{
    ResultCore* core = core_of(result, err);
    return core ? core->borrowed(family) : nullptr;
}

// ---------------------------------------------------------------------------------------------- model objects

const ConfigResourceType* config_resource_type(int8_t id)
{
    static const ConfigResourceType types[] = {{0}, {2}, {4}, {8}, {16}, {32}};
    for (const auto& t : types)
        if (t.id == id) return &t;
    return &types[0];
}

const ConfigSource* config_source(int32_t code)
{
    static const ConfigSource sources[] = {{0}, {1}, {2}, {3}, {4}, {5}, {6}, {7}};
    return &sources[code >= 0 && code <= 7 ? code : 7];
}

const ConfigType* config_type(int32_t code)
{
    static const ConfigType types[] = {{1}, {2}, {3}, {4}, {5}, {6}, {7}, {8}, {9}};
    return code >= 1 && code <= 9 ? &types[code - 1] : nullptr;
}

const AclOperation* acl_operation(int8_t code)
{
    static const AclOperation operations[] = {{0}, {1}, {2}, {3}, {4}, {5}, {6}, {7},
                                              {8}, {9}, {10}, {11}, {12}, {13}, {14}, {15}};
    return &operations[code >= 0 && code <= 15 ? code : 0];
}

List* acl_operation_list(const std::vector<int8_t>& codes)
{
    List* list = new List();
    for (int8_t code : codes) list->items.push_back(const_cast<AclOperation*>(acl_operation(code)));
    return list;
}

namespace {

/// Broker settings kept in broker_defaults that are no topic configs.
bool broker_only(const std::string& key)
{
    return key == "num.partitions" || key == "default.replication.factor" || key == "auto.create.topics.enable";
}

int32_t config_type_of(const std::string& key)
{
    static const std::map<std::string, int32_t> known = {
        {"cleanup.policy", 7}, {"compression.type", 2}, {"max.message.bytes", 3},
        {"message.timestamp.type", 2}, {"min.insync.replicas", 3}, {"retention.bytes", 5},
        {"retention.ms", 5}, {"segment.bytes", 3}, {"segment.ms", 5}, {"delete.retention.ms", 5},
        {"unclean.leader.election.enable", 1}, {"preallocate", 1},
    };
    auto it = known.find(key);
    return it == known.end() ? 2 : it->second;
}

}  // namespace

Config topic_config_of(const Cluster& cluster, const Topic& topic)
{
    std::set<std::string> keys;
    for (const auto& d : cluster.broker_defaults)
        if (!broker_only(d.first)) keys.insert(d.first);
    for (const auto& c : topic.configs) keys.insert(c.first);
    Config config;
    for (const auto& key : keys)
    {
        ConfigEntry e;
        e.name = key;
        e.value = cluster.topic_config(topic, key);
        e.source = topic.configs.count(key) ? 0 : 7;
        e.type = config_type_of(key);
        config.entries.push_back(std::move(e));
    }
    return config;
}

std::string uuid_text(const Uuid& id)
{
    static const char alphabet[] = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789-_";
    uint8_t bytes[16];
    for (int i = 0; i < 8; ++i)
    {
        bytes[i] = static_cast<uint8_t>(id.msb >> (56 - 8 * i));
        bytes[8 + i] = static_cast<uint8_t>(id.lsb >> (56 - 8 * i));
    }
    std::string text;
    for (int i = 0; i < 16; i += 3)
    {
        uint32_t n = static_cast<uint32_t>(bytes[i]) << 16;
        if (i + 1 < 16) n |= static_cast<uint32_t>(bytes[i + 1]) << 8;
        if (i + 2 < 16) n |= bytes[i + 2];
        text.push_back(alphabet[(n >> 18) & 63]);
        text.push_back(alphabet[(n >> 12) & 63]);
        if (i + 1 < 16) text.push_back(alphabet[(n >> 6) & 63]);
        if (i + 2 < 16) text.push_back(alphabet[n & 63]);
    }
    return text;
}

}  // namespace kc

// ================================================================================================ exports

using namespace kc;

// ---------------------------------------------------------------------------------------------- client

KAFKA_EXPORT void* kafka_admin_AdminClientConfig_new_err(void* configs, void**)
{
    auto* config = new AdminClientConfig();
    config->entries = copy_string_map(configs);
    return config;
}

KAFKA_EXPORT void kafka_admin_AdminClientConfig_destroy_err(void* config, void**)
{
    delete static_cast<AdminClientConfig*>(config);
}

KAFKA_EXPORT void* kafka_admin_AdminClient_create_err(void* config, void** err)
{
    auto* c = need<AdminClientConfig>(config, err, "admin client config");
    if (!c) return nullptr;
    std::optional<std::string> bootstrap = bootstrap_servers(*c, "Failed to create new KafkaAdminClient", err);
    if (!bootstrap) return nullptr;
    return new Admin(cluster_for(*bootstrap));
}

KAFKA_EXPORT void kafka_admin_Admin_destroy_err(void* admin, void**) { delete static_cast<Admin*>(admin); }

KAFKA_EXPORT void kafka_admin_Admin_setCallbacksNotify_err(void* admin, void (*notify)(void*), void* opaque, void** err)
{
    if (Admin* a = need<Admin>(admin, err, "admin")) a->queue->set_notify(notify, opaque);
}

KAFKA_EXPORT int32_t kafka_admin_Admin_executeCallbacks_err(void* admin, void** err)
{
    Admin* a = need<Admin>(admin, err, "admin");
    return a ? a->queue->drain() : 0;
}

/// Nothing is in flight once an operation returns (its futures only wait for the queue), so closing is only
/// the completion, queued behind everything already queued.
KAFKA_EXPORT void kafka_admin_Admin_closeCb_cb(void* admin, void (*cb)(void*), void* opaque)
{
    if (!admin)
    {
        cb(opaque);
        return;
    }
    static_cast<Admin*>(admin)->queue->post([cb, opaque] { cb(opaque); });
}

KAFKA_EXPORT void kafka_admin_Admin_closeWithTimeoutCb_cb(void* admin, int64_t timeoutMs, void (*cb)(void*), void* opaque)
{
    (void)timeoutMs;
    kafka_admin_Admin_closeCb_cb(admin, cb, opaque);
}

// ---------------------------------------------------------------------------------------------- Uuid

KAFKA_EXPORT uint64_t kafka_admin_Uuid_mostSignificantBits_err(void* uuid, void** err)
{
    Uuid* u = need<Uuid>(uuid, err, "uuid");
    return u ? u->msb : 0;
}

KAFKA_EXPORT uint64_t kafka_admin_Uuid_leastSignificantBits_err(void* uuid, void** err)
{
    Uuid* u = need<Uuid>(uuid, err, "uuid");
    return u ? u->lsb : 0;
}

// ---------------------------------------------------------------------------------------------- AclOperation

KAFKA_EXPORT void* kafka_admin_AclOperation_fromCode_err(int8_t code, void**)
{
    return const_cast<AclOperation*>(acl_operation(code));
}

KAFKA_EXPORT int8_t kafka_admin_AclOperation_code_err(void* operation, void** err)
{
    AclOperation* o = need<AclOperation>(operation, err, "acl operation");
    return o ? o->code : 0;
}

// ---------------------------------------------------------------------------------------------- ConfigResource

KAFKA_EXPORT void* kafka_admin_ConfigResourceType_forId_err(int8_t id, void**)
{
    return const_cast<ConfigResourceType*>(config_resource_type(id));
}

KAFKA_EXPORT int8_t kafka_admin_ConfigResourceType_id_err(void* type, void** err)
{
    ConfigResourceType* t = need<ConfigResourceType>(type, err, "config resource type");
    return t ? t->id : 0;
}

KAFKA_EXPORT void* kafka_admin_ConfigResource_new_err(void* type, const char* name, void** err)
{
    ConfigResourceType* t = need<ConfigResourceType>(type, err, "config resource type");
    return t ? new ConfigResource{t, to_string(name)} : nullptr;
}

KAFKA_EXPORT void* kafka_admin_ConfigResource_getType_err(void* resource, void** err)
{
    ConfigResource* r = need<ConfigResource>(resource, err, "config resource");
    return r ? const_cast<ConfigResourceType*>(r->type) : nullptr;
}

KAFKA_EXPORT const char* kafka_admin_ConfigResource_name_err(void* resource, void** err)
{
    ConfigResource* r = need<ConfigResource>(resource, err, "config resource");
    return r ? r->name.c_str() : nullptr;
}

KAFKA_EXPORT void kafka_admin_ConfigResource_destroy_err(void* resource, void**)
{
    delete static_cast<ConfigResource*>(resource);
}

// ---------------------------------------------------------------------------------------------- Config, ConfigEntry

KAFKA_EXPORT void* kafka_admin_Config_entries_err(void* config, void** err)
{
    Config* c = need<Config>(config, err, "config");
    if (!c) return nullptr;
    return borrowed_list(c->entries);
}

KAFKA_EXPORT void* kafka_admin_ConfigEntry_new_err(const char* name, const char* value, void**)
{
    auto* e = new ConfigEntry();
    e->name = to_string(name);
    e->value = to_optional(value);
    return e;
}

KAFKA_EXPORT const char* kafka_admin_ConfigEntry_name_err(void* entry, void** err)
{
    ConfigEntry* e = need<ConfigEntry>(entry, err, "config entry");
    return e ? e->name.c_str() : nullptr;
}

KAFKA_EXPORT const char* kafka_admin_ConfigEntry_value_err(void* entry, void** err)
{
    ConfigEntry* e = need<ConfigEntry>(entry, err, "config entry");
    return e ? c_str_or_null(e->value) : nullptr;
}

KAFKA_EXPORT const char* kafka_admin_ConfigEntry_documentation_err(void* entry, void** err)
{
    ConfigEntry* e = need<ConfigEntry>(entry, err, "config entry");
    return e ? c_str_or_null(e->documentation) : nullptr;
}

KAFKA_EXPORT int8_t kafka_admin_ConfigEntry_isReadOnly_err(void* entry, void** err)
{
    ConfigEntry* e = need<ConfigEntry>(entry, err, "config entry");
    return e && e->read_only ? 1 : 0;
}

KAFKA_EXPORT int8_t kafka_admin_ConfigEntry_isSensitive_err(void* entry, void** err)
{
    ConfigEntry* e = need<ConfigEntry>(entry, err, "config entry");
    return e && e->sensitive ? 1 : 0;
}

KAFKA_EXPORT void* kafka_admin_ConfigEntry_source_err(void* entry, void** err)
{
    ConfigEntry* e = need<ConfigEntry>(entry, err, "config entry");
    return e ? const_cast<ConfigSource*>(config_source(e->source)) : nullptr;
}

KAFKA_EXPORT void* kafka_admin_ConfigEntry_type_err(void* entry, void** err)
{
    ConfigEntry* e = need<ConfigEntry>(entry, err, "config entry");
    return e ? const_cast<ConfigType*>(config_type(e->type)) : nullptr;
}

KAFKA_EXPORT void* kafka_admin_ConfigEntry_synonyms_err(void* entry, void** err)
{
    ConfigEntry* e = need<ConfigEntry>(entry, err, "config entry");
    if (!e) return nullptr;
    return borrowed_list(e->synonyms);
}

KAFKA_EXPORT void kafka_admin_ConfigEntry_destroy_err(void* entry, void**) { delete static_cast<ConfigEntry*>(entry); }

KAFKA_EXPORT int32_t kafka_admin_ConfigSource__enum_err(void* source, void** err)
{
    ConfigSource* s = need<ConfigSource>(source, err, "config source");
    return s ? s->code : 0;
}

KAFKA_EXPORT int32_t kafka_admin_ConfigType__enum_err(void* type, void** err)
{
    ConfigType* t = need<ConfigType>(type, err, "config type");
    return t ? t->code : 0;
}

KAFKA_EXPORT const char* kafka_admin_ConfigSynonym_name_err(void* synonym, void** err)
{
    ConfigSynonym* s = need<ConfigSynonym>(synonym, err, "config synonym");
    return s ? s->name.c_str() : nullptr;
}

KAFKA_EXPORT const char* kafka_admin_ConfigSynonym_value_err(void* synonym, void** err)
{
    ConfigSynonym* s = need<ConfigSynonym>(synonym, err, "config synonym");
    return s ? c_str_or_null(s->value) : nullptr;
}

KAFKA_EXPORT void* kafka_admin_ConfigSynonym_source_err(void* synonym, void** err)
{
    ConfigSynonym* s = need<ConfigSynonym>(synonym, err, "config synonym");
    return s ? const_cast<ConfigSource*>(config_source(s->source)) : nullptr;
}

// ---------------------------------------------------------------------------------------------- TopicPartitionReplica

KAFKA_EXPORT void* kafka_admin_TopicPartitionReplica_new_err(const char* topic, int32_t partition, int32_t brokerId,
                                                             void**)
{
    return new TopicPartitionReplica{to_string(topic), partition, brokerId};
}

KAFKA_EXPORT const char* kafka_admin_TopicPartitionReplica_topic_err(void* replica, void** err)
{
    TopicPartitionReplica* r = need<TopicPartitionReplica>(replica, err, "topic partition replica");
    return r ? r->topic.c_str() : nullptr;
}

KAFKA_EXPORT int32_t kafka_admin_TopicPartitionReplica_partition_err(void* replica, void** err)
{
    TopicPartitionReplica* r = need<TopicPartitionReplica>(replica, err, "topic partition replica");
    return r ? r->partition : 0;
}

KAFKA_EXPORT int32_t kafka_admin_TopicPartitionReplica_brokerId_err(void* replica, void** err)
{
    TopicPartitionReplica* r = need<TopicPartitionReplica>(replica, err, "topic partition replica");
    return r ? r->broker_id : 0;
}

KAFKA_EXPORT void kafka_admin_TopicPartitionReplica_destroy_err(void* replica, void**)
{
    delete static_cast<TopicPartitionReplica*>(replica);
}

// ---------------------------------------------------------------------------------------------- NewTopic, NewPartitions

KAFKA_EXPORT void* kafka_admin_NewTopic_withNumPartitionsReplicationFactor_err(const char* name, int32_t numPartitions,
                                                                               int16_t replicationFactor, void**)
{
    auto* t = new NewTopic();
    t->name = to_string(name);
    t->num_partitions = numPartitions;
    t->replication_factor = replicationFactor;
    return t;
}

KAFKA_EXPORT void* kafka_admin_NewTopic_withReplicasAssignments_err(const char* name, void* replicasAssignments, void**)
{
    auto* t = new NewTopic();
    t->name = to_string(name);
    t->assignments.emplace();
    for (const auto& entry : entries_of(replicasAssignments))
        if (entry.first) t->assignments->emplace_back(*static_cast<int32_t*>(entry.first), copy_items<int32_t>(entry.second));
    return t;
}

KAFKA_EXPORT void kafka_admin_NewTopic_setConfigs_err(void* newTopic, void* configs, void** err)
{
    if (NewTopic* t = need<NewTopic>(newTopic, err, "new topic")) t->configs = copy_string_map(configs);
}

KAFKA_EXPORT void kafka_admin_NewTopic_destroy_err(void* newTopic, void**) { delete static_cast<NewTopic*>(newTopic); }

KAFKA_EXPORT void* kafka_admin_NewPartitions_increaseTo_err(int32_t totalCount, void**)
{
    return new NewPartitions{totalCount, std::nullopt};
}

KAFKA_EXPORT void* kafka_admin_NewPartitions_increaseToWithNewAssignments_err(int32_t totalCount, void* newAssignments,
                                                                               void**)
{
    auto* p = new NewPartitions{totalCount, std::vector<std::vector<int32_t>>()};
    for (void* replicas : items_of(newAssignments)) p->assignments->push_back(copy_items<int32_t>(replicas));
    return p;
}

KAFKA_EXPORT void kafka_admin_NewPartitions_destroy_err(void* newPartitions, void**)
{
    delete static_cast<NewPartitions*>(newPartitions);
}

// ---------------------------------------------------------------------------------------------- TopicCollection

KAFKA_EXPORT void* kafka_admin_TopicCollection_ofTopicNames_err(void* topicNames, void**)
{
    auto* c = new TopicCollection();
    c->names = copy_strings(topicNames);
    return c;
}

KAFKA_EXPORT void* kafka_admin_TopicCollection_ofTopicIds_err(void* topicIds, void**)
{
    auto* c = new TopicCollection();
    c->ids = copy_items<Uuid>(topicIds);
    return c;
}

KAFKA_EXPORT void kafka_admin_TopicCollection_destroy_err(void* collection, void**)
{
    delete static_cast<TopicCollection*>(collection);
}

// ---------------------------------------------------------------------------------------------- TopicListing

KAFKA_EXPORT const char* kafka_admin_TopicListing_name_err(void* listing, void** err)
{
    TopicListing* l = need<TopicListing>(listing, err, "topic listing");
    return l ? l->name.c_str() : nullptr;
}

KAFKA_EXPORT void* kafka_admin_TopicListing_topicId_err(void* listing, void** err)
{
    TopicListing* l = need<TopicListing>(listing, err, "topic listing");
    return l ? &l->id : nullptr;
}

KAFKA_EXPORT int8_t kafka_admin_TopicListing_isInternal_err(void* listing, void** err)
{
    TopicListing* l = need<TopicListing>(listing, err, "topic listing");
    return l && l->internal ? 1 : 0;
}

// ---------------------------------------------------------------------------------------------- TopicDescription

KAFKA_EXPORT const char* kafka_admin_TopicDescription_name_err(void* description, void** err)
{
    TopicDescription* d = need<TopicDescription>(description, err, "topic description");
    return d ? d->name.c_str() : nullptr;
}

KAFKA_EXPORT int8_t kafka_admin_TopicDescription_isInternal_err(void* description, void** err)
{
    TopicDescription* d = need<TopicDescription>(description, err, "topic description");
    return d && d->internal ? 1 : 0;
}

KAFKA_EXPORT void* kafka_admin_TopicDescription_partitions_err(void* description, void** err)
{
    TopicDescription* d = need<TopicDescription>(description, err, "topic description");
    if (!d) return nullptr;
    List* list = new List(delete_as<TopicPartitionInfo>);
    for (const auto& p : d->partitions) list->items.push_back(new TopicPartitionInfo(p));
    return list;
}

KAFKA_EXPORT void* kafka_admin_TopicDescription_authorizedOperations_err(void* description, void** err)
{
    TopicDescription* d = need<TopicDescription>(description, err, "topic description");
    if (!d || !d->authorized_operations) return nullptr;
    return acl_operation_list(*d->authorized_operations);
}

KAFKA_EXPORT void* kafka_admin_TopicDescription_topicId_err(void* description, void** err)
{
    TopicDescription* d = need<TopicDescription>(description, err, "topic description");
    return d ? &d->id : nullptr;
}

// ---------------------------------------------------------------------------------------------- TopicPartitionInfo

KAFKA_EXPORT int32_t kafka_admin_TopicPartitionInfo_partition_err(void* info, void** err)
{
    TopicPartitionInfo* i = need<TopicPartitionInfo>(info, err, "topic partition info");
    return i ? i->partition : 0;
}

KAFKA_EXPORT void* kafka_admin_TopicPartitionInfo_leader_err(void* info, void** err)
{
    TopicPartitionInfo* i = need<TopicPartitionInfo>(info, err, "topic partition info");
    return i && i->leader ? &*i->leader : nullptr;
}

KAFKA_EXPORT void* kafka_admin_TopicPartitionInfo_replicas_err(void* info, void** err)
{
    TopicPartitionInfo* i = need<TopicPartitionInfo>(info, err, "topic partition info");
    return i ? new_node_list(i->replicas) : nullptr;
}

KAFKA_EXPORT void* kafka_admin_TopicPartitionInfo_isr_err(void* info, void** err)
{
    TopicPartitionInfo* i = need<TopicPartitionInfo>(info, err, "topic partition info");
    return i ? new_node_list(i->isr) : nullptr;
}

KAFKA_EXPORT void* kafka_admin_TopicPartitionInfo_elr_err(void* info, void** err)
{
    TopicPartitionInfo* i = need<TopicPartitionInfo>(info, err, "topic partition info");
    return i && i->elr ? new_node_list(*i->elr) : nullptr;
}

KAFKA_EXPORT void* kafka_admin_TopicPartitionInfo_lastKnownElr_err(void* info, void** err)
{
    TopicPartitionInfo* i = need<TopicPartitionInfo>(info, err, "topic partition info");
    return i && i->last_known_elr ? new_node_list(*i->last_known_elr) : nullptr;
}

// ================================================================================================ operations

namespace {

const char* const UNKNOWN_TOPIC_MESSAGE = "This server does not host this topic-partition.";
const char* const UNKNOWN_TOPIC_ID_MESSAGE = "This server does not host this topic ID.";

/// Topic-level operations an authorized-operations list reports (everything is allowed here).
const std::vector<int8_t> TOPIC_OPERATIONS = {3, 4, 5, 6, 7, 8, 10, 11};   // READ .. ALTER_CONFIGS
const std::vector<int8_t> CLUSTER_OPERATIONS = {5, 7, 8, 9, 10, 11, 12};  // CREATE .. IDEMPOTENT_WRITE

bool is_internal_name(const std::string& name)
{
    return name == "__consumer_offsets" || name == "__transaction_state";
}

/// Legal topic names: 1..249 characters of [a-zA-Z0-9._-], not "." or "..".
bool valid_topic_name(const std::string& name)
{
    if (name.empty() || name.size() > 249 || name == "." || name == "..") return false;
    for (char c : name)
        if (!std::isalnum(static_cast<unsigned char>(c)) && c != '.' && c != '_' && c != '-') return false;
    return true;
}

Error* invalid_topic_error(const std::string& name)
{
    auto view = std::make_shared<ErrorView>(ViewKind::InvalidTopic);
    view->topics.push_back(name);
    return make_view_error(code::INVALID_TOPIC, "Topic name \"" + name + "\" is illegal: it must be 1 to 249 "
                                                "characters of ASCII letters, digits, '.', '_' and '-'.", view);
}

int32_t default_int(const Cluster& c, const char* key)
{
    auto it = c.broker_defaults.find(key);
    return it == c.broker_defaults.end() ? 1 : static_cast<int32_t>(std::strtol(it->second.c_str(), nullptr, 10));
}

/// An error when a replica list names no broker, an unknown broker, or one broker twice.
Error* check_replicas(const Cluster& c, const std::vector<int32_t>& replicas, const std::string& what)
{
    if (replicas.empty()) return make_error(code::INVALID_REPLICA_ASSIGNMENT, what + " has no replicas.");
    std::set<int32_t> seen;
    for (int32_t id : replicas)
    {
        if (!c.broker(id))
            return make_error(code::INVALID_REPLICA_ASSIGNMENT,
                              what + " is assigned to broker " + std::to_string(id) + ", which is not in the cluster.");
        if (!seen.insert(id).second)
            return make_error(code::INVALID_REPLICA_ASSIGNMENT,
                              what + " lists broker " + std::to_string(id) + " more than once.");
    }
    return nullptr;
}

Partition assigned_partition(int32_t id, const std::vector<int32_t>& replicas)
{
    Partition p;
    p.id = id;
    p.replicas = replicas;
    p.isr = replicas;
    p.leader = replicas.front();
    return p;
}

TopicDescription describe(const Cluster& c, const Topic& t, bool authorized_operations)
{
    TopicDescription d;
    d.name = t.name;
    d.internal = t.internal;
    d.id = t.id;
    for (const auto& p : t.partitions) d.partitions.push_back(c.topic_partition_info(p));
    if (authorized_operations) d.authorized_operations = TOPIC_OPERATIONS;
    return d;
}

}  // namespace

// ---------------------------------------------------------------------------------------------- CreateTopics

KC_ADMIN_OPTIONS(CreateTopics)
KC_ADMIN_FLAG_SETTER(CreateTopics, setValidateOnly, "validateOnly")
KC_ADMIN_FLAG_SETTER(CreateTopics, setRetryOnQuotaViolation, "retryOnQuotaViolation")
KC_ADMIN_RESULT_DESTROY(CreateTopics)
KC_ADMIN_MAP_ACCESSOR(CreateTopics, values, "values")

#define KC_CREATE_TOPICS_KEYED(method, family)                                                                  \
    KAFKA_EXPORT void* kafka_admin_CreateTopicsResult_##method##_err(void* result, void* key, void** err)      \
    {                                                                                                           \
        return result_future(result, family, ResultKey::of_string(to_string(static_cast<const char*>(key))), err); \
    }
KC_CREATE_TOPICS_KEYED(config, "config")
KC_CREATE_TOPICS_KEYED(topicId, "topicId")
KC_CREATE_TOPICS_KEYED(numPartitions, "numPartitions")
KC_CREATE_TOPICS_KEYED(replicationFactor, "replicationFactor")
#undef KC_CREATE_TOPICS_KEYED

/// Each topic: checked, then created (unless validateOnly). Its "values" future is void; "numPartitions" and
/// "replicationFactor" are int32_t*, "topicId" a Uuid* (zero when only validated), "config" a Config*.
KAFKA_EXPORT void* kafka_admin_Admin_createTopics_err(void* admin, void* newTopics, void* options, void** err)
{
    return run_admin_op(admin, options, err, [&](AdminOp& op) {
        Cluster& c = op.cluster;
        bool validate_only = op.options.get<bool>("validateOnly", false);
        for (void* item : items_of(newTopics))
        {
            if (!item) continue;
            const NewTopic& nt = *static_cast<NewTopic*>(item);
            ResultKey key = ResultKey::of_string(nt.name);
            if (!valid_topic_name(nt.name))
            {
                op.fail("values", key, invalid_topic_error(nt.name));
                continue;
            }
            if (c.find_topic(nt.name))
            {
                op.fail("values", key, code::TOPIC_EXISTS, "Topic '" + nt.name + "' already exists.");
                continue;
            }
            int32_t partitions;
            int32_t replication;
            std::vector<std::pair<int32_t, std::vector<int32_t>>> assignments;
            Error* problem = nullptr;
            if (nt.assignments)
            {
                assignments = *nt.assignments;
                std::sort(assignments.begin(), assignments.end(),
                          [](const auto& a, const auto& b) { return a.first < b.first; });
                if (assignments.empty())
                    problem = make_error(code::INVALID_REPLICA_ASSIGNMENT, "The replica assignment is empty.");
                for (size_t i = 0; !problem && i < assignments.size(); ++i)
                {
                    if (assignments[i].first != static_cast<int32_t>(i))
                        problem = make_error(code::INVALID_REPLICA_ASSIGNMENT,
                                             "Partitions should be numbered consecutively from 0, but partition " +
                                                 std::to_string(i) + " is missing.");
                    else
                        problem = check_replicas(c, assignments[i].second, "Partition " + std::to_string(i));
                }
                partitions = static_cast<int32_t>(assignments.size());
                replication = assignments.empty() ? 0 : static_cast<int32_t>(assignments.front().second.size());
            }
            else
            {
                partitions = nt.num_partitions == -1 ? default_int(c, "num.partitions") : nt.num_partitions;
                replication = nt.replication_factor == -1 ? default_int(c, "default.replication.factor")
                                                          : nt.replication_factor;
                int32_t brokers = static_cast<int32_t>(c.brokers.size());
                if (partitions < 1)
                    problem = make_error(code::INVALID_PARTITIONS, "Number of partitions must be larger than 0.");
                else if (replication < 1)
                    problem = make_error(code::INVALID_REPLICATION_FACTOR, "Replication factor must be larger than 0.");
                else if (replication > brokers)
                    problem = make_error(code::INVALID_REPLICATION_FACTOR,
                                         "Replication factor: " + std::to_string(replication) +
                                             " larger than available brokers: " + std::to_string(brokers) + ".");
            }
            if (problem)
            {
                op.fail("values", key, problem);
                continue;
            }
            Topic proposed;
            proposed.name = nt.name;
            proposed.configs = std::map<std::string, std::string>(nt.configs.begin(), nt.configs.end());
            const Topic* made = &proposed;
            if (!validate_only)
            {
                if (nt.assignments)
                {
                    Topic& t = c.topics[nt.name];
                    t = proposed;
                    t.id = c.new_uuid();
                    t.internal = is_internal_name(nt.name);
                    for (const auto& a : assignments) t.partitions.push_back(assigned_partition(a.first, a.second));
                    c.changed.notify_all();
                    made = &t;
                }
                else
                {
                    made = &c.create_topic(nt.name, partitions, static_cast<int16_t>(replication), proposed.configs);
                }
            }
            op.ok("values", key);
            op.ok("numPartitions", key, new int32_t(partitions), delete_as<int32_t>);
            op.ok("replicationFactor", key, new int32_t(replication), delete_as<int32_t>);
            op.ok("topicId", key, new Uuid(made->id), delete_as<Uuid>);
            op.ok("config", key, new Config(topic_config_of(c, *made)), delete_as<Config>);
        }
    });
}

// ---------------------------------------------------------------------------------------------- ListTopics

KC_ADMIN_OPTIONS(ListTopics)
KC_ADMIN_FLAG_SETTER(ListTopics, setListInternal, "listInternal")
KC_ADMIN_RESULT_DESTROY(ListTopics)
KC_ADMIN_OWNED_ACCESSOR(ListTopics, namesToListings, "namesToListings")

/// One future: a Map char* name -> TopicListing*, by name; internal topics only with listInternal.
KAFKA_EXPORT void* kafka_admin_Admin_listTopicsWithOptions_err(void* admin, void* options, void** err)
{
    return run_admin_op(admin, options, err, [&](AdminOp& op) {
        bool internal = op.options.get<bool>("listInternal", false);
        Map* listings = new Map(free_cstr, delete_as<TopicListing>);
        for (auto& entry : op.cluster.topics)
        {
            Topic& t = entry.second;
            if (!t.fetch_visible() || (t.internal && !internal)) continue;   // hidden by the mock controls
            listings->entries.emplace_back(dup_cstr(t.name.c_str()), new TopicListing{t.name, t.id, t.internal});
        }
        op.ok("namesToListings", ResultKey::none(), listings, delete_as<Map>);
    });
}

// ---------------------------------------------------------------------------------------------- DescribeTopics

KC_ADMIN_OPTIONS(DescribeTopics)
KC_ADMIN_FLAG_SETTER(DescribeTopics, setIncludeAuthorizedOperations, "includeAuthorizedOperations")
KC_ADMIN_INT_SETTER(DescribeTopics, setPartitionSizeLimitPerResponse, "partitionSizeLimitPerResponse")
KC_ADMIN_RESULT_DESTROY(DescribeTopics)
KC_ADMIN_MAP_ACCESSOR(DescribeTopics, topicNameValues, "topicNameValues")
KC_ADMIN_MAP_ACCESSOR(DescribeTopics, topicIdValues, "topicIdValues")

namespace {

/// Futures of TopicDescription*: "topicNameValues" by name, or "topicIdValues" by id.
void* describe_topics(void* admin, const TopicCollection& topics, void* options, void** err)
{
    return run_admin_op(admin, options, err, [&](AdminOp& op) {
        bool authorized = op.options.get<bool>("includeAuthorizedOperations", false);
        for (const auto& name : topics.names)
        {
            ResultKey key = ResultKey::of_string(name);
            Topic* t = op.cluster.find_topic(name);
            if (t && t->fetch_visible())   // hidden by the mock controls: unknown
                op.ok("topicNameValues", key, new TopicDescription(describe(op.cluster, *t, authorized)),
                      delete_as<TopicDescription>);
            else
                op.fail("topicNameValues", key, code::UNKNOWN_TOPIC_OR_PARTITION, UNKNOWN_TOPIC_MESSAGE);
        }
        for (const auto& id : topics.ids)
        {
            ResultKey key = ResultKey::of_uuid(id);
            Topic* t = op.cluster.find_topic_by_id(id);
            if (t && t->fetch_visible())
                op.ok("topicIdValues", key, new TopicDescription(describe(op.cluster, *t, authorized)),
                      delete_as<TopicDescription>);
            else
                op.fail("topicIdValues", key, code::UNKNOWN_TOPIC_ID, UNKNOWN_TOPIC_ID_MESSAGE);
        }
    });
}

}  // namespace

KAFKA_EXPORT void* kafka_admin_Admin_describeTopics_err(void* admin, void* topicNames, void* options, void** err)
{
    TopicCollection names;
    names.names = copy_strings(topicNames);
    return describe_topics(admin, names, options, err);
}

KAFKA_EXPORT void* kafka_admin_Admin_describeTopicsWithOptions_err(void* admin, void* topics, void* options, void** err)
{
    TopicCollection* c = need<TopicCollection>(topics, err, "topic collection");
    return c ? describe_topics(admin, *c, options, err) : nullptr;
}

// ---------------------------------------------------------------------------------------------- DeleteTopics

KC_ADMIN_OPTIONS(DeleteTopics)
KC_ADMIN_FLAG_SETTER(DeleteTopics, setRetryOnQuotaViolation, "retryOnQuotaViolation")
KC_ADMIN_RESULT_DESTROY(DeleteTopics)
KC_ADMIN_MAP_ACCESSOR(DeleteTopics, topicNameValues, "topicNameValues")
KC_ADMIN_MAP_ACCESSOR(DeleteTopics, topicIdValues, "topicIdValues")

namespace {

/// Void futures: "topicNameValues" by name, or "topicIdValues" by id.
void* delete_topics(void* admin, const TopicCollection& topics, void* options, void** err)
{
    return run_admin_op(admin, options, err, [&](AdminOp& op) {
        Cluster& c = op.cluster;
        for (const auto& name : topics.names)
        {
            ResultKey key = ResultKey::of_string(name);
            if (c.topics.erase(name)) op.ok("topicNameValues", key);
            else op.fail("topicNameValues", key, code::UNKNOWN_TOPIC_OR_PARTITION, UNKNOWN_TOPIC_MESSAGE);
        }
        for (const auto& id : topics.ids)
        {
            ResultKey key = ResultKey::of_uuid(id);
            if (const Topic* t = c.find_topic_by_id(id))
            {
                std::string name = t->name;
                c.topics.erase(name);
                op.ok("topicIdValues", key);
            }
            else
            {
                op.fail("topicIdValues", key, code::UNKNOWN_TOPIC_ID, UNKNOWN_TOPIC_ID_MESSAGE);
            }
        }
        c.changed.notify_all();
    });
}

}  // namespace

KAFKA_EXPORT void* kafka_admin_Admin_deleteTopics_err(void* admin, void* topicNames, void* options, void** err)
{
    TopicCollection names;
    names.names = copy_strings(topicNames);
    return delete_topics(admin, names, options, err);
}

KAFKA_EXPORT void* kafka_admin_Admin_deleteTopicsWithOptions_err(void* admin, void* topics, void* options, void** err)
{
    TopicCollection* c = need<TopicCollection>(topics, err, "topic collection");
    return c ? delete_topics(admin, *c, options, err) : nullptr;
}

// ---------------------------------------------------------------------------------------------- CreatePartitions

KC_ADMIN_OPTIONS(CreatePartitions)
KC_ADMIN_FLAG_SETTER(CreatePartitions, setValidateOnly, "validateOnly")
KC_ADMIN_FLAG_SETTER(CreatePartitions, setRetryOnQuotaViolation, "retryOnQuotaViolation")
KC_ADMIN_RESULT_DESTROY(CreatePartitions)
KC_ADMIN_MAP_ACCESSOR(CreatePartitions, values, "values")

/// newPartitions: a Map char* topic -> NewPartitions*. Void futures under "values" by topic. New partitions
/// without assignments get as many replicas as the topic's first partition.
KAFKA_EXPORT void* kafka_admin_Admin_createPartitions_err(void* admin, void* newPartitions, void* options, void** err)
{
    return run_admin_op(admin, options, err, [&](AdminOp& op) {
        Cluster& c = op.cluster;
        bool validate_only = op.options.get<bool>("validateOnly", false);
        for (const auto& entry : entries_of(newPartitions))
        {
            if (!entry.first || !entry.second) continue;
            std::string name = static_cast<const char*>(entry.first);
            const NewPartitions& np = *static_cast<NewPartitions*>(entry.second);
            ResultKey key = ResultKey::of_string(name);
            Topic* t = c.find_topic(name);
            if (!t)
            {
                op.fail("values", key, code::UNKNOWN_TOPIC_OR_PARTITION, UNKNOWN_TOPIC_MESSAGE);
                continue;
            }
            int32_t current = static_cast<int32_t>(t->partitions.size());
            if (np.total < current)
            {
                op.fail("values", key, code::INVALID_PARTITIONS,
                        "Topic currently has " + std::to_string(current) + " partitions, which is higher than the "
                        "requested " + std::to_string(np.total) + ".");
                continue;
            }
            if (np.total == current)
            {
                op.fail("values", key, code::INVALID_PARTITIONS,
                        "Topic already has " + std::to_string(current) + " partitions.");
                continue;
            }
            Error* problem = nullptr;
            if (np.assignments)
            {
                int32_t added = np.total - current;
                if (static_cast<int32_t>(np.assignments->size()) != added)
                    problem = make_error(code::INVALID_REPLICA_ASSIGNMENT,
                                         "Increasing the number of partitions by " + std::to_string(added) + " but " +
                                             std::to_string(np.assignments->size()) + " assignments provided.");
                for (size_t i = 0; !problem && i < np.assignments->size(); ++i)
                    problem = check_replicas(c, (*np.assignments)[i], "Partition " + std::to_string(current + i));
            }
            if (problem)
            {
                op.fail("values", key, problem);
                continue;
            }
            if (!validate_only)
            {
                if (np.assignments)
                {
                    for (const auto& replicas : *np.assignments)
                        t->partitions.push_back(assigned_partition(static_cast<int32_t>(t->partitions.size()), replicas));
                    c.changed.notify_all();
                }
                else
                {
                    int16_t rf = t->partitions.empty() ? 1 : static_cast<int16_t>(t->partitions.front().replicas.size());
                    c.add_partitions(*t, np.total, rf);
                }
            }
            op.ok("values", key);
        }
    });
}

// ---------------------------------------------------------------------------------------------- DescribeCluster

KC_ADMIN_OPTIONS(DescribeCluster)
KC_ADMIN_FLAG_SETTER(DescribeCluster, setIncludeAuthorizedOperations, "includeAuthorizedOperations")
KC_ADMIN_FLAG_SETTER(DescribeCluster, setIncludeFencedBrokers, "includeFencedBrokers")
KC_ADMIN_RESULT_DESTROY(DescribeCluster)
KC_ADMIN_OWNED_ACCESSOR(DescribeCluster, nodes, "nodes")
KC_ADMIN_OWNED_ACCESSOR(DescribeCluster, controller, "controller")
KC_ADMIN_OWNED_ACCESSOR(DescribeCluster, clusterId, "clusterId")
KC_ADMIN_OWNED_ACCESSOR(DescribeCluster, authorizedOperations, "authorizedOperations")

/// Futures: "nodes" a List of Node*, "controller" a Node*, "clusterId" a char*, "authorizedOperations" a List of
/// AclOperation singletons, or NULL when not requested.
KAFKA_EXPORT void* kafka_admin_Admin_describeClusterWithOptions_err(void* admin, void* options, void** err)
{
    return run_admin_op(admin, options, err, [&](AdminOp& op) {
        const Cluster& c = op.cluster;
        std::vector<Node> nodes;
        for (const auto& b : c.brokers) nodes.push_back(c.node(b.id));
        op.ok("nodes", ResultKey::none(), new_node_list(nodes), delete_as<List>);
        op.ok("controller", ResultKey::none(), new Node(c.node(c.controller_id)), delete_as<Node>);
        op.ok("clusterId", ResultKey::none(), dup_cstr(c.cluster_id.c_str()), free_cstr);
        List* operations = nullptr;
        if (op.options.get<bool>("includeAuthorizedOperations", false)) operations = acl_operation_list(CLUSTER_OPERATIONS);
        op.ok("authorizedOperations", ResultKey::none(), operations, operations ? delete_as<List> : nullptr);
    });
}
