// Stand-in for the native client core `confluent_kafka`, written for this project: the shared object
// model and its exports (kafka_common_*). All of its state is in the process.
#include "core.h"

#include <chrono>
#include <cstring>

namespace kc {

// ---------------------------------------------------------------------------------------------- basics

int64_t now_ms()
{
    using namespace std::chrono;
    return duration_cast<milliseconds>(system_clock::now().time_since_epoch()).count();
}

int64_t steady_ms()
{
    using namespace std::chrono;
    return duration_cast<milliseconds>(steady_clock::now().time_since_epoch()).count();
}

uint32_t fnv1a(const uint8_t* bytes, size_t n)
{
    uint32_t h = 2166136261u;
    for (size_t i = 0; i < n; ++i)
    {
        h ^= bytes[i];
        h *= 16777619u;
    }
    return h;
}

char* dup_cstr(const char* s)
{
    if (!s) return nullptr;
    size_t n = std::strlen(s);
    char* copy = new char[n + 1];
    std::memcpy(copy, s, n + 1);
    return copy;
}

void free_cstr(void* s) { delete[] static_cast<char*>(s); }

std::string trim(const std::string& s)
{
    size_t b = s.find_first_not_of(" \t\r\n");
    if (b == std::string::npos) return std::string();
    size_t e = s.find_last_not_of(" \t\r\n");
    return s.substr(b, e - b + 1);
}

std::optional<std::string> StringConfig::get(const std::string& key) const
{
    std::optional<std::string> value;
    for (const auto& entry : entries)
        if (entry.first == key) value = entry.second;
    return value;
}

std::optional<std::string> bootstrap_servers(const StringConfig& config, const char* failure, void** err)
{
    std::optional<std::string> bootstrap = config.get("bootstrap.servers");
    if (!bootstrap || trim(*bootstrap).empty())
    {
        set_error(err, make_error(code::GENERIC, failure,
                                  make_error(code::CONFIG, "bootstrap.servers is missing or empty: at least one "
                                                           "host:port is needed")));
        return std::nullopt;
    }
    return bootstrap;
}

// ---------------------------------------------------------------------------------------------- errors

Error* make_error(int32_t code, std::string message, Error* cause)
{
    return new Error(code, std::move(message), cause);
}

Error* make_view_error(int32_t code, std::string message, std::shared_ptr<const ErrorView> view)
{
    Error* e = make_error(code, std::move(message));
    e->view = std::move(view);
    return e;
}

Error* make_local_callback_error(std::string message, void* opaque, release_fn release)
{
    Error* e = make_error(code::GENERIC, std::move(message));
    e->local = std::make_shared<LocalCallback>(opaque, release);
    return e;
}

Error* copy_error(const Error* e)
{
    if (!e) return nullptr;
    Error* copy = make_error(e->code, e->message, copy_error(e->cause));
    copy->view = e->view;
    copy->local = e->local;
    return copy;
}

void set_error(void** err, Error* e)
{
    if (err) *err = e;
    else delete e;
}

void fail(void** err, int32_t code, std::string message) { set_error(err, make_error(code, std::move(message))); }

// ---------------------------------------------------------------------------------------------- containers

List::~List()
{
    if (del)
        for (void* item : items)
            if (item) del(item);
}

Map::~Map()
{
    for (auto& entry : entries)
    {
        if (key_del && entry.first) key_del(entry.first);
        if (value_del && entry.second) value_del(entry.second);
    }
}

void Map::put(void* key, void* value)
{
    for (auto& entry : entries)
    {
        if (entry.first == key)
        {
            if (value_del && entry.second && entry.second != value) value_del(entry.second);
            entry.second = value;
            return;
        }
    }
    entries.emplace_back(key, value);
}

std::vector<std::string> copy_strings(void* list)
{
    std::vector<std::string> out;
    for (void* item : items_of(list))
        if (item) out.emplace_back(static_cast<const char*>(item));
    return out;
}

List* new_string_list(const std::vector<std::string>& values)
{
    List* list = new List(free_cstr);
    for (const auto& v : values) list->items.push_back(dup_cstr(v.c_str()));
    return list;
}

// ---------------------------------------------------------------------------------------------- values

std::vector<Node> copy_nodes(void* list) { return copy_items<Node>(list); }

List* new_node_list(const std::vector<Node>& nodes)
{
    List* list = new List(delete_as<Node>);
    for (const auto& n : nodes) list->items.push_back(new Node(n));
    return list;
}

std::vector<TopicPartition> copy_topic_partitions(void* list) { return copy_items<TopicPartition>(list); }

List* new_topic_partition_list(const std::vector<TopicPartition>& partitions)
{
    List* list = new List(delete_as<TopicPartition>);
    for (const auto& tp : partitions) list->items.push_back(new TopicPartition(tp));
    return list;
}

std::vector<std::pair<TopicPartition, OffsetAndMetadata>> copy_offset_map(void* map)
{
    std::vector<std::pair<TopicPartition, OffsetAndMetadata>> out;
    for (const auto& entry : entries_of(map))
        if (entry.first && entry.second)
            out.emplace_back(*static_cast<TopicPartition*>(entry.first), *static_cast<OffsetAndMetadata*>(entry.second));
    return out;
}

Map* new_offset_map(const std::vector<std::pair<TopicPartition, OffsetAndMetadata>>& offsets)
{
    Map* map = new Map(delete_as<TopicPartition>, delete_as<OffsetAndMetadata>);
    for (const auto& entry : offsets)
        map->entries.emplace_back(new TopicPartition(entry.first), new OffsetAndMetadata(entry.second));
    return map;
}

std::vector<std::pair<TopicPartition, int64_t>> copy_long_map(void* map)
{
    std::vector<std::pair<TopicPartition, int64_t>> out;
    for (const auto& entry : entries_of(map))
        if (entry.first && entry.second)
            out.emplace_back(*static_cast<TopicPartition*>(entry.first), *static_cast<int64_t*>(entry.second));
    return out;
}

Map* new_long_map(const std::vector<std::pair<TopicPartition, int64_t>>& values)
{
    Map* map = new Map(delete_as<TopicPartition>, delete_as<int64_t>);
    for (const auto& entry : values)
        map->entries.emplace_back(new TopicPartition(entry.first), new int64_t(entry.second));
    return map;
}

Map* new_string_map(const std::vector<std::pair<std::string, std::string>>& entries)
{
    Map* map = new Map(free_cstr, free_cstr);
    for (const auto& entry : entries)
        map->entries.emplace_back(dup_cstr(entry.first.c_str()), dup_cstr(entry.second.c_str()));
    return map;
}

std::vector<std::pair<std::string, std::string>> copy_string_map(void* map)
{
    std::vector<std::pair<std::string, std::string>> out;
    for (const auto& entry : entries_of(map))
        if (entry.first)
            out.emplace_back(static_cast<const char*>(entry.first), to_string(static_cast<const char*>(entry.second)));
    return out;
}

void MetricsView::add(MetricName name, MetricValue value)
{
    map.entries.emplace_back(new MetricName(std::move(name)), new KafkaMetric{Metric{std::move(value)}});
}

// ---------------------------------------------------------------------------------------------- callbacks

void CallbackQueue::post(std::function<void()> fn)
{
    void (*notify)(void*) = nullptr;
    void* opaque = nullptr;
    {
        std::lock_guard<std::mutex> lock(mutex_);
        if (shut_down_) return;   // fn is dropped (destroyed) outside the lock
        queue_.push_back(std::move(fn));
        notify = notify_;
        opaque = notify_opaque_;
        if (notify) ++notifying_;
    }
    if (notify)
    {
        notify(opaque);
        std::lock_guard<std::mutex> lock(mutex_);
        if (--notifying_ == 0) idle_.notify_all();
    }
}

void CallbackQueue::set_notify(void (*fn)(void*), void* opaque)
{
    std::lock_guard<std::mutex> lock(mutex_);
    notify_ = fn;
    notify_opaque_ = opaque;
}

int32_t CallbackQueue::drain()
{
    std::deque<std::function<void()>> batch;
    {
        std::lock_guard<std::mutex> lock(mutex_);
        batch.swap(queue_);
    }
    int32_t ran = 0;
    for (auto& fn : batch)
    {
        fn();
        ++ran;
    }
    return ran;
}

void CallbackQueue::shutdown()
{
    std::deque<std::function<void()>> dropped;
    {
        std::unique_lock<std::mutex> lock(mutex_);
        shut_down_ = true;
        notify_ = nullptr;
        notify_opaque_ = nullptr;
        dropped.swap(queue_);
        idle_.wait(lock, [this] { return notifying_ == 0; });
    }
}

// ---------------------------------------------------------------------------------------------- futures

Future::~Future()
{
    if (value_del_ && value_) value_del_(value_);
    delete error_;
}

bool Future::settle_value(void* value, Deleter del)
{
    future_cb cb = nullptr;
    void* opaque = nullptr;
    {
        std::lock_guard<std::mutex> lock(mutex_);
        if (done_)
        {
            if (del && value) del(value);
            return false;
        }
        done_ = true;
        value_ = value;
        value_del_ = del;
        cb = cb_;
        opaque = cb_opaque_;
    }
    settled_.notify_all();
    if (cb) dispatch(cb, opaque);
    return true;
}

bool Future::settle_error(Error* e)
{
    future_cb cb = nullptr;
    void* opaque = nullptr;
    {
        std::lock_guard<std::mutex> lock(mutex_);
        if (done_)
        {
            delete e;
            return false;
        }
        done_ = true;
        error_ = e;
        cb = cb_;
        opaque = cb_opaque_;
    }
    settled_.notify_all();
    if (cb) dispatch(cb, opaque);
    return true;
}

bool Future::is_done()
{
    std::lock_guard<std::mutex> lock(mutex_);
    return done_;
}

void* Future::get(void** err)
{
    std::unique_lock<std::mutex> lock(mutex_);
    settled_.wait(lock, [this] { return done_; });
    if (error_)
    {
        set_error(err, copy_error(error_));
        return nullptr;
    }
    return value_;
}

void Future::on_done(future_cb cb, void* opaque)
{
    bool second = false, run_now = false;
    {
        std::lock_guard<std::mutex> lock(mutex_);
        if (cb_registered_) second = true;
        else if (done_) run_now = cb_registered_ = true;
        else
        {
            cb_registered_ = true;
            cb_ = cb;
            cb_opaque_ = opaque;
        }
    }
    // Only one completion may be registered; a second one is told so at once.
    if (second) cb(nullptr, make_error(code::ILLEGAL_STATE, "a completion is already registered on this future"), opaque);
    else if (run_now) run(cb, opaque);
}

void Future::dispatch(future_cb cb, void* opaque)
{
    if (!queue_)
    {
        run(cb, opaque);
        return;
    }
    // The posted callback keeps the future (and so its value) alive until it has run or been dropped.
    std::shared_ptr<Future> self = shared_from_this();
    queue_->post([self, cb, opaque] { self->run(cb, opaque); });
}

void Future::run(future_cb cb, void* opaque)
{
    // Settled state never changes again, so it is read without the lock.
    if (error_) cb(nullptr, copy_error(error_), opaque);
    else cb(value_, nullptr, opaque);
}

std::shared_ptr<Future> new_future(std::shared_ptr<CallbackQueue> queue)
{
    return std::make_shared<Future>(std::move(queue));
}

void* future_handle(const std::shared_ptr<Future>& f) { return new FutureHandle(f); }

}  // namespace kc

// ================================================================================================ exports

using namespace kc;

namespace {

const ErrorView* view_of(void* error, ViewKind kind, void** err)
{
    Error* e = need<Error>(error, err, "error");
    if (!e || !e->view || e->view->kind != kind) return nullptr;
    return e->view.get();
}

}  // namespace

// ---------------------------------------------------------------------------------------------- Error

KAFKA_EXPORT int32_t kafka_common_Error__enum_err(void* error, void** err)
{
    Error* e = need<Error>(error, err, "error");
    return e ? e->code : 0;
}

KAFKA_EXPORT const char* kafka_common_Error_message_err(void* error, void** err)
{
    Error* e = need<Error>(error, err, "error");
    return e ? e->message.c_str() : nullptr;
}

KAFKA_EXPORT void kafka_common_Error_destroy_err(void* error, void**) { delete static_cast<Error*>(error); }

KAFKA_EXPORT void* kafka_common_Error_source_err(void* error, void** err)
{
    Error* e = need<Error>(error, err, "error");
    return e ? e->cause : nullptr;
}

KAFKA_EXPORT void* kafka_common_Error_kafkaMessage_err(const char* message, void**)
{
    return make_error(code::GENERIC, to_string(message));
}

KAFKA_EXPORT void* kafka_common_Error_timeout_err(const char* message, void**)
{
    return make_error(code::REQUEST_TIMEOUT, to_string(message));
}

KAFKA_EXPORT void* kafka_common_Error_localCallback_err(const char* message, void* opaque, release_fn release, void**)
{
    return make_local_callback_error(to_string(message), opaque, release);
}

KAFKA_EXPORT void* kafka_common_Error_localCallbackError_err(void* error, void** err)
{
    Error* e = need<Error>(error, err, "error");
    return e ? e->local.get() : nullptr;
}

KAFKA_EXPORT void* kafka_common_LocalCallbackError_opaque_err(void* local, void** err)
{
    LocalCallback* l = need<LocalCallback>(local, err, "local callback error");
    return l ? l->opaque : nullptr;
}

// ---------------------------------------------------------------------------------------------- payload views

#define KC_VIEW(fn, kind) \
    KAFKA_EXPORT const void* kafka_common_Error_##fn##_err(void* error, void** err) \
    { return view_of(error, ViewKind::kind, err); }
KC_VIEW(topicAuthorizationView, TopicAuthorization)
KC_VIEW(groupAuthorizationView, GroupAuthorization)
KC_VIEW(invalidTopicView, InvalidTopic)
KC_VIEW(resourceNotFoundView, ResourceNotFound)
KC_VIEW(duplicateResourceView, DuplicateResource)
KC_VIEW(recordTooLargeView, RecordTooLarge)
KC_VIEW(throttlingQuotaExceededView, ThrottlingQuotaExceeded)
KC_VIEW(quotaViolationView, QuotaViolation)
KC_VIEW(consumerOffsetOutOfRangeView, ConsumerOffsetOutOfRange)
KC_VIEW(consumerLogTruncationView, ConsumerLogTruncation)
KC_VIEW(consumerNoOffsetForPartitionView, ConsumerNoOffsetForPartition)
#undef KC_VIEW

KAFKA_EXPORT void* kafka_common_TopicAuthorizationError_unauthorizedTopics_err(void* view, void** err)
{
    ErrorView* v = need<ErrorView>(view, err, "view");
    return v ? new_string_list(v->topics) : nullptr;
}

KAFKA_EXPORT const char* kafka_common_GroupAuthorizationError_groupId_err(void* view, void** err)
{
    ErrorView* v = need<ErrorView>(view, err, "view");
    return v ? v->name.c_str() : nullptr;
}

KAFKA_EXPORT void* kafka_common_InvalidTopicError_invalidTopics_err(void* view, void** err)
{
    ErrorView* v = need<ErrorView>(view, err, "view");
    return v ? new_string_list(v->topics) : nullptr;
}

KAFKA_EXPORT const char* kafka_common_ResourceNotFoundError_resource_err(void* view, void** err)
{
    ErrorView* v = need<ErrorView>(view, err, "view");
    return v ? v->name.c_str() : nullptr;
}

KAFKA_EXPORT const char* kafka_common_DuplicateResourceError_resource_err(void* view, void** err)
{
    ErrorView* v = need<ErrorView>(view, err, "view");
    return v ? v->name.c_str() : nullptr;
}

KAFKA_EXPORT void* kafka_common_RecordTooLargeError_recordTooLargePartitions_err(void* view, void** err)
{
    ErrorView* v = need<ErrorView>(view, err, "view");
    return v && v->offsets ? new_long_map(*v->offsets) : nullptr;
}

KAFKA_EXPORT int32_t kafka_common_ThrottlingQuotaExceededError_throttleTimeMs_err(void* view, void** err)
{
    ErrorView* v = need<ErrorView>(view, err, "view");
    return v ? v->throttle_ms : 0;
}

KAFKA_EXPORT void* kafka_common_QuotaViolationError_metricName_err(void* view, void** err)
{
    ErrorView* v = need<ErrorView>(view, err, "view");
    return v ? v->metric_name.get() : nullptr;
}

KAFKA_EXPORT double kafka_common_QuotaViolationError_value_err(void* view, void** err)
{
    ErrorView* v = need<ErrorView>(view, err, "view");
    return v ? v->value : 0;
}

KAFKA_EXPORT double kafka_common_QuotaViolationError_bound_err(void* view, void** err)
{
    ErrorView* v = need<ErrorView>(view, err, "view");
    return v ? v->bound : 0;
}

KAFKA_EXPORT void* kafka_common_ConsumerOffsetOutOfRangeError_offsetOutOfRangePartitions_err(void* view, void** err)
{
    ErrorView* v = need<ErrorView>(view, err, "view");
    return v ? new_long_map(v->offsets.value_or(std::vector<std::pair<TopicPartition, int64_t>>())) : nullptr;
}

KAFKA_EXPORT void* kafka_common_ConsumerLogTruncationError_offsetOutOfRangePartitions_err(void* view, void** err)
{
    ErrorView* v = need<ErrorView>(view, err, "view");
    return v ? new_long_map(v->offsets.value_or(std::vector<std::pair<TopicPartition, int64_t>>())) : nullptr;
}

KAFKA_EXPORT void* kafka_common_ConsumerLogTruncationError_divergentOffsets_err(void* view, void** err)
{
    ErrorView* v = need<ErrorView>(view, err, "view");
    return v ? new_offset_map(v->divergent) : nullptr;
}

KAFKA_EXPORT void* kafka_common_ConsumerNoOffsetForPartitionError_partitions_err(void* view, void** err)
{
    ErrorView* v = need<ErrorView>(view, err, "view");
    return v ? new_topic_partition_list(v->partitions) : nullptr;
}

// ---------------------------------------------------------------------------------------------- List

KAFKA_EXPORT void* kafka_common_List_new_err(void**) { return new List(); }

KAFKA_EXPORT void kafka_common_List_add_err(void* list, void* element, void** err)
{
    if (List* l = need<List>(list, err, "list")) l->items.push_back(element);
}

KAFKA_EXPORT int32_t kafka_common_List_size_err(void* list, void** err)
{
    List* l = need<List>(list, err, "list");
    return l ? static_cast<int32_t>(l->items.size()) : 0;
}

KAFKA_EXPORT void* kafka_common_List_get_err(void* list, int32_t index, void** err)
{
    List* l = need<List>(list, err, "list");
    if (!l) return nullptr;
    if (index < 0 || static_cast<size_t>(index) >= l->items.size())
    {
        fail(err, code::ILLEGAL_ARGUMENT, "list index " + std::to_string(index) + " out of range");
        return nullptr;
    }
    return l->items[index];
}

KAFKA_EXPORT void kafka_common_List_destroy_err(void* list, void**) { delete static_cast<List*>(list); }

// ---------------------------------------------------------------------------------------------- Map

KAFKA_EXPORT void* kafka_common_Map_new_err(void**) { return new Map(); }

KAFKA_EXPORT void kafka_common_Map_put_err(void* map, void* key, void* value, void** err)
{
    if (Map* m = need<Map>(map, err, "map")) m->put(key, value);
}

KAFKA_EXPORT int32_t kafka_common_Map_size_err(void* map, void** err)
{
    Map* m = need<Map>(map, err, "map");
    return m ? static_cast<int32_t>(m->entries.size()) : 0;
}

static const MapEntry* map_entry(void* map, int32_t index, void** err)
{
    Map* m = need<Map>(map, err, "map");
    if (!m) return nullptr;
    if (index < 0 || static_cast<size_t>(index) >= m->entries.size())
    {
        fail(err, code::ILLEGAL_ARGUMENT, "map index " + std::to_string(index) + " out of range");
        return nullptr;
    }
    return &m->entries[index];
}

KAFKA_EXPORT void* kafka_common_Map_key_err(void* map, int32_t index, void** err)
{
    const MapEntry* e = map_entry(map, index, err);
    return e ? e->first : nullptr;
}

KAFKA_EXPORT void* kafka_common_Map_value_err(void* map, int32_t index, void** err)
{
    const MapEntry* e = map_entry(map, index, err);
    return e ? e->second : nullptr;
}

KAFKA_EXPORT void kafka_common_Map_destroy_err(void* map, void**) { delete static_cast<Map*>(map); }

// ---------------------------------------------------------------------------------------------- Iterator, MapEntry

KAFKA_EXPORT int8_t kafka_common_Iterator_hasNext_err(void* iterator, void** err)
{
    Iterator* it = need<Iterator>(iterator, err, "iterator");
    return it && it->pos < it->map->entries.size() ? 1 : 0;
}

KAFKA_EXPORT const void* kafka_common_Iterator_next_err(void* iterator, void** err)
{
    Iterator* it = need<Iterator>(iterator, err, "iterator");
    if (!it) return nullptr;
    if (it->pos >= it->map->entries.size())
    {
        fail(err, code::ILLEGAL_STATE, "no more entries");
        return nullptr;
    }
    return &it->map->entries[it->pos++];
}

KAFKA_EXPORT void kafka_common_Iterator_destroy_err(void* iterator, void**) { delete static_cast<Iterator*>(iterator); }

KAFKA_EXPORT void* kafka_common_MapEntry_key_err(void* entry, void** err)
{
    MapEntry* e = need<MapEntry>(entry, err, "map entry");
    return e ? e->first : nullptr;
}

KAFKA_EXPORT void* kafka_common_MapEntry_value_err(void* entry, void** err)
{
    MapEntry* e = need<MapEntry>(entry, err, "map entry");
    return e ? e->second : nullptr;
}

// ---------------------------------------------------------------------------------------------- KafkaFuture

KAFKA_EXPORT int8_t kafka_common_KafkaFuture_isDone_err(void* future, void** err)
{
    FutureHandle* f = need<FutureHandle>(future, err, "future");
    return f && (*f)->is_done() ? 1 : 0;
}

KAFKA_EXPORT void* kafka_common_KafkaFuture_get_err(void* future, void** err)
{
    FutureHandle* f = need<FutureHandle>(future, err, "future");
    return f ? (*f)->get(err) : nullptr;
}

KAFKA_EXPORT void kafka_common_KafkaFuture_getCb_cb(void* future, future_cb cb, void* opaque)
{
    if (!future)
    {
        cb(nullptr, make_error(code::ILLEGAL_ARGUMENT, "null future"), opaque);
        return;
    }
    // A copy of the reference, so the future outlives a destroy of the handle from inside the callback.
    std::shared_ptr<Future> f = *static_cast<FutureHandle*>(future);
    f->on_done(cb, opaque);
}

KAFKA_EXPORT void kafka_common_KafkaFuture_destroy_err(void* future, void**) { delete_future_handle(future); }

// ---------------------------------------------------------------------------------------------- metrics

KAFKA_EXPORT void* kafka_common_MetricsView_iterator_err(void* view, void** err)
{
    MetricsView* v = need<MetricsView>(view, err, "metrics view");
    return v ? new Iterator(&v->map) : nullptr;
}

KAFKA_EXPORT void kafka_common_MetricsView_destroy_err(void* view, void**) { delete static_cast<MetricsView*>(view); }

KAFKA_EXPORT const char* kafka_common_MetricName_name_err(void* name, void** err)
{
    MetricName* n = need<MetricName>(name, err, "metric name");
    return n ? n->name.c_str() : nullptr;
}

KAFKA_EXPORT const char* kafka_common_MetricName_group_err(void* name, void** err)
{
    MetricName* n = need<MetricName>(name, err, "metric name");
    return n ? n->group.c_str() : nullptr;
}

KAFKA_EXPORT const char* kafka_common_MetricName_description_err(void* name, void** err)
{
    MetricName* n = need<MetricName>(name, err, "metric name");
    return n ? n->description.c_str() : nullptr;
}

KAFKA_EXPORT void* kafka_common_MetricName_tags_err(void* name, void** err)
{
    MetricName* n = need<MetricName>(name, err, "metric name");
    return n ? new_string_map(n->tags) : nullptr;
}

KAFKA_EXPORT void* kafka_common_KafkaMetric_asMetric_err(void* kafkaMetric, void** err)
{
    KafkaMetric* m = need<KafkaMetric>(kafkaMetric, err, "metric");
    return m ? &m->metric : nullptr;
}

KAFKA_EXPORT void* kafka_common_Metric_metricValue_err(void* metric, void** err)
{
    Metric* m = need<Metric>(metric, err, "metric");
    return m ? new MetricValue(m->value) : nullptr;
}

KAFKA_EXPORT int32_t kafka_common_MetricValue__enum_err(void* value, void** err)
{
    MetricValue* v = need<MetricValue>(value, err, "metric value");
    return v ? v->kind : 0;
}

KAFKA_EXPORT const char* kafka_common_MetricValue_asString_err(void* value, void** err)
{
    MetricValue* v = need<MetricValue>(value, err, "metric value");
    return v ? v->s.c_str() : nullptr;
}

KAFKA_EXPORT int64_t kafka_common_MetricValue_asLong_err(void* value, void** err)
{
    MetricValue* v = need<MetricValue>(value, err, "metric value");
    return v ? v->l : 0;
}

KAFKA_EXPORT int32_t kafka_common_MetricValue_asInt_err(void* value, void** err)
{
    MetricValue* v = need<MetricValue>(value, err, "metric value");
    return v ? v->i : 0;
}

KAFKA_EXPORT double kafka_common_MetricValue_asDouble_err(void* value, void** err)
{
    MetricValue* v = need<MetricValue>(value, err, "metric value");
    return v ? v->d : 0;
}

KAFKA_EXPORT void kafka_common_MetricValue_destroy_err(void* value, void**) { delete static_cast<MetricValue*>(value); }

// ---------------------------------------------------------------------------------------------- Node

KAFKA_EXPORT void* kafka_common_Node_withRackIsFenced_err(int32_t id, const char* host, int32_t port, const char* rack,
                                                          int8_t fenced, void**)
{
    return new Node{id, to_string(host), port, to_optional(rack), fenced != 0};
}

KAFKA_EXPORT int32_t kafka_common_Node_id_err(void* node, void** err)
{
    Node* n = need<Node>(node, err, "node");
    return n ? n->id : 0;
}

KAFKA_EXPORT const char* kafka_common_Node_host_err(void* node, void** err)
{
    Node* n = need<Node>(node, err, "node");
    return n ? n->host.c_str() : nullptr;
}

KAFKA_EXPORT int32_t kafka_common_Node_port_err(void* node, void** err)
{
    Node* n = need<Node>(node, err, "node");
    return n ? n->port : 0;
}

KAFKA_EXPORT const char* kafka_common_Node_rack_err(void* node, void** err)
{
    Node* n = need<Node>(node, err, "node");
    return n ? c_str_or_null(n->rack) : nullptr;
}

KAFKA_EXPORT int8_t kafka_common_Node_isFenced_err(void* node, void** err)
{
    Node* n = need<Node>(node, err, "node");
    return n && n->fenced ? 1 : 0;
}

KAFKA_EXPORT void kafka_common_Node_destroy_err(void* node, void**) { delete static_cast<Node*>(node); }

// ---------------------------------------------------------------------------------------------- PartitionInfo

static std::optional<Node> optional_node(void* node)
{
    return node ? std::optional<Node>(*static_cast<Node*>(node)) : std::nullopt;
}

KAFKA_EXPORT void* kafka_common_PartitionInfo_withOfflineReplicas_err(const char* topic, int32_t partition, void* leader,
                                                                      void* replicas, void* inSyncReplicas,
                                                                      void* offlineReplicas, void**)
{
    return new PartitionInfo{to_string(topic), partition, optional_node(leader), copy_nodes(replicas),
                             copy_nodes(inSyncReplicas), copy_nodes(offlineReplicas)};
}

KAFKA_EXPORT const char* kafka_common_PartitionInfo_topic_err(void* info, void** err)
{
    PartitionInfo* p = need<PartitionInfo>(info, err, "partition info");
    return p ? p->topic.c_str() : nullptr;
}

KAFKA_EXPORT int32_t kafka_common_PartitionInfo_partition_err(void* info, void** err)
{
    PartitionInfo* p = need<PartitionInfo>(info, err, "partition info");
    return p ? p->partition : 0;
}

KAFKA_EXPORT void* kafka_common_PartitionInfo_leader_err(void* info, void** err)
{
    PartitionInfo* p = need<PartitionInfo>(info, err, "partition info");
    return p && p->leader ? &*p->leader : nullptr;
}

KAFKA_EXPORT void* kafka_common_PartitionInfo_replicas_err(void* info, void** err)
{
    PartitionInfo* p = need<PartitionInfo>(info, err, "partition info");
    return p ? new_node_list(p->replicas) : nullptr;
}

KAFKA_EXPORT void* kafka_common_PartitionInfo_inSyncReplicas_err(void* info, void** err)
{
    PartitionInfo* p = need<PartitionInfo>(info, err, "partition info");
    return p ? new_node_list(p->in_sync_replicas) : nullptr;
}

KAFKA_EXPORT void* kafka_common_PartitionInfo_offlineReplicas_err(void* info, void** err)
{
    PartitionInfo* p = need<PartitionInfo>(info, err, "partition info");
    return p ? new_node_list(p->offline_replicas) : nullptr;
}

KAFKA_EXPORT void kafka_common_PartitionInfo_destroy_err(void* info, void**) { delete static_cast<PartitionInfo*>(info); }

// ---------------------------------------------------------------------------------------------- TopicPartitionInfo

KAFKA_EXPORT void* kafka_common_TopicPartitionInfo_new_err(int32_t partition, void* leader, void* replicas, void* isr,
                                                           void**)
{
    return new TopicPartitionInfo{partition, optional_node(leader), copy_nodes(replicas), copy_nodes(isr),
                                  std::nullopt, std::nullopt};
}

KAFKA_EXPORT void* kafka_common_TopicPartitionInfo_withElrLastKnownElr_err(int32_t partition, void* leader,
                                                                           void* replicas, void* isr, void* elr,
                                                                           void* lastKnownElr, void**)
{
    return new TopicPartitionInfo{partition, optional_node(leader), copy_nodes(replicas), copy_nodes(isr),
                                  copy_nodes(elr), copy_nodes(lastKnownElr)};
}

KAFKA_EXPORT void kafka_common_TopicPartitionInfo_destroy_err(void* info, void**)
{
    delete static_cast<TopicPartitionInfo*>(info);
}

// ---------------------------------------------------------------------------------------------- TopicPartition

KAFKA_EXPORT void* kafka_common_TopicPartition_new_err(const char* topic, int32_t partition, void**)
{
    return new TopicPartition{to_string(topic), partition};
}

KAFKA_EXPORT const char* kafka_common_TopicPartition_topic_err(void* tp, void** err)
{
    TopicPartition* t = need<TopicPartition>(tp, err, "topic partition");
    return t ? t->topic.c_str() : nullptr;
}

KAFKA_EXPORT int32_t kafka_common_TopicPartition_partition_err(void* tp, void** err)
{
    TopicPartition* t = need<TopicPartition>(tp, err, "topic partition");
    return t ? t->partition : 0;
}

KAFKA_EXPORT void kafka_common_TopicPartition_destroy_err(void* tp, void**) { delete static_cast<TopicPartition*>(tp); }

// ---------------------------------------------------------------------------------------------- OffsetAndMetadata

KAFKA_EXPORT void* kafka_common_OffsetAndMetadata_withLeaderEpochMetadata_err(int64_t offset, int32_t leaderEpoch,
                                                                              const char* metadata, void**)
{
    return new OffsetAndMetadata{offset, leaderEpoch, to_string(metadata)};
}

KAFKA_EXPORT int64_t kafka_common_OffsetAndMetadata_offset_err(void* om, void** err)
{
    OffsetAndMetadata* o = need<OffsetAndMetadata>(om, err, "offset and metadata");
    return o ? o->offset : 0;
}

KAFKA_EXPORT const char* kafka_common_OffsetAndMetadata_metadata_err(void* om, void** err)
{
    OffsetAndMetadata* o = need<OffsetAndMetadata>(om, err, "offset and metadata");
    return o ? o->metadata.c_str() : nullptr;
}

KAFKA_EXPORT int32_t kafka_common_OffsetAndMetadata_leaderEpoch_err(void* om, void** err)
{
    OffsetAndMetadata* o = need<OffsetAndMetadata>(om, err, "offset and metadata");
    return o ? o->leader_epoch : -1;
}

KAFKA_EXPORT void kafka_common_OffsetAndMetadata_destroy_err(void* om, void**)
{
    delete static_cast<OffsetAndMetadata*>(om);
}

// ---------------------------------------------------------------------------------------------- Uuid, SubscriptionPattern

KAFKA_EXPORT void* kafka_common_Uuid_new_err(uint64_t msb, uint64_t lsb, void**) { return new Uuid{msb, lsb}; }

KAFKA_EXPORT void kafka_common_Uuid_destroy_err(void* uuid, void**) { delete static_cast<Uuid*>(uuid); }

KAFKA_EXPORT void* kafka_common_SubscriptionPattern_new_err(const char* pattern, void**)
{
    return new SubscriptionPattern{to_string(pattern)};
}

KAFKA_EXPORT void kafka_common_SubscriptionPattern_destroy_err(void* pattern, void**)
{
    delete static_cast<SubscriptionPattern*>(pattern);
}
