// Stand-in for the native client core `confluent_kafka`, written for this project: the shared object
// model (errors, lists, maps, futures, callback queues, value objects, metrics) that the producer, consumer
// and admin stand-in files build on. All of its state is in the process.
//
// Handles given to managed code are plain pointers to the structs below (a future handle is a
// `FutureHandle*`). Exported functions are `extern "C"` with names copied from
// src/Internal/Interop/NativeMethods.*.cs, and end with `void** err`: on failure they store a new Error there
// (see set_error/fail), on success they never write it.
#pragma once

#include <condition_variable>
#include <cstdint>
#include <deque>
#include <functional>
#include <memory>
#include <mutex>
#include <optional>
#include <string>
#include <utility>
#include <vector>

#define KAFKA_EXPORT extern "C" __attribute__((visibility("default")))

namespace kc {

// ---------------------------------------------------------------------------------------------- basics

/// Milliseconds since the Unix epoch (record timestamps).
int64_t now_ms();
/// Milliseconds on a monotonic clock (deadlines and waits).
int64_t steady_ms();

/// FNV-1a (32 bits) over n bytes.
uint32_t fnv1a(const uint8_t* bytes, size_t n);

/// A NUL-terminated copy made with new[] (NULL stays NULL); free with free_cstr.
char* dup_cstr(const char* s);
/// std::string from a borrowed C string; NULL gives "".
inline std::string to_string(const char* s) { return s ? std::string(s) : std::string(); }
/// std::optional<std::string> from a borrowed C string; NULL gives nullopt.
inline std::optional<std::string> to_optional(const char* s)
{
    return s ? std::optional<std::string>(s) : std::nullopt;
}
/// s->c_str() when s is set, else NULL.
inline const char* c_str_or_null(const std::optional<std::string>& s) { return s ? s->c_str() : nullptr; }
/// A copy without the leading and trailing spaces, tabs, CRs and LFs.
std::string trim(const std::string& s);

/// A client config (ProducerConfigNew, AdminClientConfigNew, ConsumerConfigNew): a copy of the char* -> char* map.
struct StringConfig {
    std::vector<std::pair<std::string, std::string>> entries;
    /// The last value set for key.
    std::optional<std::string> get(const std::string& key) const;
};
/// The config's bootstrap.servers. When it is missing or blank: nullopt, and err gets a GENERIC `failure` caused
/// by a CONFIG error.
std::optional<std::string> bootstrap_servers(const StringConfig& config, const char* failure, void** err);

/// Element/key/value deleter of an owning List or Map.
using Deleter = void (*)(void*);
template <class T> void delete_as(void* p) { delete static_cast<T*>(p); }
void free_cstr(void* s);

struct List;
struct Map;

// ---------------------------------------------------------------------------------------------- values

struct Node {
    int32_t id = -1;
    std::string host;
    int32_t port = -1;
    std::optional<std::string> rack;
    bool fenced = false;
};

struct TopicPartition {
    std::string topic;
    int32_t partition = -1;
    bool operator==(const TopicPartition& o) const { return partition == o.partition && topic == o.topic; }
    bool operator<(const TopicPartition& o) const
    {
        return topic != o.topic ? topic < o.topic : partition < o.partition;
    }
};
/// "<topic>-<partition>".
inline std::string partition_name(const TopicPartition& tp) { return tp.topic + "-" + std::to_string(tp.partition); }

struct PartitionInfo {
    std::string topic;
    int32_t partition = -1;
    std::optional<Node> leader;
    std::vector<Node> replicas, in_sync_replicas, offline_replicas;
};

struct TopicPartitionInfo {
    int32_t partition = -1;
    std::optional<Node> leader;
    std::vector<Node> replicas, isr;
    std::optional<std::vector<Node>> elr, last_known_elr;
};

struct OffsetAndMetadata {
    int64_t offset = -1;
    int32_t leader_epoch = -1;   // -1 = none
    std::string metadata;
};

struct Uuid {
    uint64_t msb = 0, lsb = 0;
};

struct SubscriptionPattern {
    std::string pattern;
};

/// Copies a borrowed list of Node* (NULL elements skipped).
std::vector<Node> copy_nodes(void* list);
/// Owned list of new Node copies (deleter delete_as<Node>).
List* new_node_list(const std::vector<Node>& nodes);
/// Copies a borrowed list of TopicPartition*.
std::vector<TopicPartition> copy_topic_partitions(void* list);
/// Owned list of new TopicPartition copies.
List* new_topic_partition_list(const std::vector<TopicPartition>& partitions);
/// Copies a borrowed map TopicPartition* -> OffsetAndMetadata* (NULL values skipped).
std::vector<std::pair<TopicPartition, OffsetAndMetadata>> copy_offset_map(void* map);
/// Owned map TopicPartition* -> OffsetAndMetadata*.
Map* new_offset_map(const std::vector<std::pair<TopicPartition, OffsetAndMetadata>>& offsets);
/// Copies a borrowed map TopicPartition* -> int64_t* (NULL values skipped).
std::vector<std::pair<TopicPartition, int64_t>> copy_long_map(void* map);
/// Owned map TopicPartition* -> int64_t*.
Map* new_long_map(const std::vector<std::pair<TopicPartition, int64_t>>& values);
/// Owned map char* -> char* (string copies).
Map* new_string_map(const std::vector<std::pair<std::string, std::string>>& entries);
/// Copies a borrowed map char* -> char* (NULL values become "").
std::vector<std::pair<std::string, std::string>> copy_string_map(void* map);

// ---------------------------------------------------------------------------------------------- metrics

struct MetricName {
    std::string name, group, description;
    std::vector<std::pair<std::string, std::string>> tags;
};

/// MetricValueEnum: 1 = string, 2 = int64, 3 = int32, 4 = double.
struct MetricValue {
    int32_t kind = 4;
    std::string s;
    int64_t l = 0;
    int32_t i = 0;
    double d = 0;
    static MetricValue of_double(double v) { MetricValue m; m.kind = 4; m.d = v; return m; }
};

struct Metric {
    MetricValue value;   // MetricMetricValue returns a new copy
};

struct KafkaMetric {
    Metric metric;       // KafkaMetricAsMetric returns &metric
};

// ---------------------------------------------------------------------------------------------- errors

/// Codes from the managed ErrorClasses table (negative = client side, positive = protocol code).
namespace code {
constexpr int32_t GENERIC = -1;                  // plain KafkaException
constexpr int32_t CONCURRENT_MODIFICATION = -2;
constexpr int32_t ILLEGAL_ARGUMENT = -3;
constexpr int32_t ILLEGAL_STATE = -4;
constexpr int32_t TIMEOUT = -5;                  // Confluent.Kafka.TimeoutException (future waits)
constexpr int32_t CONFIG = -10;
constexpr int32_t INTERRUPT = -12;
constexpr int32_t SERIALIZATION = -15;
constexpr int32_t WAKEUP = -18;
constexpr int32_t COMMIT_FAILED = -19;
constexpr int32_t UNSUPPORTED_OPERATION = -31;
constexpr int32_t UNKNOWN_TOPIC_OR_PARTITION = 3;
constexpr int32_t REQUEST_TIMEOUT = 7;           // Common.Errors.TimeoutException
constexpr int32_t RECORD_TOO_LARGE = 10;
constexpr int32_t INVALID_TOPIC = 17;
constexpr int32_t TOPIC_AUTHORIZATION = 29;
constexpr int32_t GROUP_AUTHORIZATION = 30;
constexpr int32_t PRODUCER_FENCED = 90;
}  // namespace code

using release_fn = void (*)(void*);

/// The local-callback part of an error: carries a managed exception's opaque. Shared by every copy of the
/// error; release(opaque) runs once, when the last copy dies.
struct LocalCallback {
    void* opaque = nullptr;
    release_fn release = nullptr;
    LocalCallback(void* o, release_fn r) : opaque(o), release(r) {}
    ~LocalCallback() { if (release) release(opaque); }
    LocalCallback(const LocalCallback&) = delete;
    LocalCallback& operator=(const LocalCallback&) = delete;
};

/// Which payload view an error has (one per error, matching its code).
enum class ViewKind {
    TopicAuthorization, GroupAuthorization, InvalidTopic, ResourceNotFound, DuplicateResource, RecordTooLarge,
    ThrottlingQuotaExceeded, QuotaViolation, ConsumerOffsetOutOfRange, ConsumerLogTruncation,
    ConsumerNoOffsetForPartition,
};

/// The payload read by ErrorPayloadMarshal.cs; only the fields of `kind` are used.
struct ErrorView {
    ViewKind kind;
    std::vector<std::string> topics;                                      // TopicAuthorization, InvalidTopic
    std::string name;                                                     // group id / resource name
    std::optional<std::vector<std::pair<TopicPartition, int64_t>>> offsets;  // RecordTooLarge (may be absent),
                                                                          // OffsetOutOfRange, LogTruncation
    std::vector<std::pair<TopicPartition, OffsetAndMetadata>> divergent;  // LogTruncation
    std::vector<TopicPartition> partitions;                               // NoOffsetForPartition
    int32_t throttle_ms = 0;                                              // ThrottlingQuotaExceeded
    std::shared_ptr<MetricName> metric_name;                              // QuotaViolation
    double value = 0, bound = 0;                                          // QuotaViolation
    explicit ErrorView(ViewKind k) : kind(k) {}
};

struct Error {
    int32_t code = code::GENERIC;
    std::string message;
    Error* cause = nullptr;                      // owned; deep-copied by copy_error
    std::shared_ptr<const ErrorView> view;       // shared by copies
    std::shared_ptr<LocalCallback> local;        // shared by copies
    Error(int32_t c, std::string m, Error* cause_ = nullptr) : code(c), message(std::move(m)), cause(cause_) {}
    ~Error() { delete cause; }
    Error(const Error&) = delete;
    Error& operator=(const Error&) = delete;
};

Error* make_error(int32_t code, std::string message, Error* cause = nullptr);
/// An error with a payload view (e.g. make_view_error(code::TOPIC_AUTHORIZATION, "...", view with topics)).
Error* make_view_error(int32_t code, std::string message, std::shared_ptr<const ErrorView> view);
/// A new error carrying a managed exception (opaque, released with release when the last copy dies).
Error* make_local_callback_error(std::string message, void* opaque, release_fn release);
/// An independent copy (same code, message, view, local-callback part; cause copied); NULL gives NULL.
/// Use it whenever a stored error is reported (each report hands over a copy the receiver owns).
Error* copy_error(const Error* e);
/// Stores e (owned) in the slot; if the slot is NULL the error is freed. Call only on failure.
void set_error(void** err, Error* e);
/// set_error(err, make_error(code, message)).
void fail(void** err, int32_t code, std::string message);

/// Casts a handle, failing with ILLEGAL_ARGUMENT "null <what>" when it is NULL: `if (!p) return 0;`.
template <class T> T* need(void* handle, void** err, const char* what)
{
    if (!handle) fail(err, code::ILLEGAL_ARGUMENT, std::string("null ") + what);
    return static_cast<T*>(handle);
}

// ---------------------------------------------------------------------------------------------- containers

/// A list of void*. With `del` set it owns its elements (returned "own" lists); made by ListNew it does not.
struct List {
    std::vector<void*> items;
    Deleter del = nullptr;
    explicit List(Deleter d = nullptr) : del(d) {}
    ~List();
    List(const List&) = delete;
    List& operator=(const List&) = delete;
};

/// An insertion-ordered map of void* pairs, with optional key/value deleters (owning when set).
struct Map {
    std::vector<std::pair<void*, void*>> entries;   // a MapEntry* is a pointer to one of these pairs
    Deleter key_del = nullptr, value_del = nullptr;
    Map(Deleter k = nullptr, Deleter v = nullptr) : key_del(k), value_del(v) {}
    ~Map();
    /// Replaces the value of an entry with the same key pointer, else appends.
    void put(void* key, void* value);
    Map(const Map&) = delete;
    Map& operator=(const Map&) = delete;
};
using MapEntry = std::pair<void*, void*>;

/// Walks a map; IteratorNext returns a borrowed MapEntry*.
struct Iterator {
    const Map* map;
    size_t pos = 0;
    explicit Iterator(const Map* m) : map(m) {}
};

/// Reads a borrowed (managed-built) list: NULL gives an empty vector.
inline const std::vector<void*>& items_of(void* list)
{
    static const std::vector<void*> empty;
    return list ? static_cast<List*>(list)->items : empty;
}
/// Copies a borrowed list of T* (NULL elements skipped).
template <class T> std::vector<T> copy_items(void* list)
{
    std::vector<T> out;
    for (void* item : items_of(list))
        if (item) out.push_back(*static_cast<T*>(item));
    return out;
}
/// A new list (not owning its elements) of pointers to v's elements, which stay with their owner.
template <class T> List* borrowed_list(std::vector<T>& v)
{
    List* list = new List();
    for (auto& item : v) list->items.push_back(&item);
    return list;
}
inline const std::vector<std::pair<void*, void*>>& entries_of(void* map)
{
    static const std::vector<std::pair<void*, void*>> empty;
    return map ? static_cast<Map*>(map)->entries : empty;
}
/// Copies a borrowed list of char* (NULL elements skipped).
std::vector<std::string> copy_strings(void* list);
/// Owned list of char* copies (deleter free_cstr).
List* new_string_list(const std::vector<std::string>& values);

/// An owned map MetricName* -> KafkaMetric*; the Producer/ConsumerMetrics result.
struct MetricsView {
    Map map{delete_as<MetricName>, delete_as<KafkaMetric>};
    void add(MetricName name, MetricValue value);
};

// ---------------------------------------------------------------------------------------------- callbacks

/// One per client. Callbacks posted from any thread run on the managed completion thread, inside
/// <Client>ExecuteCallbacks → drain(). No lock is held while notify or a callback runs.
class CallbackQueue {
public:
    /// Appends fn, then calls notify(opaque) outside the lock. Dropped after shutdown().
    void post(std::function<void()> fn);
    void set_notify(void (*fn)(void*), void* opaque);
    /// Runs everything queued so far on the calling thread; returns how many ran.
    int32_t drain();
    /// Drops queued callbacks and stops notifying; when it returns no notify is still running.
    /// Call from the client's Destroy (not from inside a notify).
    void shutdown();

private:
    std::mutex mutex_;
    std::condition_variable idle_;
    std::deque<std::function<void()>> queue_;
    void (*notify_)(void*) = nullptr;
    void* notify_opaque_ = nullptr;
    int notifying_ = 0;
    bool shut_down_ = false;
};

// ---------------------------------------------------------------------------------------------- futures

using future_cb = void (*)(void* value, void* err, void* opaque);

/// A settle-once future. Create with new_future(); managed code holds `FutureHandle*` handles
/// (future_handle()), so a producer can keep its own reference and settle after the caller destroyed its
/// handle. The value is owned by the future (freed with its deleter when the last reference dies) and
/// borrowed by readers.
class Future : public std::enable_shared_from_this<Future> {
public:
    explicit Future(std::shared_ptr<CallbackQueue> queue) : queue_(std::move(queue)) {}
    ~Future();
    /// Settles with a value (owned, freed with del; del may be NULL). False (and the value freed) if already
    /// settled.
    bool settle_value(void* value, Deleter del);
    /// Settles with an error (owned). False (and the error freed) if already settled.
    bool settle_error(Error* e);
    bool is_done();
    /// Blocks until settled; returns the borrowed value, or NULL with a copy of the error in *err.
    void* get(void** err);
    /// Registers the one completion: runs now on the caller if settled, else when settled through the queue
    /// (inline in the settling thread when there is no queue). cb gets (value borrowed, error copy owned by
    /// the receiver, opaque).
    void on_done(future_cb cb, void* opaque);

private:
    void dispatch(future_cb cb, void* opaque);
    void run(future_cb cb, void* opaque);

    std::shared_ptr<CallbackQueue> queue_;
    std::mutex mutex_;
    std::condition_variable settled_;
    bool done_ = false;
    void* value_ = nullptr;
    Deleter value_del_ = nullptr;
    Error* error_ = nullptr;
    future_cb cb_ = nullptr;
    void* cb_opaque_ = nullptr;
    bool cb_registered_ = false;
};

using FutureHandle = std::shared_ptr<Future>;

/// queue may be NULL (callbacks then run inline when settled).
std::shared_ptr<Future> new_future(std::shared_ptr<CallbackQueue> queue);
/// A new handle (one reference) for managed code; KafkaFutureDestroy deletes it.
void* future_handle(const std::shared_ptr<Future>& f);
/// Deleter for maps/lists whose elements are future handles.
inline void delete_future_handle(void* h) { delete static_cast<FutureHandle*>(h); }

}  // namespace kc
