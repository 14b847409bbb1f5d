// Stand-in for the native client core `confluent_kafka`, written for this project: the admin client and the
// framework every admin operation shares (options, results, futures, the operation runner), plus the model
// objects of the topic and cluster operations that other operations reuse. All of its state is in the process.
//
// ================================================================================== adding an admin operation
//
// Natives come from src/Internal/Interop/NativeMethods.AdminClient.cs (kafka_admin_<Class>_<method>_err).
// For an operation <Op> (example: DeleteRecords), in your own admin_<area>.cpp:
//
//  1. Options: `KC_ADMIN_OPTIONS(DeleteRecords)` gives New/Destroy/SetTimeoutMs. Extra setters:
//     `KC_ADMIN_FLAG_SETTER(Op, setValidateOnly, "validateOnly")` (int8 -> bool),
//     `KC_ADMIN_INT_SETTER(Op, setBrokerId, "brokerId")` (int32), `KC_ADMIN_LONG_SETTER(...)` (int64), or by hand:
//     `if (auto* o = need<AdminOptions>(options, err, "options")) o->set("key", value);`; the body reads with
//     `op.options.get<T>("key", default)` (T = the stored type: bool, int32_t, int64_t, whatever was set).
//  2. Result: `KC_ADMIN_RESULT_DESTROY(DeleteRecords)`. Accessors, by the shape of the managed accessor:
//       map of key -> future       KC_ADMIN_MAP_ACCESSOR(DeleteRecords, lowWatermarks, "lowWatermarks")
//       owned future (unkeyed)     KC_ADMIN_OWNED_ACCESSOR(UnregisterController, all, "all")
//       borrowed future (unkeyed)  KC_ADMIN_BORROWED_ACCESSOR(CreateDelegationToken, delegationToken, "token")
//       keyed owned future         by hand: `return result_future(result, "numPartitions",
//                                      ResultKey::of_string(static_cast<const char*>(key)), err);`
//     The family string ("lowWatermarks") only has to match what the entry call records.
//  3. Entry call. The body runs inside the call, so it may read the borrowed inputs directly (keep no pointer
//     to them: they die when the call returns):
//         KAFKA_EXPORT void* kafka_admin_Admin_deleteRecords_err(void* admin, void* map, void* options, void** err)
//         {
//             return run_admin_op(admin, options, err, [&](AdminOp& op) {
//                 for (auto& r : ...entries of map...) {
//                     ResultKey key = ResultKey::of_topic_partition(r.tp);
//                     Partition* p = op.cluster.find_partition(r.tp);
//                     if (!p) { op.fail("lowWatermarks", key, code::UNKNOWN_TOPIC_OR_PARTITION, "..."); continue; }
//                     ...change the cluster...
//                     op.ok("lowWatermarks", key, new DeletedRecords{...}, delete_as<DeletedRecords>);
//                 }
//             });
//         }
//     The body runs with op.cluster.mutex held (call no managed code, post nothing there). Each op.ok/op.fail
//     records an outcome for (family, key) (the first one recorded counts; a map accessor lists the keys of its
//     family in record order); after the body the outcomes settle the result's futures in a job
//     posted to the admin's CallbackQueue, so completions reach managed code through AdminExecuteCallbacks.
//     Values are owned by their future from then on (freed with the deleter) and borrowed by managed code:
//     put there exactly what the managed copy-out reads (a List*, a Map*, an int32_t*, a char* ...).
//     A key that failed in one family fails in all its other families with the same error (CreateTopics:
//     "values" fails, so "numPartitions" of that topic fails too). Asking for a (family, key) the body never
//     recorded gives a future failed with ILLEGAL_ARGUMENT.
//     Request-level failures (bad arguments) go to err and the call returns NULL (use `need<T>`, `fail`).
//  4. Model objects: readers return strings/sub-objects borrowed from their object, and NEW owned lists where
//     the managed copy-out frees them (List with a deleter frees its elements; a List without one only the container).
//     Enum-like handles are singletons (never destroyed): see acl_operation(), config_source(), ...
//  5. Mock admin client: derive from Admin over new_private_cluster(...); every Admin* export works on it.
//     Override Admin::intercept() to fail a whole request (TimeoutNextRequest): the body then runs against a
//     scratch copy of the cluster, so nothing changes, and every future fails with the returned error.
//
// Worked examples: the operations at the end of admin.cpp (CreateTopics: a map plus keyed families;
// ListTopics / DescribeCluster: unkeyed owned futures; DescribeTopics / DeleteTopics: maps keyed by name or id).
// Shared helpers here for other operations: topic_config_of (a topic's Config, for CreateTopics' "config" future),
// ConfigResource / ConfigEntry / TopicPartitionReplica model objects, acl_operation (AclOperation singletons).
#pragma once

#include "cluster.h"

#include <any>
#include <map>

namespace kc {

// ---------------------------------------------------------------------------------------------- client

/// AdminClientConfigNew: a copy of the char* -> char* map.
struct AdminClientConfig : StringConfig {};

/// The admin view every kafka_admin_Admin_* export receives (the real client, or a mock's view).
class Admin {
public:
    explicit Admin(std::shared_ptr<Cluster> c) : cluster(std::move(c)), queue(std::make_shared<CallbackQueue>()) {}
    /// Drops queued callbacks and never notifies again.
    virtual ~Admin() { queue->shutdown(); }
    Admin(const Admin&) = delete;
    Admin& operator=(const Admin&) = delete;

    const std::shared_ptr<Cluster> cluster;
    const std::shared_ptr<CallbackQueue> queue;

    /// Called before each operation (cluster lock held). An error (owned) fails every future of that request;
    /// the operation then runs on a scratch copy of the cluster. Default: none.
    virtual Error* intercept() { return nullptr; }
};

// ---------------------------------------------------------------------------------------------- options

/// Every <Op>Options handle: the timeout and a key -> value store of whatever setters were called.
struct AdminOptions {
    int32_t timeout_ms = -1;   // -1 = not set
    std::map<std::string, std::any> values;

    void set(const std::string& key, std::any value) { values[key] = std::move(value); }
    bool has(const std::string& key) const { return values.count(key) != 0; }
    /// The value set under key (of type T), else def.
    template <class T> T get(const std::string& key, T def) const
    {
        auto it = values.find(key);
        if (it == values.end()) return def;
        if (const T* v = std::any_cast<T>(&it->second)) return *v;
        return def;
    }
};

// ---------------------------------------------------------------------------------------------- results

/// Identifies a keyed future. `text` is compared (so a key given by another pointer with the same value
/// matches); `make` builds the owned key object a map accessor puts in its map, freed with `del`.
struct ResultKey {
    std::string text;
    std::function<void*()> make;
    Deleter del = nullptr;

    /// No key (unkeyed accessors).
    static ResultKey none() { return ResultKey{}; }
    /// Map key char* (a copy).
    static ResultKey of_string(const std::string& s);
    /// Map key Uuid*.
    static ResultKey of_uuid(const Uuid& id);
    /// Map key TopicPartition*.
    static ResultKey of_topic_partition(const TopicPartition& tp);
    /// Map key int32_t*.
    static ResultKey of_int(int32_t value);
};

/// What a (family, key) settles with: a value (owned until settled; may be NULL) or an error.
struct Outcome {
    void* value = nullptr;
    Deleter del = nullptr;
    Error* error = nullptr;
};

/// The shared state of a result: outcomes recorded by the operation and the futures handed out. Kept alive by
/// the result handle and by the posted settle job, whichever lives longer.
class ResultCore {
public:
    explicit ResultCore(std::shared_ptr<CallbackQueue> queue) : queue_(std::move(queue)) {}
    ~ResultCore();
    ResultCore(const ResultCore&) = delete;
    ResultCore& operator=(const ResultCore&) = delete;

    /// Records the outcome of (family, key); the first one recorded for a (family, key) counts.
    void record(const std::string& family, const ResultKey& key, Outcome outcome);
    /// Every future of the request fails with a copy of e (owned), whatever was recorded.
    void fail_all(Error* e);
    /// Settles every future made so far from the recorded outcomes; later futures settle when made.
    void settle();

    /// The future of (family, key) (made on first use).
    std::shared_ptr<Future> future(const std::string& family, const ResultKey& key);
    /// An owned Map: key object -> new future handle, for every key recorded under family, in record order.
    Map* map_of(const std::string& family);
    /// A future handle owned by the result (the same one on every call).
    void* borrowed(const std::string& family);

private:
    struct Slot {
        std::string family;
        ResultKey key;
        Outcome outcome;
        bool recorded = false;
        std::shared_ptr<Future> future;
    };
    Slot* find(const std::string& family, const std::string& key_text);
    Slot& slot(const std::string& family, const ResultKey& key);
    /// The outcome a slot settles with (a copy of an error; the value moved out). Lock held.
    Outcome take(Slot& s);
    /// Makes the slot's future if it has none; once the request is settled, the new future's settlement is added to
    /// settlements. Lock held.
    void ensure_future(Slot& s, std::vector<std::pair<std::shared_ptr<Future>, Outcome>>& settlements);

    std::shared_ptr<CallbackQueue> queue_;
    std::mutex mutex_;
    std::deque<Slot> slots_;                       // stable addresses
    std::map<std::string, FutureHandle*> borrowed_;
    Error* all_error_ = nullptr;
    bool settled_ = false;
};

/// Every <Op>Result handle.
struct AdminResult {
    std::shared_ptr<ResultCore> core;
};

/// What an operation body works with (see the guide at the top).
struct AdminOp {
    Admin& admin;
    Cluster& cluster;                 // the admin's cluster (lock held), or a scratch copy when intercepted
    const AdminOptions& options;      // the options given, or defaults
    ResultCore& result;

    void ok(const std::string& family, const ResultKey& key, void* value = nullptr, Deleter del = nullptr)
    {
        result.record(family, key, Outcome{value, del, nullptr});
    }
    void fail(const std::string& family, const ResultKey& key, Error* e)
    {
        result.record(family, key, Outcome{nullptr, nullptr, e});
    }
    void fail(const std::string& family, const ResultKey& key, int32_t code, std::string message)
    {
        fail(family, key, make_error(code, std::move(message)));
    }
};

/// Runs body with the cluster lock held and returns a new AdminResult* (NULL with err set when admin is NULL).
/// The recorded outcomes settle the futures through the admin's callback queue.
void* run_admin_op(void* admin, void* options, void** err, const std::function<void(AdminOp&)>& body);

/// The accessor shapes (result = an AdminResult*).
void* result_map(void* result, const char* family, void** err);
void* result_future(void* result, const char* family, const ResultKey& key, void** err);
void* result_borrowed(void* result, const char* family, void** err);

// ---------------------------------------------------------------------------------------------- codes

namespace code {
constexpr int32_t TOPIC_EXISTS = 36;
constexpr int32_t INVALID_PARTITIONS = 37;
constexpr int32_t INVALID_REPLICATION_FACTOR = 38;
constexpr int32_t INVALID_REPLICA_ASSIGNMENT = 39;
constexpr int32_t INVALID_CONFIG = 40;
constexpr int32_t INVALID_REQUEST = 42;
constexpr int32_t UNKNOWN_TOPIC_ID = 100;
}  // namespace code

// ---------------------------------------------------------------------------------------------- model objects

/// NewTopicWith...: counts (-1 = broker default) or replica assignments (partition -> broker ids); configs.
struct NewTopic {
    std::string name;
    int32_t num_partitions = -1;
    int16_t replication_factor = -1;
    std::optional<std::vector<std::pair<int32_t, std::vector<int32_t>>>> assignments;
    std::vector<std::pair<std::string, std::string>> configs;
};

/// NewPartitionsIncreaseTo[WithNewAssignments]: the new total, and broker ids per added partition.
struct NewPartitions {
    int32_t total = 0;
    std::optional<std::vector<std::vector<int32_t>>> assignments;
};

/// TopicCollectionOfTopicNames / OfTopicIds.
struct TopicCollection {
    std::vector<std::string> names;
    std::vector<Uuid> ids;
};

struct TopicPartitionReplica {
    std::string topic;
    int32_t partition = -1;
    int32_t broker_id = -1;
};

/// ConfigResourceType singleton (ids: UNKNOWN 0, TOPIC 2, BROKER 4, BROKER_LOGGER 8, CLIENT_METRICS 16,
/// GROUP 32).
struct ConfigResourceType {
    int8_t id;
};
/// The singleton of id (UNKNOWN for any other id).
const ConfigResourceType* config_resource_type(int8_t id);

struct ConfigResource {
    const ConfigResourceType* type;
    std::string name;
};

/// ConfigSource codes 0..7: DYNAMIC_TOPIC, DYNAMIC_BROKER_LOGGER, DYNAMIC_BROKER, DYNAMIC_DEFAULT_BROKER,
/// DYNAMIC_CLIENT_METRICS, DYNAMIC_GROUP, STATIC_BROKER, DEFAULT. ConfigType codes 1..9: BOOLEAN, STRING, INT,
/// SHORT, LONG, DOUBLE, LIST, CLASS, PASSWORD. Handles are singletons (pointers to these).
struct ConfigSource { int32_t code; };
struct ConfigType { int32_t code; };
const ConfigSource* config_source(int32_t code);
const ConfigType* config_type(int32_t code);   // NULL for codes outside 1..9

struct ConfigSynonym {
    std::string name;
    std::optional<std::string> value;
    int32_t source = 7;
};

/// A config entry read back (Config entries), or one made by ConfigEntryNew (name, value) for AlterConfigOp.
struct ConfigEntry {
    std::string name;
    std::optional<std::string> value;
    int32_t source = 7;
    bool sensitive = false, read_only = false;
    int32_t type = 0;                  // 0 = none
    std::optional<std::string> documentation;
    std::vector<ConfigSynonym> synonyms;
};

/// The handle of a C# Config (ConfigEntries reads it).
struct Config {
    std::vector<ConfigEntry> entries;
};

/// A topic's config as described: every broker default and every key set on the topic, sorted by name; keys set
/// on the topic are DYNAMIC_TOPIC, the rest DEFAULT. Cluster lock held.
Config topic_config_of(const Cluster& cluster, const Topic& topic);

/// AclOperation singleton of code 0..15 (UNKNOWN for any other code).
struct AclOperation { int8_t code; };
const AclOperation* acl_operation(int8_t code);
/// A new list (not owning its elements) of the AclOperation singletons of the codes.
List* acl_operation_list(const std::vector<int8_t>& codes);

/// The value of a ListTopics map entry.
struct TopicListing {
    std::string name;
    Uuid id;
    bool internal = false;
};

/// The value of a DescribeTopics future.
struct TopicDescription {
    std::string name;
    bool internal = false;
    std::vector<TopicPartitionInfo> partitions;
    std::optional<std::vector<int8_t>> authorized_operations;   // nullopt = not requested
    Uuid id;
};

/// The id as 22 characters of URL-safe base64 (no padding): the text of result keys and delegation token ids.
std::string uuid_text(const Uuid& id);

}  // namespace kc

// ---------------------------------------------------------------------------------------------- boilerplate

#define KC_ADMIN_OPTIONS(Op)                                                                                    \
    KAFKA_EXPORT void* kafka_admin_##Op##Options_new_err(void**) { return new kc::AdminOptions(); }             \
    KAFKA_EXPORT void kafka_admin_##Op##Options_destroy_err(void* options, void**)                              \
    {                                                                                                           \
        delete static_cast<kc::AdminOptions*>(options);                                                         \
    }                                                                                                           \
    KAFKA_EXPORT void kafka_admin_##Op##Options_setTimeoutMs_err(void* options, int32_t timeoutMs, void** err)  \
    {                                                                                                           \
        if (auto* o = kc::need<kc::AdminOptions>(options, err, "options")) o->timeout_ms = timeoutMs;           \
    }

#define KC_ADMIN_SETTER_(Op, method, ctype, stored, key)                                                        \
    KAFKA_EXPORT void kafka_admin_##Op##Options_##method##_err(void* options, ctype value, void** err)          \
    {                                                                                                           \
        if (auto* o = kc::need<kc::AdminOptions>(options, err, "options")) o->set(key, stored);                 \
    }
#define KC_ADMIN_FLAG_SETTER(Op, method, key) KC_ADMIN_SETTER_(Op, method, int8_t, value != 0, key)
#define KC_ADMIN_INT_SETTER(Op, method, key) KC_ADMIN_SETTER_(Op, method, int32_t, value, key)
#define KC_ADMIN_LONG_SETTER(Op, method, key) KC_ADMIN_SETTER_(Op, method, int64_t, value, key)

#define KC_ADMIN_RESULT_DESTROY(Op)                                                                             \
    KAFKA_EXPORT void kafka_admin_##Op##Result_destroy_err(void* result, void**)                               \
    {                                                                                                           \
        delete static_cast<kc::AdminResult*>(result);                                                           \
    }

#define KC_ADMIN_MAP_ACCESSOR(Op, method, family)                                                               \
    KAFKA_EXPORT void* kafka_admin_##Op##Result_##method##_err(void* result, void** err)                       \
    {                                                                                                           \
        return kc::result_map(result, family, err);                                                             \
    }
#define KC_ADMIN_OWNED_ACCESSOR(Op, method, family)                                                             \
    KAFKA_EXPORT void* kafka_admin_##Op##Result_##method##_err(void* result, void** err)                       \
    {                                                                                                           \
        return kc::result_future(result, family, kc::ResultKey::none(), err);                                  \
    }
#define KC_ADMIN_BORROWED_ACCESSOR(Op, method, family)                                                          \
    KAFKA_EXPORT void* kafka_admin_##Op##Result_##method##_err(void* result, void** err)                       \
    {                                                                                                           \
        return kc::result_borrowed(result, family, err);                                                        \
    }
