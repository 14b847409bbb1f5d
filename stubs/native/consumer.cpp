// Stand-in for the native client core `confluent_kafka`, written for this project: the consumer (see consumer.h).
// KafkaConsumer reads the in-memory cluster of its bootstrap.servers and takes part in the cluster's consumer
// groups; all of its state is in the process. The exports take the names declared in
// src/Internal/Interop/NativeMethods.Consumer.cs (the mock consumer's own exports live with the mock).
#include "consumer.h"

#include <algorithm>
#include <cctype>
#include <chrono>
#include <cmath>
#include <cstdio>
#include <cstdlib>
#include <cstring>
#include <regex>
#include <tuple>

namespace kc {

// ---------------------------------------------------------------------------------------------- tokens

namespace {
const TimestampTypeToken k_create_time{TimestampType::CreateTime};
const TimestampTypeToken k_log_append_time{TimestampType::LogAppendTime};
const TimestampTypeToken k_no_timestamp{TimestampType::NoTimestamp};
const MembershipOpToken k_leave_group{MembershipOp::LeaveGroup};
const MembershipOpToken k_remain_in_group{MembershipOp::RemainInGroup};
const MembershipOpToken k_default_op{MembershipOp::Default};
}  // namespace

const TimestampTypeToken* timestamp_type_token(TimestampType type)
{
    switch (type)
    {
    case TimestampType::CreateTime: return &k_create_time;
    case TimestampType::LogAppendTime: return &k_log_append_time;
    default: return &k_no_timestamp;
    }
}

int32_t timestamp_type_enum(const void* token)
{
    if (!token) return 0;
    switch (static_cast<const TimestampTypeToken*>(token)->type)
    {
    case TimestampType::CreateTime: return 1;
    case TimestampType::LogAppendTime: return 2;
    default: return 0;
    }
}

bool parse_iso_duration_ms(const std::string& text, int64_t* ms)
{
    // [-]P[nD][T[nH][nM][n[.n]S]] with optionally signed numbers, as ISO-8601 durations are written.
    size_t i = 0;
    bool negative = false;
    if (i < text.size() && (text[i] == '-' || text[i] == '+')) negative = text[i++] == '-';
    if (i >= text.size() || (text[i] != 'P' && text[i] != 'p')) return false;
    ++i;
    bool in_time = false, any = false;
    double total = 0;
    while (i < text.size())
    {
        if (text[i] == 'T' || text[i] == 't')
        {
            if (in_time) return false;
            in_time = true;
            ++i;
            if (i >= text.size()) return false;
            continue;
        }
        size_t start = i;
        if (text[i] == '-' || text[i] == '+') ++i;
        while (i < text.size() && (std::isdigit(static_cast<unsigned char>(text[i])) || text[i] == '.')) ++i;
        if (i == start || i >= text.size()) return false;
        double number = std::strtod(text.substr(start, i - start).c_str(), nullptr);
        char unit = static_cast<char>(std::toupper(static_cast<unsigned char>(text[i++])));
        bool fraction = text.substr(start, i - 1 - start).find('.') != std::string::npos;
        if (!in_time && unit == 'D' && !fraction) total += number * 86400000.0;
        else if (in_time && unit == 'H' && !fraction) total += number * 3600000.0;
        else if (in_time && unit == 'M' && !fraction) total += number * 60000.0;
        else if (in_time && unit == 'S') total += number * 1000.0;
        else return false;
        any = true;
    }
    if (!any) return false;
    *ms = static_cast<int64_t>(std::llround(negative ? -total : total));
    return true;
}

// ---------------------------------------------------------------------------------------------- messages

std::string lower(std::string s)
{
    for (auto& ch : s) ch = static_cast<char>(std::tolower(static_cast<unsigned char>(ch)));
    return s;
}

std::string partition_names(const std::vector<TopicPartition>& tps)
{
    std::string s = "[";
    for (size_t i = 0; i < tps.size(); ++i) s += (i ? ", " : "") + partition_name(tps[i]);
    return s + "]";
}

Error* no_current_assignment(const TopicPartition& tp)
{
    return make_error(code::ILLEGAL_STATE, "No current assignment for partition " + partition_name(tp));
}

Error* no_offset_error(const std::vector<TopicPartition>& partitions)
{
    auto view = std::make_shared<ErrorView>(ViewKind::ConsumerNoOffsetForPartition);
    view->partitions = partitions;
    return make_view_error(consumer_code::NO_OFFSET_FOR_PARTITION,
                           "Undefined offset with no reset policy for partitions: " + partition_names(partitions), view);
}

bool compile_pattern(const std::string& pattern, std::regex& regex, void** err)
{
    try
    {
        regex = std::regex(pattern, std::regex::ECMAScript);
    }
    catch (const std::regex_error&)
    {
        fail(err, code::ILLEGAL_ARGUMENT, "Invalid regular expression: " + pattern);
        return false;
    }
    return true;
}

std::vector<std::string> sorted_unique(std::vector<std::string> topics)
{
    std::sort(topics.begin(), topics.end());
    topics.erase(std::unique(topics.begin(), topics.end()), topics.end());
    return topics;
}

// ---------------------------------------------------------------------------------------------- records

void ConsumerRecord::bind_bytes()
{
    key_view = view_bytes(key);
    value_view = view_bytes(value);
    key_ptr = key ? &key_view : nullptr;
    value_ptr = value ? &value_view : nullptr;
}

int32_t ConsumerRecords::count() const
{
    size_t n = 0;
    for (const auto& p : partitions) n += p.second.size();
    return static_cast<int32_t>(n);
}

std::vector<std::unique_ptr<ConsumerRecord>>& ConsumerRecords::of(const TopicPartition& tp)
{
    for (auto& p : partitions)
        if (p.first == tp) return p.second;
    partitions.emplace_back(tp, std::vector<std::unique_ptr<ConsumerRecord>>());
    return partitions.back().second;
}

// ---------------------------------------------------------------------------------------------- callbacks

namespace {

/// Owns a value (or an error: delete_as<Error>) until a posted call takes it (freed if the call is dropped at
/// shutdown).
struct ValueHolder {
    void* value;
    Deleter del;
    ValueHolder(void* v, Deleter d) : value(v), del(d) {}
    ~ValueHolder()
    {
        if (value && del) del(value);
    }
    void* take()
    {
        void* v = value;
        value = nullptr;
        return v;
    }
};

}  // namespace

int64_t Consumer::begin_callback()
{
    int64_t id = next_callback_id_++;
    std::lock_guard<std::mutex> lock(results_mutex_);
    results_[id] = Outcome();
    return id;
}

Error* Consumer::await_callback(int64_t id)
{
    std::unique_lock<std::mutex> lock(results_mutex_);
    results_changed_.wait(lock, [&] { return results_[id].done; });
    Error* e = results_[id].error;
    results_.erase(id);
    return e;
}

void Consumer::set_callback_result(int64_t callback_id, Error* e)
{
    {
        std::lock_guard<std::mutex> lock(results_mutex_);
        auto it = results_.find(callback_id);
        if (it != results_.end() && !it->second.done)
        {
            it->second.done = true;
            it->second.error = e;
            e = nullptr;
        }
    }
    delete e;   // an unknown or repeated outcome is dropped
    results_changed_.notify_all();
}

Error* Consumer::run_listener(listener_fn fn, void* self, const std::vector<TopicPartition>& partitions)
{
    if (!fn) return nullptr;
    int64_t id = begin_callback();
    List* list = new_topic_partition_list(partitions);
    fn(self, list, id);
    delete list;
    return await_callback(id);
}

void Consumer::keep_failure(Error* e)
{
    {
        std::lock_guard<std::mutex> lock(kept_mutex_);
        if (!kept_failure_) std::swap(kept_failure_, e);
    }
    delete e;   // a later failure is dropped outside the lock: a managed exception's release may run
}

void Consumer::post_commit_completion(const OffsetCommitCallback& cb,
                                      std::vector<std::pair<TopicPartition, OffsetAndMetadata>> offsets, Error* e)
{
    auto error = std::make_shared<ValueHolder>(e, delete_as<Error>);
    queue->post([this, cb, offsets = std::move(offsets), error]() {
        int64_t id = begin_callback();
        Map* map = error->value ? nullptr : new_offset_map(offsets);
        cb.on_complete(cb.self, map, error->value, id);
        delete map;
        if (Error* failure = await_callback(id)) keep_failure(failure);
    });
}

void Consumer::post_void(consumer_void_cb cb, Error* e, void* opaque)
{
    auto error = std::make_shared<ValueHolder>(e, delete_as<Error>);
    queue->post([cb, error, opaque]() { cb(error->take(), opaque); });
}

void Consumer::post_ptr(consumer_ptr_cb cb, void* value, Deleter value_del, Error* e, void* opaque)
{
    auto error = std::make_shared<ValueHolder>(e, delete_as<Error>);
    auto held = std::make_shared<ValueHolder>(value, value_del);
    queue->post([cb, error, held, opaque]() { cb(held->take(), error->take(), opaque); });
}

void Consumer::post_optscalar(consumer_optscalar_cb cb, bool present, int64_t value, Error* e, void* opaque)
{
    auto error = std::make_shared<ValueHolder>(e, delete_as<Error>);
    queue->post([cb, present, value, error, opaque]() { cb(present ? 1 : 0, value, error->take(), opaque); });
}

int32_t Consumer::run_queued(void** err)
{
    int32_t ran = queue->drain();
    Error* failure;
    {
        std::lock_guard<std::mutex> lock(kept_mutex_);
        failure = kept_failure_;
        kept_failure_ = nullptr;
    }
    if (failure) set_error(err, failure);
    return ran;
}

void Consumer::keep_first(Error*& first, Error* e)
{
    if (!first) first = e;
    else delete e;
}

bool Consumer::drain_failed(void** err)
{
    void* failure = nullptr;
    run_queued(&failure);
    if (!failure) return false;
    set_error(err, static_cast<Error*>(failure));
    return true;
}

void finish_void(Consumer* k, void* e, consumer_void_cb cb, void* opaque)
{
    if (k) k->post_void(cb, static_cast<Error*>(e), opaque);
    else cb(e, opaque);
}

void Consumer::set_notify(consumer_notify_fn fn, void* opaque)
{
    queue->set_notify(fn, opaque);
    notify_set_ = fn != nullptr;
}

void Consumer::wakeup()
{
    wakeup_ = true;
    on_wakeup();
}

bool Consumer::take_wakeup(void** err)
{
    if (!wakeup_.exchange(false)) return false;
    fail(err, code::WAKEUP, "The consumer was woken up by a call to wakeup()");
    return true;
}

// ---------------------------------------------------------------------------------------------- groups

namespace {

GroupMember* find_member(Group& g, const std::string& member_id)
{
    for (auto& m : g.members)
        if (m.member_id == member_id) return &m;
    return nullptr;
}

/// Stable once every member took up the current generation; Empty without members.
void update_group_state(Group& g)
{
    if (g.members.empty())
    {
        g.state = GroupState::Empty;
        return;
    }
    bool synced = true;
    for (const auto& m : g.members) synced = synced && m.synced_generation == g.generation;
    g.state = synced ? GroupState::Stable : GroupState::PreparingRebalance;
}

}  // namespace

void rebalance_group(Cluster& cluster, Group& g)
{
    ++g.generation;
    if (!g.members.empty())
    {
        g.protocol_type = "consumer";
        g.protocol = "range";
    }
    // Range assignment per topic: its subscribers in member-id order, each a run of consecutive partitions,
    // the first (partitions % subscribers) one more.
    std::map<std::string, std::vector<GroupMember*>> subscribers;
    for (auto& m : g.members)
    {
        m.assignment.clear();
        for (const auto& topic : m.subscription) subscribers[topic].push_back(&m);
    }
    for (auto& entry : subscribers)
    {
        Topic* topic = cluster.find_topic(entry.first);
        if (!topic) continue;
        auto& members = entry.second;
        std::sort(members.begin(), members.end(),
                  [](const GroupMember* a, const GroupMember* b) { return a->member_id < b->member_id; });
        int32_t n = static_cast<int32_t>(topic->partitions.size());
        int32_t k = static_cast<int32_t>(members.size());
        int32_t next = 0;
        for (int32_t i = 0; i < k; ++i)
        {
            int32_t count = n / k + (i < n % k ? 1 : 0);
            for (int32_t j = 0; j < count; ++j) members[i]->assignment.push_back(TopicPartition{entry.first, next++});
        }
    }
    for (auto& m : g.members)
    {
        std::sort(m.assignment.begin(), m.assignment.end());
        // A member left behind by a closed consumer takes nothing up any more: it counts as synced.
        m.synced_generation = m.orphaned ? g.generation : -1;
    }
    update_group_state(g);
    cluster.changed.notify_all();
}

void expire_orphans(Cluster& cluster, Group& g)
{
    int64_t now = steady_ms();
    size_t before = g.members.size();
    g.members.erase(std::remove_if(g.members.begin(), g.members.end(),
                                   [&](const GroupMember& m) {
                                       return m.orphaned && now - m.orphaned_at_ms >= m.session_timeout_ms;
                                   }),
                    g.members.end());
    if (g.members.size() != before) rebalance_group(cluster, g);
}

// ---------------------------------------------------------------------------------------------- settings

namespace {

enum class ResetPolicy { Earliest, Latest, None, ByDuration };

struct Settings {
    std::string bootstrap;
    std::optional<std::string> group_id;
    std::string client_id;
    std::optional<std::string> group_instance_id;
    ResetPolicy reset = ResetPolicy::Latest;
    int64_t reset_duration_ms = 0;
    bool auto_commit = true;
    int64_t auto_commit_interval_ms = 5000;
    int32_t max_poll_records = 500;
    bool read_committed = false;
    bool exclude_internal_topics = true;
    int32_t session_timeout_ms = 45000;
    int64_t default_api_timeout_ms = 60000;
    int32_t group_type = 2;                       // group.protocol: 1 consumer, 2 classic
};

Error* invalid(const std::string& key, const std::string& value, const std::string& reason)
{
    return make_error(code::CONFIG, "Invalid value " + value + " for configuration " + key + ": " + reason);
}

bool parse_long(const std::string& text, int64_t& out)
{
    std::string t = trim(text);
    if (t.empty()) return false;
    char* end = nullptr;
    long long v = std::strtoll(t.c_str(), &end, 10);
    if (*end != '\0') return false;
    out = v;
    return true;
}

Error* read_bool(const ConsumerConfig& c, const std::string& key, bool& out)
{
    auto v = c.get(key);
    if (!v) return nullptr;
    std::string t = lower(trim(*v));
    if (t == "true") out = true;
    else if (t == "false") out = false;
    else return invalid(key, *v, "Expected value to be either true or false");
    return nullptr;
}

Error* read_long(const ConsumerConfig& c, const std::string& key, int64_t min, int64_t& out)
{
    auto v = c.get(key);
    if (!v) return nullptr;
    int64_t parsed;
    if (!parse_long(*v, parsed)) return invalid(key, *v, "Not a number of type LONG");
    if (parsed < min) return invalid(key, *v, "Value must be at least " + std::to_string(min));
    out = parsed;
    return nullptr;
}

Error* parse_settings(const ConsumerConfig& c, Settings& s)
{
    auto bootstrap = c.get("bootstrap.servers");
    if (!bootstrap)
        return make_error(code::CONFIG,
                          "Missing required configuration \"bootstrap.servers\" which has no default value.");
    s.bootstrap = *bootstrap;
    s.group_id = c.get("group.id");
    s.group_instance_id = c.get("group.instance.id");
    if (s.group_instance_id && trim(*s.group_instance_id).empty()) s.group_instance_id.reset();

    if (auto reset = c.get("auto.offset.reset"))
    {
        std::string r = lower(trim(*reset));
        const std::string prefix = "by_duration:";
        if (r == "earliest") s.reset = ResetPolicy::Earliest;
        else if (r == "latest") s.reset = ResetPolicy::Latest;
        else if (r == "none") s.reset = ResetPolicy::None;
        else if (r.compare(0, prefix.size(), prefix) == 0 &&
                 parse_iso_duration_ms(trim(reset->substr(reset->find(':') + 1)), &s.reset_duration_ms) &&
                 s.reset_duration_ms >= 0)
            s.reset = ResetPolicy::ByDuration;
        else
            return invalid("auto.offset.reset", *reset,
                           "Invalid value `" + *reset + "` for configuration auto.offset.reset. The value must be "
                           "either 'earliest', 'latest', 'none' or of the format 'by_duration:<PnDTnHnMn.nS.>'.");
    }
    if (auto level = c.get("isolation.level"))
    {
        std::string l = lower(trim(*level));
        if (l == "read_committed") s.read_committed = true;
        else if (l == "read_uncommitted") s.read_committed = false;
        else return invalid("isolation.level", *level, "String must be one of: read_committed, read_uncommitted");
    }
    if (auto protocol = c.get("group.protocol"))
    {
        std::string p = lower(trim(*protocol));
        if (p == "consumer") s.group_type = 1;
        else if (p != "classic")
            return invalid("group.protocol", *protocol, "String must be one of (case insensitive): CONSUMER, CLASSIC");
    }
    bool has_group = s.group_id && !s.group_id->empty();
    s.auto_commit = has_group;
    if (Error* e = read_bool(c, "enable.auto.commit", s.auto_commit)) return e;
    if (!has_group) s.auto_commit = false;
    if (Error* e = read_bool(c, "exclude.internal.topics", s.exclude_internal_topics)) return e;
    if (Error* e = read_long(c, "auto.commit.interval.ms", 0, s.auto_commit_interval_ms)) return e;
    int64_t max_poll = s.max_poll_records;
    if (Error* e = read_long(c, "max.poll.records", 1, max_poll)) return e;
    s.max_poll_records = static_cast<int32_t>(std::min<int64_t>(max_poll, INT32_MAX));
    int64_t session = s.session_timeout_ms;
    if (Error* e = read_long(c, "session.timeout.ms", 0, session)) return e;
    s.session_timeout_ms = static_cast<int32_t>(std::min<int64_t>(session, INT32_MAX));
    if (Error* e = read_long(c, "default.api.timeout.ms", 0, s.default_api_timeout_ms)) return e;

    static std::atomic<int64_t> client_sequence{1};
    auto client_id = c.get("client.id");
    if (client_id && !client_id->empty()) s.client_id = *client_id;
    else
        s.client_id = "consumer-" + (has_group ? *s.group_id + "-" : std::string()) +
                      std::to_string(client_sequence++);
    return nullptr;
}

constexpr const char* k_group_id_required =
    "To use the group management or offset commit APIs, you must provide a valid group.id in the consumer "
    "configuration.";

// ---------------------------------------------------------------------------------------------- KafkaConsumer

/// The consumer on the in-memory cluster. All of its state is guarded by the cluster's mutex (so a poll waits on
/// the cluster's condition variable with everything released); no lock is held while a callback runs.
class KafkaConsumer final : public Consumer {
public:
    KafkaConsumer(Settings settings, std::shared_ptr<Cluster> cluster)
        : settings_(std::move(settings)), cluster_(std::move(cluster))
    {
        last_auto_commit_ms_ = steady_ms();
    }

    /// Called from the destroy: a consumer still in its group leaves it without callbacks.
    void leave_quietly()
    {
        std::lock_guard<std::mutex> lock(cluster_->mutex);
        leave_locked();
        closed_ = true;
    }

    void on_wakeup() override
    {
        std::lock_guard<std::mutex> lock(cluster_->mutex);
        cluster_->changed.notify_all();
    }

    void subscribe_topics(const std::vector<std::string>& topics, const RebalanceListener* listener,
                          void** err) override
    {
        if (!has_group()) return set_error(err, make_error(consumer_code::INVALID_GROUP_ID, k_group_id_required));
        for (const auto& t : topics)
            if (trim(t).empty())
                return fail(err, code::ILLEGAL_ARGUMENT,
                            "Topic collection to subscribe to cannot contain null or empty topic");
        if (topics.empty()) return unsubscribe(err);
        std::lock_guard<std::mutex> lock(cluster_->mutex);
        if (closed_) return fail(err, code::ILLEGAL_STATE, k_closed);
        if (mode_ == Mode::Manual || mode_ == Mode::Pattern) return fail(err, code::ILLEGAL_STATE, k_mutually_exclusive);
        mode_ = Mode::Topics;
        topics_ = sorted_unique(topics);
        listener_ = listener ? std::optional<RebalanceListener>(*listener) : std::nullopt;
    }

    void subscribe_pattern(const std::string& pattern, const RebalanceListener* listener, void** err) override
    {
        if (!has_group()) return set_error(err, make_error(consumer_code::INVALID_GROUP_ID, k_group_id_required));
        std::regex regex;
        if (!compile_pattern(pattern, regex, err)) return;
        std::lock_guard<std::mutex> lock(cluster_->mutex);
        if (closed_) return fail(err, code::ILLEGAL_STATE, k_closed);
        if (mode_ == Mode::Manual || mode_ == Mode::Topics) return fail(err, code::ILLEGAL_STATE, k_mutually_exclusive);
        mode_ = Mode::Pattern;
        regex_ = std::move(regex);
        listener_ = listener ? std::optional<RebalanceListener>(*listener) : std::nullopt;
    }

    void unsubscribe(void** err) override
    {
        std::optional<RebalanceListener> listener;
        std::vector<TopicPartition> revoked;
        {
            std::lock_guard<std::mutex> lock(cluster_->mutex);
            if (subscribed() && joined_ && listener_)
            {
                listener = listener_;
                revoked = assigned_partitions_locked();
            }
        }
        Error* e = listener && !revoked.empty() ? run_listener(listener->revoked, listener->self, revoked) : nullptr;
        {
            std::lock_guard<std::mutex> lock(cluster_->mutex);
            leave_locked();
            mode_ = Mode::None;
            topics_.clear();
            assigned_.clear();
            listener_.reset();
        }
        if (e) set_error(err, e);
    }

    std::vector<std::string> subscription(void**) override
    {
        std::lock_guard<std::mutex> lock(cluster_->mutex);
        if (mode_ == Mode::Topics) return topics_;
        if (mode_ == Mode::Pattern) return resolve_topics_locked();
        return {};
    }

    void assign(const std::vector<TopicPartition>& partitions, void** err) override
    {
        for (const auto& tp : partitions)
            if (trim(tp.topic).empty())
                return fail(err, code::ILLEGAL_ARGUMENT, "Topic partitions to assign to cannot have null or empty topic");
        std::lock_guard<std::mutex> lock(cluster_->mutex);
        if (closed_) return fail(err, code::ILLEGAL_STATE, k_closed);
        if (subscribed()) return fail(err, code::ILLEGAL_STATE, k_mutually_exclusive);
        std::map<TopicPartition, Assigned> next;
        for (const auto& tp : partitions)
        {
            auto kept = assigned_.find(tp);
            next[tp] = kept != assigned_.end() ? kept->second : Assigned();
        }
        assigned_ = std::move(next);
        mode_ = partitions.empty() ? Mode::None : Mode::Manual;
    }

    std::vector<TopicPartition> assignment(void**) override
    {
        std::lock_guard<std::mutex> lock(cluster_->mutex);
        return assigned_partitions_locked();
    }

    void pause(const std::vector<TopicPartition>& partitions, void** err) override { set_paused(partitions, true, err); }
    void resume(const std::vector<TopicPartition>& partitions, void** err) override { set_paused(partitions, false, err); }

    std::vector<TopicPartition> paused(void**) override
    {
        std::lock_guard<std::mutex> lock(cluster_->mutex);
        std::vector<TopicPartition> out;
        for (const auto& entry : assigned_)
            if (entry.second.paused) out.push_back(entry.first);
        return out;
    }

    void seek(const TopicPartition& tp, int64_t offset, int32_t leader_epoch, void** err) override
    {
        if (offset < 0) return fail(err, code::ILLEGAL_ARGUMENT, "seek offset must not be a negative number");
        std::lock_guard<std::mutex> lock(cluster_->mutex);
        Assigned* st = find_locked(tp);
        if (!st) return set_error(err, no_current_assignment(tp));
        st->position = offset;
        st->epoch = leader_epoch;
        st->valid = true;
        st->pending = Pending::None;
    }

    void seek_to_beginning(const std::vector<TopicPartition>& partitions, void** err) override
    {
        seek_to(partitions, Pending::Beginning, err);
    }

    void seek_to_end(const std::vector<TopicPartition>& partitions, void** err) override
    {
        seek_to(partitions, Pending::End, err);
    }

    int64_t position(const TopicPartition& tp, std::optional<int64_t> timeout_ms, void** err) override
    {
        if (take_wakeup(err)) return -1;
        std::lock_guard<std::mutex> lock(cluster_->mutex);
        Assigned* st = find_locked(tp);
        if (!st)
        {
            fail(err, code::ILLEGAL_STATE, "You can only check the position for partitions assigned to this consumer.");
            return -1;
        }
        switch (resolve_locked(tp, *st))
        {
        case Resolved::Done: return st->position;
        case Resolved::NoOffset: set_error(err, no_offset_error({tp})); return -1;
        case Resolved::Unknown: break;
        }
        fail(err, code::REQUEST_TIMEOUT,
             "Timeout of " + std::to_string(timeout_ms.value_or(settings_.default_api_timeout_ms)) +
                 "ms expired before the position for partition " + partition_name(tp) + " could be determined");
        return -1;
    }

    bool current_lag(const TopicPartition& tp, int64_t* lag, void** err) override
    {
        std::lock_guard<std::mutex> lock(cluster_->mutex);
        Assigned* st = find_locked(tp);
        if (!st)
        {
            set_error(err, no_current_assignment(tp));
            return false;
        }
        Partition* p = cluster_->find_partition(tp);
        if (!st->valid || st->pending != Pending::None || !p) return false;
        *lag = std::max<int64_t>(0, visible_end(*p) - st->position);
        return true;
    }

    ConsumerRecords* poll(int64_t timeout_ms, void** err) override
    {
        if (!has_notify() && drain_failed(err)) return nullptr;
        auto deadline = std::chrono::steady_clock::now() +
                        std::chrono::milliseconds(std::clamp<int64_t>(timeout_ms, 0, int64_t(365) * 86400000));
        for (;;)
        {
            Plan plan;
            {
                std::unique_lock<std::mutex> lock(cluster_->mutex);
                if (closed_)
                {
                    fail(err, code::ILLEGAL_STATE, k_closed);
                    return nullptr;
                }
                if (take_wakeup(err)) return nullptr;
                if (mode_ == Mode::None)
                {
                    fail(err, code::ILLEGAL_STATE, "Consumer is not subscribed to any topics or assigned any partitions");
                    return nullptr;
                }
                maybe_auto_commit_locked();
                if (subscribed())
                {
                    sweep_orphans_locked();
                    plan = plan_locked();
                }
                if (plan.kind == Plan::Kind::None)
                {
                    if (Error* e = resolve_all_locked())
                    {
                        set_error(err, e);
                        return nullptr;
                    }
                    ConsumerRecords* batch = nullptr;
                    if (Error* e = fetch_locked(batch))
                    {
                        set_error(err, e);
                        return nullptr;
                    }
                    if (batch) return batch;
                    if (std::chrono::steady_clock::now() >= deadline) return nullptr;
                    cluster_->changed.wait_until(lock, deadline);
                    continue;
                }
            }
            Error* e = run_plan(plan);
            if (e)
            {
                set_error(err, e);
                return nullptr;
            }
            if (!has_notify() && drain_failed(err)) return nullptr;
        }
    }

    void commit_sync(const std::vector<std::pair<TopicPartition, OffsetAndMetadata>>* offsets,
                     std::optional<int64_t>, void** err) override
    {
        if (!has_group()) return set_error(err, make_error(consumer_code::INVALID_GROUP_ID, k_group_id_required));
        if (take_wakeup(err)) return;
        std::lock_guard<std::mutex> lock(cluster_->mutex);
        commit_locked(offsets ? *offsets : consumed_locked());
    }

    void commit_async(const std::vector<std::pair<TopicPartition, OffsetAndMetadata>>* offsets,
                      const OffsetCommitCallback* cb, void** err) override
    {
        if (!has_group()) return set_error(err, make_error(consumer_code::INVALID_GROUP_ID, k_group_id_required));
        std::vector<std::pair<TopicPartition, OffsetAndMetadata>> committed;
        {
            std::lock_guard<std::mutex> lock(cluster_->mutex);
            committed = offsets ? *offsets : consumed_locked();
            commit_locked(committed);
        }
        if (cb) post_commit_completion(*cb, std::move(committed), nullptr);
    }

    std::vector<std::pair<TopicPartition, OffsetAndMetadata>> committed(const std::vector<TopicPartition>& partitions,
                                                                        std::optional<int64_t>, void** err) override
    {
        if (!has_group())
        {
            set_error(err, make_error(consumer_code::INVALID_GROUP_ID, k_group_id_required));
            return {};
        }
        if (take_wakeup(err)) return {};
        std::lock_guard<std::mutex> lock(cluster_->mutex);
        std::vector<std::pair<TopicPartition, OffsetAndMetadata>> out;
        Group* g = find_group_locked();
        for (const auto& tp : partitions)
        {
            if (!g) break;
            auto it = g->committed.find(tp);
            if (it != g->committed.end()) out.emplace_back(tp, it->second);
        }
        return out;
    }

    std::vector<std::pair<TopicPartition, int64_t>> beginning_offsets(const std::vector<TopicPartition>& partitions,
                                                                      std::optional<int64_t> timeout_ms,
                                                                      void** err) override
    {
        return list_offsets(partitions, timeout_ms, false, err);
    }

    std::vector<std::pair<TopicPartition, int64_t>> end_offsets(const std::vector<TopicPartition>& partitions,
                                                                std::optional<int64_t> timeout_ms, void** err) override
    {
        return list_offsets(partitions, timeout_ms, true, err);
    }

    std::vector<std::pair<TopicPartition, std::optional<OffsetAndTimestamp>>> offsets_for_times(
        const std::vector<std::pair<TopicPartition, int64_t>>& timestamps, std::optional<int64_t> timeout_ms,
        void** err) override
    {
        for (const auto& entry : timestamps)
            if (entry.second < 0)
            {
                fail(err, code::ILLEGAL_ARGUMENT,
                     "The target time for partition " + partition_name(entry.first) + " is " +
                         std::to_string(entry.second) + ". The target time cannot be negative.");
                return {};
            }
        std::lock_guard<std::mutex> lock(cluster_->mutex);
        std::vector<std::pair<TopicPartition, std::optional<OffsetAndTimestamp>>> out;
        for (const auto& entry : timestamps)
        {
            Partition* p = cluster_->find_partition(entry.first);
            if (!p)
            {
                set_error(err, offsets_timeout(timeout_ms));
                return {};
            }
            std::optional<OffsetAndTimestamp> found;
            if (auto o = offset_for_time(*p, entry.second))
            {
                const LogRecord* r = p->at(*o);
                found = OffsetAndTimestamp{r->offset, r->timestamp, r->leader_epoch};
            }
            out.emplace_back(entry.first, found);
        }
        return out;
    }

    std::vector<PartitionInfo> partitions_for(const std::string& topic, std::optional<int64_t>, void** err) override
    {
        if (take_wakeup(err)) return {};
        std::lock_guard<std::mutex> lock(cluster_->mutex);
        std::vector<PartitionInfo> out;
        if (Topic* t = cluster_->find_topic(topic))
            for (const auto& p : t->partitions) out.push_back(cluster_->partition_info(*t, p));
        return out;
    }

    TopicPartitionInfos list_topics(std::optional<int64_t>, void** err) override
    {
        if (take_wakeup(err)) return {};
        std::lock_guard<std::mutex> lock(cluster_->mutex);
        TopicPartitionInfos out;
        for (const auto& entry : cluster_->topics)
        {
            const Topic& t = entry.second;
            if (t.internal && settings_.exclude_internal_topics) continue;
            std::vector<PartitionInfo> infos;
            for (const auto& p : t.partitions) infos.push_back(cluster_->partition_info(t, p));
            out.emplace_back(t.name, std::move(infos));
        }
        return out;
    }

    ConsumerGroupMetadata group_metadata(void** err) override
    {
        if (!has_group())
        {
            set_error(err, make_error(consumer_code::INVALID_GROUP_ID, k_group_id_required));
            return {};
        }
        std::lock_guard<std::mutex> lock(cluster_->mutex);
        ConsumerGroupMetadata m;
        m.group_id = *settings_.group_id;
        m.generation_id = joined_ ? generation_ : -1;
        m.member_id = joined_ ? member_id_ : std::string();
        m.group_instance_id = settings_.group_instance_id;
        return m;
    }

    MetricsView* metrics(void**) override
    {
        std::lock_guard<std::mutex> lock(cluster_->mutex);
        auto* view = new MetricsView();
        auto add = [&](const char* name, const char* group, const char* description, double value) {
            view->add(MetricName{name, group, description, {{"client-id", settings_.client_id}}}, MetricValue::of_double(value));
        };
        add("records-consumed-total", "consumer-fetch-manager-metrics", "The total number of records consumed",
            static_cast<double>(records_consumed_));
        add("commit-total", "consumer-coordinator-metrics", "The total number of commit calls",
            static_cast<double>(commits_));
        add("rebalance-total", "consumer-coordinator-metrics",
            "The total number of successful rebalance events, each event is composed of several failed re-trials",
            static_cast<double>(rebalances_));
        add("assigned-partitions", "consumer-coordinator-metrics",
            "The number of partitions currently assigned to this consumer", static_cast<double>(assigned_.size()));
        return view;
    }

    void enforce_rebalance(const std::string*, void** err) override
    {
        std::lock_guard<std::mutex> lock(cluster_->mutex);
        if (!subscribed())
            return fail(err, code::ILLEGAL_STATE, "Tried to force a rebalance but consumer does not have a group.");
        if (joined_) rebalance_group(*cluster_, cluster_->group(*settings_.group_id));
    }

    void close(const CloseOptions& options, void** err) override
    {
        {
            std::lock_guard<std::mutex> lock(cluster_->mutex);
            if (closed_) return;
        }
        drop_wakeup();   // a wake-up pending from before the close is not the revoked listener's
        Error* first = nullptr;
        if (!has_notify()) drain_failed(reinterpret_cast<void**>(&first));
        std::optional<RebalanceListener> listener;
        std::vector<TopicPartition> revoked;
        {
            std::lock_guard<std::mutex> lock(cluster_->mutex);
            if (settings_.auto_commit && !assigned_.empty()) commit_locked(consumed_locked());
            if (subscribed() && joined_ && listener_ && !assigned_.empty())
            {
                listener = listener_;
                revoked = assigned_partitions_locked();
            }
        }
        if (listener) keep_first(first, run_listener(listener->revoked, listener->self, revoked));
        {
            std::lock_guard<std::mutex> lock(cluster_->mutex);
            bool leave = options.op == MembershipOp::LeaveGroup ||
                         (options.op == MembershipOp::Default && !settings_.group_instance_id);
            if (leave) leave_locked();
            else orphan_locked();
            mode_ = Mode::None;
            assigned_.clear();
            listener_.reset();
            closed_ = true;
        }
        if (!has_notify())
        {
            Error* late = nullptr;
            drain_failed(reinterpret_cast<void**>(&late));
            keep_first(first, late);
        }
        if (first) set_error(err, first);
    }

private:
    enum class Mode { None, Topics, Pattern, Manual };
    enum class Pending { None, Committed, Beginning, End };
    enum class Resolved { Done, Unknown, NoOffset };

    /// An assigned partition: its fetch position, or how to find it.
    struct Assigned {
        int64_t position = -1;
        bool valid = false;
        Pending pending = Pending::Committed;
        bool paused = false;
        int32_t epoch = -1;   // of the last record consumed (or given to a seek)
    };

    /// What a poll does about the group outside the lock.
    struct Plan {
        enum class Kind { None, Sync, Lost } kind = Kind::None;
        std::optional<RebalanceListener> listener;
        std::vector<TopicPartition> revoked;    // or lost
        std::vector<TopicPartition> assigned;
        int32_t generation = -1;
    };

    const Settings settings_;
    const std::shared_ptr<Cluster> cluster_;
    // ---- guarded by cluster_->mutex
    Mode mode_ = Mode::None;
    std::vector<std::string> topics_;
    std::regex regex_;
    std::optional<RebalanceListener> listener_;
    std::map<TopicPartition, Assigned> assigned_;
    size_t next_start_ = 0;
    std::string member_id_;
    int32_t generation_ = -1;
    bool joined_ = false;
    bool closed_ = false;
    std::map<std::string, int32_t> layout_;   // partitions per subscribed topic when last (re)joined
    int64_t last_auto_commit_ms_ = 0;
    int64_t records_consumed_ = 0, commits_ = 0, rebalances_ = 0;

    bool has_group() const { return settings_.group_id && !settings_.group_id->empty(); }
    bool subscribed() const { return mode_ == Mode::Topics || mode_ == Mode::Pattern; }

    // ---- everything below: cluster_->mutex held

    Group* find_group_locked()
    {
        auto it = cluster_->groups.find(*settings_.group_id);
        return it == cluster_->groups.end() ? nullptr : &it->second;
    }

    Assigned* find_locked(const TopicPartition& tp)
    {
        auto it = assigned_.find(tp);
        return it == assigned_.end() ? nullptr : &it->second;
    }

    std::vector<TopicPartition> assigned_partitions_locked() const
    {
        std::vector<TopicPartition> out;
        for (const auto& entry : assigned_) out.push_back(entry.first);
        return out;
    }

    int64_t visible_end(const Partition& p) const
    {
        return settings_.read_committed ? p.last_stable_offset() : p.high_watermark;
    }

    /// The first offset of a data record at or after a timestamp, if any.
    std::optional<int64_t> offset_for_time(const Partition& p, int64_t timestamp) const
    {
        int64_t end = visible_end(p);
        for (int64_t o = p.log_start_offset; o < end; ++o)
        {
            const LogRecord* r = p.at(o);
            if (r && r->control == ControlKind::None && r->timestamp >= timestamp) return o;
        }
        return std::nullopt;
    }

    /// Where the reset policy starts reading (not for ResetPolicy::None).
    int64_t reset_offset(const Partition& p) const
    {
        switch (settings_.reset)
        {
        case ResetPolicy::Earliest: return p.log_start_offset;
        case ResetPolicy::ByDuration:
            return offset_for_time(p, now_ms() - settings_.reset_duration_ms).value_or(visible_end(p));
        default: return visible_end(p);
        }
    }

    Error* offsets_timeout(std::optional<int64_t> timeout_ms) const
    {
        return make_error(code::REQUEST_TIMEOUT, "Failed to get offsets by times in " +
                                                     std::to_string(timeout_ms.value_or(settings_.default_api_timeout_ms)) + "ms");
    }

    /// Finds the fetch position: a seek's, the committed offset, else the reset policy.
    Resolved resolve_locked(const TopicPartition& tp, Assigned& st)
    {
        if (st.valid && st.pending == Pending::None) return Resolved::Done;
        Partition* p = cluster_->find_partition(tp);
        if (!p) return Resolved::Unknown;
        switch (st.pending)
        {
        case Pending::Beginning: st.position = p->log_start_offset; break;
        case Pending::End: st.position = visible_end(*p); break;
        default:
        {
            Group* g = has_group() ? find_group_locked() : nullptr;
            auto it = g ? g->committed.find(tp) : std::map<TopicPartition, OffsetAndMetadata>::iterator();
            if (g && it != g->committed.end())
            {
                st.position = it->second.offset;
                st.epoch = it->second.leader_epoch;
            }
            else if (settings_.reset == ResetPolicy::None)
            {
                return Resolved::NoOffset;
            }
            else
            {
                st.position = reset_offset(*p);
            }
        }
        }
        st.valid = true;
        st.pending = Pending::None;
        return Resolved::Done;
    }

    Error* resolve_all_locked()
    {
        std::vector<TopicPartition> missing;
        for (auto& entry : assigned_)
            if (resolve_locked(entry.first, entry.second) == Resolved::NoOffset) missing.push_back(entry.first);
        return missing.empty() ? nullptr : no_offset_error(missing);
    }

    /// Reads up to max.poll.records from the assigned, unpaused partitions (starting one further on each poll).
    /// batch stays NULL when nothing moved.
    Error* fetch_locked(ConsumerRecords*& batch)
    {
        // The fetchable partitions with their state and log (NULL when unknown); the pointers stay valid: nothing
        // below adds or removes either.
        std::vector<std::tuple<TopicPartition, Assigned*, Partition*>> order;
        for (auto& entry : assigned_)
            if (!entry.second.paused && entry.second.valid)
                order.emplace_back(entry.first, &entry.second, cluster_->find_partition(entry.first));
        if (order.empty()) return nullptr;

        // Positions outside the log: reset, or with no reset policy an error.
        std::vector<std::pair<TopicPartition, int64_t>> out_of_range;
        for (const auto& [tp, st, p] : order)
        {
            if (!p || (st->position >= p->log_start_offset && st->position <= p->high_watermark)) continue;
            if (settings_.reset == ResetPolicy::None) out_of_range.emplace_back(tp, st->position);
            else st->position = reset_offset(*p);
        }
        if (!out_of_range.empty())
        {
            auto view = std::make_shared<ErrorView>(ViewKind::ConsumerOffsetOutOfRange);
            view->offsets = out_of_range;
            return make_view_error(consumer_code::OFFSET_OUT_OF_RANGE,
                                   "Fetch position FetchPosition{offset=" + std::to_string(out_of_range[0].second) +
                                       "} is out of range for partition " + partition_name(out_of_range[0].first),
                                   view);
        }

        auto out = std::make_unique<ConsumerRecords>();
        int32_t remaining = settings_.max_poll_records;
        size_t start = next_start_++ % order.size();
        for (size_t i = 0; i < order.size() && remaining > 0; ++i)
        {
            const auto& [tp, state, p] = order[(start + i) % order.size()];
            if (!p) continue;
            Assigned& st = *state;
            int64_t end = visible_end(*p);
            int64_t pos = st.position;
            int32_t epoch = st.epoch;
            while (pos < end && remaining > 0)
            {
                const LogRecord* r = p->at(pos);
                if (!r) break;
                ++pos;
                if (r->control != ControlKind::None) continue;
                if (settings_.read_committed && r->txn == RecordTxn::Aborted) continue;
                auto record = std::make_unique<ConsumerRecord>();
                record->topic = tp.topic;
                record->partition = tp.partition;
                record->offset = r->offset;
                record->timestamp = r->timestamp;
                record->timestamp_type = timestamp_type_token(r->timestamp_type);
                record->key = r->key;
                record->value = r->value;
                record->headers = RecordHeaders{r->headers};
                record->serialized_key_size = size_of(r->key);
                record->serialized_value_size = size_of(r->value);
                record->leader_epoch = r->leader_epoch;
                record->bind_bytes();
                out->of(tp).push_back(std::move(record));
                epoch = r->leader_epoch;
                --remaining;
            }
            if (pos != st.position)
            {
                st.position = pos;
                st.epoch = epoch;
                out->next_offsets.emplace_back(tp, OffsetAndMetadata{pos, epoch, std::string()});
            }
        }
        records_consumed_ += out->count();
        if (!out->empty()) batch = out.release();
        return nullptr;
    }

    std::vector<std::pair<TopicPartition, OffsetAndMetadata>> consumed_locked() const
    {
        std::vector<std::pair<TopicPartition, OffsetAndMetadata>> out;
        for (const auto& entry : assigned_)
            if (entry.second.valid && entry.second.pending == Pending::None)
                out.emplace_back(entry.first, OffsetAndMetadata{entry.second.position, entry.second.epoch, std::string()});
        return out;
    }

    void commit_locked(const std::vector<std::pair<TopicPartition, OffsetAndMetadata>>& offsets)
    {
        ++commits_;
        if (offsets.empty()) return;
        Group& g = cluster_->group(*settings_.group_id);
        for (const auto& entry : offsets) g.committed[entry.first] = entry.second;
        cluster_->changed.notify_all();
    }

    void maybe_auto_commit_locked()
    {
        if (!settings_.auto_commit) return;
        int64_t now = steady_ms();
        if (now - last_auto_commit_ms_ < settings_.auto_commit_interval_ms) return;
        last_auto_commit_ms_ = now;
        auto offsets = consumed_locked();
        if (!offsets.empty()) commit_locked(offsets);
    }

    void set_paused(const std::vector<TopicPartition>& partitions, bool paused, void** err)
    {
        std::lock_guard<std::mutex> lock(cluster_->mutex);
        for (const auto& tp : partitions)
            if (!find_locked(tp)) return set_error(err, no_current_assignment(tp));
        for (const auto& tp : partitions) assigned_[tp].paused = paused;
    }

    void seek_to(const std::vector<TopicPartition>& partitions, Pending where, void** err)
    {
        std::lock_guard<std::mutex> lock(cluster_->mutex);
        std::vector<TopicPartition> targets = partitions.empty() ? assigned_partitions_locked() : partitions;
        for (const auto& tp : targets)
            if (!find_locked(tp)) return set_error(err, no_current_assignment(tp));
        for (const auto& tp : targets)
        {
            Assigned& st = assigned_[tp];
            st.valid = false;
            st.pending = where;
        }
    }

    std::vector<std::pair<TopicPartition, int64_t>> list_offsets(const std::vector<TopicPartition>& partitions,
                                                                 std::optional<int64_t> timeout_ms, bool end, void** err)
    {
        std::lock_guard<std::mutex> lock(cluster_->mutex);
        std::vector<std::pair<TopicPartition, int64_t>> out;
        for (const auto& tp : partitions)
        {
            Partition* p = cluster_->find_partition(tp);
            if (!p)
            {
                set_error(err, offsets_timeout(timeout_ms));
                return {};
            }
            out.emplace_back(tp, end ? visible_end(*p) : p->log_start_offset);
        }
        return out;
    }

    /// The subscribed topics that exist (a pattern's: the matching topics).
    std::vector<std::string> resolve_topics_locked() const
    {
        std::vector<std::string> out;
        if (mode_ == Mode::Topics)
        {
            for (const auto& t : topics_)
                if (cluster_->topics.count(t)) out.push_back(t);
        }
        else if (mode_ == Mode::Pattern)
        {
            for (const auto& entry : cluster_->topics)
            {
                if (entry.second.internal && settings_.exclude_internal_topics) continue;
                if (std::regex_match(entry.first, regex_)) out.push_back(entry.first);
            }
        }
        return out;
    }

    std::map<std::string, int32_t> layout_locked(const std::vector<std::string>& topics) const
    {
        std::map<std::string, int32_t> layout;
        for (const auto& t : topics)
        {
            auto it = cluster_->topics.find(t);
            if (it != cluster_->topics.end()) layout[t] = static_cast<int32_t>(it->second.partitions.size());
        }
        return layout;
    }

    void join_locked()
    {
        Group& g = cluster_->group(*settings_.group_id);
        if (settings_.group_instance_id)
        {
            // A static member takes over the place of an earlier member with its instance id.
            g.members.erase(std::remove_if(g.members.begin(), g.members.end(),
                                           [&](const GroupMember& m) { return m.group_instance_id == settings_.group_instance_id; }),
                            g.members.end());
        }
        Uuid u = cluster_->new_uuid();
        char suffix[40];
        std::snprintf(suffix, sizeof suffix, "%08x-%04x-%04x-%04x-%012llx", static_cast<unsigned>(u.msb >> 32),
                      static_cast<unsigned>((u.msb >> 16) & 0xffff), static_cast<unsigned>(u.msb & 0xffff),
                      static_cast<unsigned>(u.lsb >> 48), static_cast<unsigned long long>(u.lsb & 0xffffffffffffULL));
        GroupMember m;
        m.member_id = (settings_.group_instance_id ? *settings_.group_instance_id : settings_.client_id) + "-" + suffix;
        m.client_id = settings_.client_id;
        m.host = "/127.0.0.1";
        m.group_instance_id = settings_.group_instance_id;
        m.subscription = resolve_topics_locked();
        m.session_timeout_ms = settings_.session_timeout_ms;
        layout_ = layout_locked(m.subscription);
        member_id_ = m.member_id;
        if (g.members.empty()) g.type = settings_.group_type;
        g.members.push_back(std::move(m));
        joined_ = true;
        rebalance_group(*cluster_, g);
    }

    void leave_locked()
    {
        if (!joined_) return;
        joined_ = false;
        generation_ = -1;
        Group& g = cluster_->group(*settings_.group_id);
        auto it = std::find_if(g.members.begin(), g.members.end(),
                               [&](const GroupMember& m) { return m.member_id == member_id_; });
        member_id_.clear();
        if (it == g.members.end()) return;
        g.members.erase(it);
        rebalance_group(*cluster_, g);
    }

    /// Closed without leaving: the member stays (with its partitions) until its session times out.
    void orphan_locked()
    {
        if (!joined_) return;
        joined_ = false;
        Group& g = cluster_->group(*settings_.group_id);
        if (GroupMember* m = find_member(g, member_id_))
        {
            m->orphaned = true;
            m->orphaned_at_ms = steady_ms();
            m->synced_generation = g.generation;
            update_group_state(g);
        }
    }

    void sweep_orphans_locked()
    {
        if (Group* g = find_group_locked()) expire_orphans(*cluster_, *g);
    }

    /// Joins, follows subscription changes, and sees whether this member has a new assignment to take up.
    Plan plan_locked()
    {
        Plan plan;
        Group& g = cluster_->group(*settings_.group_id);
        if (joined_)
        {
            GroupMember* m = find_member(g, member_id_);
            if (!m)
            {
                // Removed from the group: the partitions are lost; the next round joins again.
                plan.kind = Plan::Kind::Lost;
                plan.listener = listener_;
                plan.revoked = assigned_partitions_locked();
                joined_ = false;
                generation_ = -1;
                member_id_.clear();
                assigned_.clear();
                return plan;
            }
            auto topics = resolve_topics_locked();
            auto layout = layout_locked(topics);
            if (topics != m->subscription || layout != layout_)
            {
                m->subscription = topics;
                layout_ = layout;
                rebalance_group(*cluster_, g);
            }
        }
        else
        {
            join_locked();
        }
        GroupMember* m = find_member(g, member_id_);
        if (!m || m->synced_generation == g.generation) return plan;
        plan.kind = Plan::Kind::Sync;
        plan.listener = listener_;
        plan.revoked = assigned_partitions_locked();
        plan.assigned = m->assignment;
        plan.generation = g.generation;
        return plan;
    }

    /// Runs a plan's callbacks (no lock held) and takes up the new assignment (eager: everything is revoked,
    /// then the new assignment is assigned). Returns the first callback failure.
    Error* run_plan(const Plan& plan)
    {
        Error* first = nullptr;
        if (plan.kind == Plan::Kind::Lost)
        {
            if (plan.listener && !plan.revoked.empty())
                first = run_listener(plan.listener->lost, plan.listener->self, plan.revoked);
            return first;
        }
        {
            std::lock_guard<std::mutex> lock(cluster_->mutex);
            if (settings_.auto_commit && !assigned_.empty()) commit_locked(consumed_locked());
        }
        if (plan.listener && !plan.revoked.empty())
            first = run_listener(plan.listener->revoked, plan.listener->self, plan.revoked);
        {
            std::lock_guard<std::mutex> lock(cluster_->mutex);
            assigned_.clear();
            if (joined_)
            {
                for (const auto& tp : plan.assigned) assigned_[tp] = Assigned();
                generation_ = plan.generation;
                Group& g = cluster_->group(*settings_.group_id);
                if (GroupMember* m = find_member(g, member_id_))
                {
                    m->synced_generation = plan.generation;
                    update_group_state(g);
                }
                ++rebalances_;
            }
        }
        if (plan.listener)
            keep_first(first, run_listener(plan.listener->assigned, plan.listener->self, plan.assigned));
        return first;
    }
};

}  // namespace

}  // namespace kc

// ================================================================================================ exports

using namespace kc;

namespace {

Consumer* view_of(void* c, void** err) { return need<Consumer>(c, err, "consumer"); }

Consumer* handle_of(void* h, void** err)
{
    ConsumerHandle* handle = need<ConsumerHandle>(h, err, "consumer handle");
    return handle ? handle->consumer : nullptr;
}

/// The optional<int64_t> "no timeout" form for the calls without one.
constexpr std::nullopt_t k_default_timeout = std::nullopt;

Map* offsets_for_times_map(const std::vector<std::pair<TopicPartition, std::optional<OffsetAndTimestamp>>>& found)
{
    Map* map = new Map(delete_as<TopicPartition>, delete_as<OffsetAndTimestamp>);
    for (const auto& entry : found)
        map->entries.emplace_back(new TopicPartition(entry.first),
                                  entry.second ? new OffsetAndTimestamp(*entry.second) : nullptr);
    return map;
}

List* partition_info_list(const std::vector<PartitionInfo>& infos)
{
    List* list = new List(delete_as<PartitionInfo>);
    for (const auto& info : infos) list->items.push_back(new PartitionInfo(info));
    return list;
}

void delete_list(void* list) { delete static_cast<List*>(list); }

Map* topics_map(const TopicPartitionInfos& topics)
{
    Map* map = new Map(free_cstr, delete_list);
    for (const auto& entry : topics) map->entries.emplace_back(dup_cstr(entry.first.c_str()), partition_info_list(entry.second));
    return map;
}

std::optional<RebalanceListener> listener_of(void* listener, void** err)
{
    RebalanceListener* l = need<RebalanceListener>(listener, err, "rebalance listener");
    return l ? std::optional<RebalanceListener>(*l) : std::nullopt;
}

const TopicPartition* tp_of(void* tp, void** err) { return need<TopicPartition>(tp, err, "topic partition"); }

// ---- operation bodies shared by the view, the handle and the `...Cb` forms

void op_seek_with_metadata(Consumer* k, void* tp, void* oam, void** err)
{
    const TopicPartition* p = tp_of(tp, err);
    OffsetAndMetadata* o = p ? need<OffsetAndMetadata>(oam, err, "offset and metadata") : nullptr;
    if (o) k->seek(*p, o->offset, o->leader_epoch, err);
}

void op_commit_async_cb(Consumer* k, void* offsets, void* callback, void** err)
{
    OffsetCommitCallback* cb = need<OffsetCommitCallback>(callback, err, "offset commit callback");
    if (!cb) return;
    if (offsets)
    {
        auto copy = copy_offset_map(offsets);
        k->commit_async(&copy, cb, err);
    }
    else
    {
        k->commit_async(nullptr, cb, err);
    }
}

void op_commit_offsets(Consumer* k, void* offsets, std::optional<int64_t> timeout, void** err)
{
    auto copy = copy_offset_map(offsets);
    k->commit_sync(&copy, timeout, err);
}

/// Runs a container-returning operation and converts its value only on success.
template <class Value, class Convert>
void* container_result(Value value, void* e, void** err, Convert convert)
{
    if (e)
    {
        set_error(err, static_cast<Error*>(e));
        return nullptr;
    }
    return convert(value);
}

void* op_committed(Consumer* k, void* partitions, std::optional<int64_t> timeout, void** err)
{
    void* e = nullptr;
    auto value = k->committed(copy_topic_partitions(partitions), timeout, &e);
    return container_result(value, e, err, new_offset_map);
}

void* op_beginning(Consumer* k, void* partitions, std::optional<int64_t> timeout, void** err)
{
    void* e = nullptr;
    auto value = k->beginning_offsets(copy_topic_partitions(partitions), timeout, &e);
    return container_result(value, e, err, new_long_map);
}

void* op_end(Consumer* k, void* partitions, std::optional<int64_t> timeout, void** err)
{
    void* e = nullptr;
    auto value = k->end_offsets(copy_topic_partitions(partitions), timeout, &e);
    return container_result(value, e, err, new_long_map);
}

void* op_offsets_for_times(Consumer* k, void* timestamps, std::optional<int64_t> timeout, void** err)
{
    void* e = nullptr;
    auto value = k->offsets_for_times(copy_long_map(timestamps), timeout, &e);
    return container_result(value, e, err, offsets_for_times_map);
}

void* op_partitions_for(Consumer* k, const char* topic, std::optional<int64_t> timeout, void** err)
{
    void* e = nullptr;
    auto value = k->partitions_for(to_string(topic), timeout, &e);
    return container_result(value, e, err, partition_info_list);
}

void* op_list_topics(Consumer* k, std::optional<int64_t> timeout, void** err)
{
    void* e = nullptr;
    auto value = k->list_topics(timeout, &e);
    return container_result(value, e, err, topics_map);
}

void* op_group_metadata(Consumer* k, void** err)
{
    void* e = nullptr;
    ConsumerGroupMetadata value = k->group_metadata(&e);
    return container_result(value, e, err, [](const ConsumerGroupMetadata& m) { return new ConsumerGroupMetadata(m); });
}

void* tp_list_result(Consumer* k, std::vector<TopicPartition> (Consumer::*fn)(void**), void** err)
{
    void* e = nullptr;
    auto value = (k->*fn)(&e);
    return container_result(value, e, err, new_topic_partition_list);
}

void finish_ptr(Consumer* k, void* value, Deleter del, void* e, consumer_ptr_cb cb, void* opaque)
{
    if (e && value && del)
    {
        del(value);
        value = nullptr;
    }
    if (k) k->post_ptr(cb, value, del, static_cast<Error*>(e), opaque);
    else cb(value, e, opaque);
}

void delete_map(void* map) { delete static_cast<Map*>(map); }
void delete_records(void* records) { delete static_cast<ConsumerRecords*>(records); }

ConsumerRecord* record_of(void* cr, void** err) { return need<ConsumerRecord>(cr, err, "consumer record"); }

}  // namespace

// ---------------------------------------------------------------------------------------------- creation

KAFKA_EXPORT void* kafka_consumer_ConsumerConfig_new_err(void* map, void** err)
{
    auto config = std::make_unique<ConsumerConfig>();
    config->entries = copy_string_map(map);
    Settings settings;
    if (Error* e = parse_settings(*config, settings))
    {
        set_error(err, e);
        return nullptr;
    }
    return config.release();
}

KAFKA_EXPORT void kafka_consumer_ConsumerConfig_destroy_err(void* config, void**)
{
    delete static_cast<ConsumerConfig*>(config);
}

KAFKA_EXPORT void* kafka_consumer_KafkaConsumer_new_err(void* config, void*, void*, void** err)
{
    ConsumerConfig* c = need<ConsumerConfig>(config, err, "consumer config");
    if (!c) return nullptr;
    Settings settings;
    if (Error* e = parse_settings(*c, settings))
    {
        set_error(err, make_error(code::GENERIC, "Failed to construct kafka consumer", e));
        return nullptr;
    }
    std::shared_ptr<Cluster> cluster = cluster_for(settings.bootstrap);
    return new KafkaConsumer(std::move(settings), std::move(cluster));
}

KAFKA_EXPORT void* kafka_consumer_KafkaConsumer_asConsumer_err(void* kc, void** err)
{
    KafkaConsumer* k = need<KafkaConsumer>(kc, err, "kafka consumer");
    return k ? static_cast<Consumer*>(k) : nullptr;
}

KAFKA_EXPORT void kafka_consumer_KafkaConsumer_destroy_err(void* kc, void**)
{
    KafkaConsumer* k = static_cast<KafkaConsumer*>(kc);
    if (!k) return;
    k->shutdown();
    k->leave_quietly();
    delete k;
}

KAFKA_EXPORT void* kafka_consumer_Consumer_getHandle_err(void* c, void** err)
{
    Consumer* k = view_of(c, err);
    return k ? new ConsumerHandle{k} : nullptr;
}

KAFKA_EXPORT void kafka_consumer_ConsumerHandle_destroy_err(void* h, void**) { delete static_cast<ConsumerHandle*>(h); }

// ---------------------------------------------------------------------------------------------- callback plumbing

KAFKA_EXPORT void kafka_consumer_Consumer_setCallbacksNotify_err(void* c, consumer_notify_fn fn, void* opaque, void** err)
{
    if (Consumer* k = view_of(c, err)) k->set_notify(fn, opaque);
}

KAFKA_EXPORT int32_t kafka_consumer_Consumer_executeCallbacks_err(void* c, void** err)
{
    Consumer* k = view_of(c, err);
    return k ? k->run_queued(err) : 0;
}

KAFKA_EXPORT void kafka_consumer_Consumer_setCallbackResult_err(void* c, int64_t callbackId, void*, void* error,
                                                                void** err)
{
    Consumer* k = view_of(c, err);
    if (k) k->set_callback_result(callbackId, static_cast<Error*>(error));
    else delete static_cast<Error*>(error);
}

KAFKA_EXPORT void* kafka_consumer_ConsumerRebalanceListener_new_err(void* self, listener_fn revoked,
                                                                    listener_fn assigned, listener_fn lost, void**)
{
    return new RebalanceListener{self, revoked, assigned, lost};
}

KAFKA_EXPORT void kafka_consumer_ConsumerRebalanceListener_destroy_err(void* l, void**)
{
    delete static_cast<RebalanceListener*>(l);
}

KAFKA_EXPORT void* kafka_consumer_OffsetCommitCallback_new_err(void* self, commit_fn onComplete, void**)
{
    return new OffsetCommitCallback{self, onComplete};
}

KAFKA_EXPORT void kafka_consumer_OffsetCommitCallback_destroy_err(void* cb, void**)
{
    delete static_cast<OffsetCommitCallback*>(cb);
}

// ---------------------------------------------------------------------------------------------- subscription, assignment

KAFKA_EXPORT void kafka_consumer_Consumer_subscribeWithTopics_err(void* c, void* topics, void** err)
{
    if (Consumer* k = view_of(c, err)) k->subscribe_topics(copy_strings(topics), nullptr, err);
}

KAFKA_EXPORT void kafka_consumer_Consumer_subscribeWithTopicsListener_err(void* c, void* topics, void* listener,
                                                                          void** err)
{
    Consumer* k = view_of(c, err);
    if (!k) return;
    auto l = listener_of(listener, err);
    if (l) k->subscribe_topics(copy_strings(topics), &*l, err);
}

KAFKA_EXPORT void kafka_consumer_Consumer_subscribeWithPattern_err(void* c, void* pattern, void** err)
{
    Consumer* k = view_of(c, err);
    SubscriptionPattern* p = k ? need<SubscriptionPattern>(pattern, err, "subscription pattern") : nullptr;
    if (p) k->subscribe_pattern(p->pattern, nullptr, err);
}

KAFKA_EXPORT void kafka_consumer_Consumer_subscribeWithPatternListener_err(void* c, void* pattern, void* listener,
                                                                           void** err)
{
    Consumer* k = view_of(c, err);
    SubscriptionPattern* p = k ? need<SubscriptionPattern>(pattern, err, "subscription pattern") : nullptr;
    if (!p) return;
    auto l = listener_of(listener, err);
    if (l) k->subscribe_pattern(p->pattern, &*l, err);
}

KAFKA_EXPORT void kafka_consumer_Consumer_unsubscribe_err(void* c, void** err)
{
    if (Consumer* k = view_of(c, err)) k->unsubscribe(err);
}

KAFKA_EXPORT void* kafka_consumer_Consumer_subscription_err(void* c, void** err)
{
    Consumer* k = view_of(c, err);
    if (!k) return nullptr;
    void* e = nullptr;
    auto value = k->subscription(&e);
    return container_result(value, e, err, new_string_list);
}

KAFKA_EXPORT void kafka_consumer_Consumer_assign_err(void* c, void* partitions, void** err)
{
    if (Consumer* k = view_of(c, err)) k->assign(copy_topic_partitions(partitions), err);
}

KAFKA_EXPORT void* kafka_consumer_Consumer_assignment_err(void* c, void** err)
{
    Consumer* k = view_of(c, err);
    return k ? tp_list_result(k, &Consumer::assignment, err) : nullptr;
}

KAFKA_EXPORT void kafka_consumer_Consumer_pause_err(void* c, void* partitions, void** err)
{
    if (Consumer* k = view_of(c, err)) k->pause(copy_topic_partitions(partitions), err);
}

KAFKA_EXPORT void kafka_consumer_Consumer_resume_err(void* c, void* partitions, void** err)
{
    if (Consumer* k = view_of(c, err)) k->resume(copy_topic_partitions(partitions), err);
}

KAFKA_EXPORT void* kafka_consumer_Consumer_paused_err(void* c, void** err)
{
    Consumer* k = view_of(c, err);
    return k ? tp_list_result(k, &Consumer::paused, err) : nullptr;
}

// ---------------------------------------------------------------------------------------------- positions

KAFKA_EXPORT void kafka_consumer_Consumer_seekWithOffset_err(void* c, void* tp, int64_t offset, void** err)
{
    Consumer* k = view_of(c, err);
    const TopicPartition* p = k ? tp_of(tp, err) : nullptr;
    if (p) k->seek(*p, offset, -1, err);
}

KAFKA_EXPORT void kafka_consumer_Consumer_seekWithOffsetAndMetadata_err(void* c, void* tp, void* oam, void** err)
{
    if (Consumer* k = view_of(c, err)) op_seek_with_metadata(k, tp, oam, err);
}

KAFKA_EXPORT void kafka_consumer_Consumer_seekToBeginning_err(void* c, void* partitions, void** err)
{
    if (Consumer* k = view_of(c, err)) k->seek_to_beginning(copy_topic_partitions(partitions), err);
}

KAFKA_EXPORT void kafka_consumer_Consumer_seekToEnd_err(void* c, void* partitions, void** err)
{
    if (Consumer* k = view_of(c, err)) k->seek_to_end(copy_topic_partitions(partitions), err);
}

KAFKA_EXPORT int64_t kafka_consumer_Consumer_position_err(void* c, void* tp, void** err)
{
    Consumer* k = view_of(c, err);
    const TopicPartition* p = k ? tp_of(tp, err) : nullptr;
    return p ? k->position(*p, k_default_timeout, err) : -1;
}

KAFKA_EXPORT int64_t kafka_consumer_Consumer_positionWithTimeout_err(void* c, void* tp, int64_t timeoutMs, void** err)
{
    Consumer* k = view_of(c, err);
    const TopicPartition* p = k ? tp_of(tp, err) : nullptr;
    return p ? k->position(*p, timeoutMs, err) : -1;
}

KAFKA_EXPORT int8_t kafka_consumer_Consumer_currentLag_err(void* c, void* tp, int64_t* outLag, void** err)
{
    Consumer* k = view_of(c, err);
    const TopicPartition* p = k ? tp_of(tp, err) : nullptr;
    if (!p) return 0;
    int64_t lag = 0;
    bool present = k->current_lag(*p, &lag, err);
    if (outLag) *outLag = present ? lag : 0;
    return present ? 1 : 0;
}

// ---------------------------------------------------------------------------------------------- poll, commit

KAFKA_EXPORT void* kafka_consumer_Consumer_poll_err(void* c, int64_t timeoutMs, void** err)
{
    Consumer* k = view_of(c, err);
    return k ? k->poll(timeoutMs, err) : nullptr;
}

KAFKA_EXPORT void kafka_consumer_Consumer_commitSync_err(void* c, void** err)
{
    if (Consumer* k = view_of(c, err)) k->commit_sync(nullptr, k_default_timeout, err);
}

KAFKA_EXPORT void kafka_consumer_Consumer_commitSyncWithTimeout_err(void* c, int64_t timeoutMs, void** err)
{
    if (Consumer* k = view_of(c, err)) k->commit_sync(nullptr, timeoutMs, err);
}

KAFKA_EXPORT void kafka_consumer_Consumer_commitSyncWithOffsets_err(void* c, void* offsets, void** err)
{
    if (Consumer* k = view_of(c, err)) op_commit_offsets(k, offsets, k_default_timeout, err);
}

KAFKA_EXPORT void kafka_consumer_Consumer_commitSyncWithOffsetsTimeout_err(void* c, void* offsets, int64_t timeoutMs,
                                                                           void** err)
{
    if (Consumer* k = view_of(c, err)) op_commit_offsets(k, offsets, timeoutMs, err);
}

KAFKA_EXPORT void kafka_consumer_Consumer_commitAsync_err(void* c, void** err)
{
    if (Consumer* k = view_of(c, err)) k->commit_async(nullptr, nullptr, err);
}

KAFKA_EXPORT void kafka_consumer_Consumer_commitAsyncWithCallback_err(void* c, void* callback, void** err)
{
    if (Consumer* k = view_of(c, err)) op_commit_async_cb(k, nullptr, callback, err);
}

KAFKA_EXPORT void kafka_consumer_Consumer_commitAsyncWithOffsetsCallback_err(void* c, void* offsets, void* callback,
                                                                             void** err)
{
    Consumer* k = view_of(c, err);
    if (!k) return;
    Map empty;
    op_commit_async_cb(k, offsets ? offsets : &empty, callback, err);
}

KAFKA_EXPORT void* kafka_consumer_Consumer_committed_err(void* c, void* partitions, void** err)
{
    Consumer* k = view_of(c, err);
    return k ? op_committed(k, partitions, k_default_timeout, err) : nullptr;
}

KAFKA_EXPORT void* kafka_consumer_Consumer_committedWithTimeout_err(void* c, void* partitions, int64_t timeoutMs,
                                                                    void** err)
{
    Consumer* k = view_of(c, err);
    return k ? op_committed(k, partitions, timeoutMs, err) : nullptr;
}

// ---------------------------------------------------------------------------------------------- offsets, metadata

KAFKA_EXPORT void* kafka_consumer_Consumer_beginningOffsets_err(void* c, void* partitions, void** err)
{
    Consumer* k = view_of(c, err);
    return k ? op_beginning(k, partitions, k_default_timeout, err) : nullptr;
}

KAFKA_EXPORT void* kafka_consumer_Consumer_beginningOffsetsWithTimeout_err(void* c, void* partitions, int64_t timeoutMs,
                                                                           void** err)
{
    Consumer* k = view_of(c, err);
    return k ? op_beginning(k, partitions, timeoutMs, err) : nullptr;
}

KAFKA_EXPORT void* kafka_consumer_Consumer_endOffsets_err(void* c, void* partitions, void** err)
{
    Consumer* k = view_of(c, err);
    return k ? op_end(k, partitions, k_default_timeout, err) : nullptr;
}

KAFKA_EXPORT void* kafka_consumer_Consumer_endOffsetsWithTimeout_err(void* c, void* partitions, int64_t timeoutMs,
                                                                     void** err)
{
    Consumer* k = view_of(c, err);
    return k ? op_end(k, partitions, timeoutMs, err) : nullptr;
}

KAFKA_EXPORT void* kafka_consumer_Consumer_offsetsForTimes_err(void* c, void* timestamps, void** err)
{
    Consumer* k = view_of(c, err);
    return k ? op_offsets_for_times(k, timestamps, k_default_timeout, err) : nullptr;
}

KAFKA_EXPORT void* kafka_consumer_Consumer_offsetsForTimesWithTimeout_err(void* c, void* timestamps, int64_t timeoutMs,
                                                                          void** err)
{
    Consumer* k = view_of(c, err);
    return k ? op_offsets_for_times(k, timestamps, timeoutMs, err) : nullptr;
}

KAFKA_EXPORT void* kafka_consumer_Consumer_partitionsFor_err(void* c, const char* topic, void** err)
{
    Consumer* k = view_of(c, err);
    return k ? op_partitions_for(k, topic, k_default_timeout, err) : nullptr;
}

KAFKA_EXPORT void* kafka_consumer_Consumer_partitionsForWithTimeout_err(void* c, const char* topic, int64_t timeoutMs,
                                                                        void** err)
{
    Consumer* k = view_of(c, err);
    return k ? op_partitions_for(k, topic, timeoutMs, err) : nullptr;
}

KAFKA_EXPORT void* kafka_consumer_Consumer_listTopics_err(void* c, void** err)
{
    Consumer* k = view_of(c, err);
    return k ? op_list_topics(k, k_default_timeout, err) : nullptr;
}

KAFKA_EXPORT void* kafka_consumer_Consumer_listTopicsWithTimeout_err(void* c, int64_t timeoutMs, void** err)
{
    Consumer* k = view_of(c, err);
    return k ? op_list_topics(k, timeoutMs, err) : nullptr;
}

KAFKA_EXPORT void* kafka_consumer_Consumer_groupMetadata_err(void* c, void** err)
{
    Consumer* k = view_of(c, err);
    return k ? op_group_metadata(k, err) : nullptr;
}

KAFKA_EXPORT void* kafka_consumer_Consumer_metrics_err(void* c, void** err)
{
    Consumer* k = view_of(c, err);
    return k ? k->metrics(err) : nullptr;
}

// ---------------------------------------------------------------------------------------------- control, close

KAFKA_EXPORT void kafka_consumer_Consumer_wakeup_err(void* c, void** err)
{
    if (Consumer* k = view_of(c, err)) k->wakeup();
}

KAFKA_EXPORT void kafka_consumer_Consumer_enforceRebalance_err(void* c, void** err)
{
    if (Consumer* k = view_of(c, err)) k->enforce_rebalance(nullptr, err);
}

KAFKA_EXPORT void kafka_consumer_Consumer_enforceRebalanceWithReason_err(void* c, const char* reason, void** err)
{
    Consumer* k = view_of(c, err);
    if (!k) return;
    std::string r = to_string(reason);
    k->enforce_rebalance(reason ? &r : nullptr, err);
}

KAFKA_EXPORT void kafka_consumer_Consumer_close_err(void* c, void** err)
{
    if (Consumer* k = view_of(c, err)) k->close(CloseOptions(), err);
}

KAFKA_EXPORT void kafka_consumer_Consumer_closeWithOptions_err(void* c, void* options, void** err)
{
    Consumer* k = view_of(c, err);
    CloseOptions* o = k ? need<CloseOptions>(options, err, "close options") : nullptr;
    if (o) k->close(*o, err);
}

KAFKA_EXPORT void* kafka_consumer_CloseOptions_leaveGroup_err(void**) { return const_cast<MembershipOpToken*>(&k_leave_group); }
KAFKA_EXPORT void* kafka_consumer_CloseOptions_remainInGroup_err(void**)
{
    return const_cast<MembershipOpToken*>(&k_remain_in_group);
}
KAFKA_EXPORT void* kafka_consumer_CloseOptions_default_err(void**) { return const_cast<MembershipOpToken*>(&k_default_op); }

KAFKA_EXPORT void* kafka_consumer_CloseOptions_withOperation_err(void* operation, void** err)
{
    MembershipOpToken* op = need<MembershipOpToken>(operation, err, "group membership operation");
    if (!op) return nullptr;
    auto* options = new CloseOptions();
    options->op = op->op;
    return options;
}

KAFKA_EXPORT void kafka_consumer_CloseOptions_withTimeout_err(void* options, int64_t timeoutMs, void** err)
{
    if (CloseOptions* o = need<CloseOptions>(options, err, "close options")) o->timeout_ms = timeoutMs;
}

KAFKA_EXPORT void kafka_consumer_CloseOptions_destroy_err(void* options, void**) { delete static_cast<CloseOptions*>(options); }

// ---------------------------------------------------------------------------------------------- `...Cb` submitters

KAFKA_EXPORT void kafka_consumer_Consumer_subscribeWithTopicsCb_cb(void* c, void* topics, consumer_void_cb cb, void* opaque)
{
    void* e = nullptr;
    kafka_consumer_Consumer_subscribeWithTopics_err(c, topics, &e);
    finish_void(static_cast<Consumer*>(c), e, cb, opaque);
}

KAFKA_EXPORT void kafka_consumer_Consumer_subscribeWithTopicsListenerCb_cb(void* c, void* topics, void* listener,
                                                                           consumer_void_cb cb, void* opaque)
{
    void* e = nullptr;
    kafka_consumer_Consumer_subscribeWithTopicsListener_err(c, topics, listener, &e);
    finish_void(static_cast<Consumer*>(c), e, cb, opaque);
}

KAFKA_EXPORT void kafka_consumer_Consumer_subscribeWithPatternCb_cb(void* c, void* pattern, consumer_void_cb cb, void* opaque)
{
    void* e = nullptr;
    kafka_consumer_Consumer_subscribeWithPattern_err(c, pattern, &e);
    finish_void(static_cast<Consumer*>(c), e, cb, opaque);
}

KAFKA_EXPORT void kafka_consumer_Consumer_subscribeWithPatternListenerCb_cb(void* c, void* pattern, void* listener,
                                                                            consumer_void_cb cb, void* opaque)
{
    void* e = nullptr;
    kafka_consumer_Consumer_subscribeWithPatternListener_err(c, pattern, listener, &e);
    finish_void(static_cast<Consumer*>(c), e, cb, opaque);
}

KAFKA_EXPORT void kafka_consumer_Consumer_unsubscribeCb_cb(void* c, consumer_void_cb cb, void* opaque)
{
    void* e = nullptr;
    kafka_consumer_Consumer_unsubscribe_err(c, &e);
    finish_void(static_cast<Consumer*>(c), e, cb, opaque);
}

#define KC_PARTITIONS_CB(name)                                                                                  \
    KAFKA_EXPORT void kafka_consumer_Consumer_##name##Cb_cb(void* c, void* partitions, consumer_void_cb cb,   \
                                                            void* opaque)                                     \
    {                                                                                                         \
        void* e = nullptr;                                                                                    \
        kafka_consumer_Consumer_##name##_err(c, partitions, &e);                                              \
        finish_void(static_cast<Consumer*>(c), e, cb, opaque);                                                \
    }
KC_PARTITIONS_CB(assign)
KC_PARTITIONS_CB(pause)
KC_PARTITIONS_CB(resume)
KC_PARTITIONS_CB(seekToBeginning)
KC_PARTITIONS_CB(seekToEnd)
#undef KC_PARTITIONS_CB

KAFKA_EXPORT void kafka_consumer_Consumer_seekWithOffsetCb_cb(void* c, void* tp, int64_t offset, consumer_void_cb cb,
                                                              void* opaque)
{
    void* e = nullptr;
    kafka_consumer_Consumer_seekWithOffset_err(c, tp, offset, &e);
    finish_void(static_cast<Consumer*>(c), e, cb, opaque);
}

KAFKA_EXPORT void kafka_consumer_Consumer_seekWithOffsetAndMetadataCb_cb(void* c, void* tp, void* oam,
                                                                         consumer_void_cb cb, void* opaque)
{
    void* e = nullptr;
    kafka_consumer_Consumer_seekWithOffsetAndMetadata_err(c, tp, oam, &e);
    finish_void(static_cast<Consumer*>(c), e, cb, opaque);
}

KAFKA_EXPORT void kafka_consumer_Consumer_currentLagCb_cb(void* c, void* tp, consumer_optscalar_cb cb, void* opaque)
{
    void* e = nullptr;
    int64_t lag = 0;
    bool present = kafka_consumer_Consumer_currentLag_err(c, tp, &lag, &e) != 0;
    if (Consumer* k = static_cast<Consumer*>(c)) k->post_optscalar(cb, present && !e, lag, static_cast<Error*>(e), opaque);
    else cb(0, 0, e, opaque);
}

KAFKA_EXPORT void kafka_consumer_Consumer_pollCb_cb(void* c, int64_t timeoutMs, consumer_ptr_cb cb, void* opaque)
{
    void* e = nullptr;
    void* records = kafka_consumer_Consumer_poll_err(c, timeoutMs, &e);
    finish_ptr(static_cast<Consumer*>(c), records, delete_records, e, cb, opaque);
}

KAFKA_EXPORT void kafka_consumer_Consumer_commitAsyncCb_cb(void* c, consumer_void_cb cb, void* opaque)
{
    void* e = nullptr;
    kafka_consumer_Consumer_commitAsync_err(c, &e);
    finish_void(static_cast<Consumer*>(c), e, cb, opaque);
}

KAFKA_EXPORT void kafka_consumer_Consumer_commitAsyncWithCallbackCb_cb(void* c, void* commitCallback,
                                                                       consumer_void_cb cb, void* opaque)
{
    void* e = nullptr;
    kafka_consumer_Consumer_commitAsyncWithCallback_err(c, commitCallback, &e);
    finish_void(static_cast<Consumer*>(c), e, cb, opaque);
}

KAFKA_EXPORT void kafka_consumer_Consumer_commitAsyncWithOffsetsCallbackCb_cb(void* c, void* offsets,
                                                                              void* commitCallback,
                                                                              consumer_void_cb cb, void* opaque)
{
    void* e = nullptr;
    kafka_consumer_Consumer_commitAsyncWithOffsetsCallback_err(c, offsets, commitCallback, &e);
    finish_void(static_cast<Consumer*>(c), e, cb, opaque);
}

KAFKA_EXPORT void kafka_consumer_Consumer_beginningOffsetsCb_cb(void* c, void* partitions, consumer_ptr_cb cb, void* opaque)
{
    void* e = nullptr;
    void* map = kafka_consumer_Consumer_beginningOffsets_err(c, partitions, &e);
    finish_ptr(static_cast<Consumer*>(c), map, delete_map, e, cb, opaque);
}

KAFKA_EXPORT void kafka_consumer_Consumer_beginningOffsetsWithTimeoutCb_cb(void* c, void* partitions, int64_t timeoutMs,
                                                                           consumer_ptr_cb cb, void* opaque)
{
    void* e = nullptr;
    void* map = kafka_consumer_Consumer_beginningOffsetsWithTimeout_err(c, partitions, timeoutMs, &e);
    finish_ptr(static_cast<Consumer*>(c), map, delete_map, e, cb, opaque);
}

KAFKA_EXPORT void kafka_consumer_Consumer_endOffsetsCb_cb(void* c, void* partitions, consumer_ptr_cb cb, void* opaque)
{
    void* e = nullptr;
    void* map = kafka_consumer_Consumer_endOffsets_err(c, partitions, &e);
    finish_ptr(static_cast<Consumer*>(c), map, delete_map, e, cb, opaque);
}

KAFKA_EXPORT void kafka_consumer_Consumer_endOffsetsWithTimeoutCb_cb(void* c, void* partitions, int64_t timeoutMs,
                                                                     consumer_ptr_cb cb, void* opaque)
{
    void* e = nullptr;
    void* map = kafka_consumer_Consumer_endOffsetsWithTimeout_err(c, partitions, timeoutMs, &e);
    finish_ptr(static_cast<Consumer*>(c), map, delete_map, e, cb, opaque);
}

KAFKA_EXPORT void kafka_consumer_Consumer_partitionsForCb_cb(void* c, const char* topic, consumer_ptr_cb cb, void* opaque)
{
    void* e = nullptr;
    void* list = kafka_consumer_Consumer_partitionsFor_err(c, topic, &e);
    finish_ptr(static_cast<Consumer*>(c), list, delete_list, e, cb, opaque);
}

KAFKA_EXPORT void kafka_consumer_Consumer_partitionsForWithTimeoutCb_cb(void* c, const char* topic, int64_t timeoutMs,
                                                                        consumer_ptr_cb cb, void* opaque)
{
    void* e = nullptr;
    void* list = kafka_consumer_Consumer_partitionsForWithTimeout_err(c, topic, timeoutMs, &e);
    finish_ptr(static_cast<Consumer*>(c), list, delete_list, e, cb, opaque);
}

KAFKA_EXPORT void kafka_consumer_Consumer_listTopicsCb_cb(void* c, consumer_ptr_cb cb, void* opaque)
{
    void* e = nullptr;
    void* map = kafka_consumer_Consumer_listTopics_err(c, &e);
    finish_ptr(static_cast<Consumer*>(c), map, delete_map, e, cb, opaque);
}

KAFKA_EXPORT void kafka_consumer_Consumer_listTopicsWithTimeoutCb_cb(void* c, int64_t timeoutMs, consumer_ptr_cb cb,
                                                                     void* opaque)
{
    void* e = nullptr;
    void* map = kafka_consumer_Consumer_listTopicsWithTimeout_err(c, timeoutMs, &e);
    finish_ptr(static_cast<Consumer*>(c), map, delete_map, e, cb, opaque);
}

KAFKA_EXPORT void kafka_consumer_Consumer_closeCb_cb(void* c, consumer_void_cb cb, void* opaque)
{
    void* e = nullptr;
    kafka_consumer_Consumer_close_err(c, &e);
    finish_void(static_cast<Consumer*>(c), e, cb, opaque);
}

KAFKA_EXPORT void kafka_consumer_Consumer_closeWithOptionsCb_cb(void* c, void* options, consumer_void_cb cb, void* opaque)
{
    void* e = nullptr;
    kafka_consumer_Consumer_closeWithOptions_err(c, options, &e);
    finish_void(static_cast<Consumer*>(c), e, cb, opaque);
}

// ---------------------------------------------------------------------------------------------- reentrancy handle

KAFKA_EXPORT void kafka_consumer_ConsumerHandle_wakeup_err(void* h, void** err)
{
    if (Consumer* k = handle_of(h, err)) k->wakeup();
}

KAFKA_EXPORT void* kafka_consumer_ConsumerHandle_assignment_err(void* h, void** err)
{
    Consumer* k = handle_of(h, err);
    return k ? tp_list_result(k, &Consumer::assignment, err) : nullptr;
}

KAFKA_EXPORT void* kafka_consumer_ConsumerHandle_paused_err(void* h, void** err)
{
    Consumer* k = handle_of(h, err);
    return k ? tp_list_result(k, &Consumer::paused, err) : nullptr;
}

KAFKA_EXPORT void kafka_consumer_ConsumerHandle_pause_err(void* h, void* partitions, void** err)
{
    if (Consumer* k = handle_of(h, err)) k->pause(copy_topic_partitions(partitions), err);
}

KAFKA_EXPORT void kafka_consumer_ConsumerHandle_resume_err(void* h, void* partitions, void** err)
{
    if (Consumer* k = handle_of(h, err)) k->resume(copy_topic_partitions(partitions), err);
}

KAFKA_EXPORT void kafka_consumer_ConsumerHandle_seekToBeginning_err(void* h, void* partitions, void** err)
{
    if (Consumer* k = handle_of(h, err)) k->seek_to_beginning(copy_topic_partitions(partitions), err);
}

KAFKA_EXPORT void kafka_consumer_ConsumerHandle_seekToEnd_err(void* h, void* partitions, void** err)
{
    if (Consumer* k = handle_of(h, err)) k->seek_to_end(copy_topic_partitions(partitions), err);
}

KAFKA_EXPORT void kafka_consumer_ConsumerHandle_seekWithOffset_err(void* h, void* tp, int64_t offset, void** err)
{
    Consumer* k = handle_of(h, err);
    const TopicPartition* p = k ? tp_of(tp, err) : nullptr;
    if (p) k->seek(*p, offset, -1, err);
}

KAFKA_EXPORT void kafka_consumer_ConsumerHandle_seekWithOffsetAndMetadata_err(void* h, void* tp, void* oam, void** err)
{
    if (Consumer* k = handle_of(h, err)) op_seek_with_metadata(k, tp, oam, err);
}

KAFKA_EXPORT int64_t kafka_consumer_ConsumerHandle_position_err(void* h, void* tp, void** err)
{
    Consumer* k = handle_of(h, err);
    const TopicPartition* p = k ? tp_of(tp, err) : nullptr;
    return p ? k->position(*p, k_default_timeout, err) : -1;
}

KAFKA_EXPORT int64_t kafka_consumer_ConsumerHandle_positionWithTimeout_err(void* h, void* tp, int64_t timeoutMs,
                                                                           void** err)
{
    Consumer* k = handle_of(h, err);
    const TopicPartition* p = k ? tp_of(tp, err) : nullptr;
    return p ? k->position(*p, timeoutMs, err) : -1;
}

KAFKA_EXPORT int8_t kafka_consumer_ConsumerHandle_currentLag_err(void* h, void* tp, int64_t* outLag, void** err)
{
    Consumer* k = handle_of(h, err);
    const TopicPartition* p = k ? tp_of(tp, err) : nullptr;
    if (!p) return 0;
    int64_t lag = 0;
    bool present = k->current_lag(*p, &lag, err);
    if (outLag) *outLag = present ? lag : 0;
    return present ? 1 : 0;
}

KAFKA_EXPORT void* kafka_consumer_ConsumerHandle_committed_err(void* h, void* partitions, void** err)
{
    Consumer* k = handle_of(h, err);
    return k ? op_committed(k, partitions, k_default_timeout, err) : nullptr;
}

KAFKA_EXPORT void* kafka_consumer_ConsumerHandle_committedWithTimeout_err(void* h, void* partitions, int64_t timeoutMs,
                                                                          void** err)
{
    Consumer* k = handle_of(h, err);
    return k ? op_committed(k, partitions, timeoutMs, err) : nullptr;
}

KAFKA_EXPORT void* kafka_consumer_ConsumerHandle_beginningOffsets_err(void* h, void* partitions, void** err)
{
    Consumer* k = handle_of(h, err);
    return k ? op_beginning(k, partitions, k_default_timeout, err) : nullptr;
}

KAFKA_EXPORT void* kafka_consumer_ConsumerHandle_beginningOffsetsWithTimeout_err(void* h, void* partitions,
                                                                                 int64_t timeoutMs, void** err)
{
    Consumer* k = handle_of(h, err);
    return k ? op_beginning(k, partitions, timeoutMs, err) : nullptr;
}

KAFKA_EXPORT void* kafka_consumer_ConsumerHandle_endOffsets_err(void* h, void* partitions, void** err)
{
    Consumer* k = handle_of(h, err);
    return k ? op_end(k, partitions, k_default_timeout, err) : nullptr;
}

KAFKA_EXPORT void* kafka_consumer_ConsumerHandle_endOffsetsWithTimeout_err(void* h, void* partitions, int64_t timeoutMs,
                                                                           void** err)
{
    Consumer* k = handle_of(h, err);
    return k ? op_end(k, partitions, timeoutMs, err) : nullptr;
}

KAFKA_EXPORT void* kafka_consumer_ConsumerHandle_offsetsForTimes_err(void* h, void* timestamps, void** err)
{
    Consumer* k = handle_of(h, err);
    return k ? op_offsets_for_times(k, timestamps, k_default_timeout, err) : nullptr;
}

KAFKA_EXPORT void* kafka_consumer_ConsumerHandle_offsetsForTimesWithTimeout_err(void* h, void* timestamps,
                                                                                int64_t timeoutMs, void** err)
{
    Consumer* k = handle_of(h, err);
    return k ? op_offsets_for_times(k, timestamps, timeoutMs, err) : nullptr;
}

KAFKA_EXPORT void* kafka_consumer_ConsumerHandle_partitionsFor_err(void* h, const char* topic, void** err)
{
    Consumer* k = handle_of(h, err);
    return k ? op_partitions_for(k, topic, k_default_timeout, err) : nullptr;
}

KAFKA_EXPORT void* kafka_consumer_ConsumerHandle_partitionsForWithTimeout_err(void* h, const char* topic,
                                                                              int64_t timeoutMs, void** err)
{
    Consumer* k = handle_of(h, err);
    return k ? op_partitions_for(k, topic, timeoutMs, err) : nullptr;
}

KAFKA_EXPORT void* kafka_consumer_ConsumerHandle_listTopics_err(void* h, void** err)
{
    Consumer* k = handle_of(h, err);
    return k ? op_list_topics(k, k_default_timeout, err) : nullptr;
}

KAFKA_EXPORT void* kafka_consumer_ConsumerHandle_listTopicsWithTimeout_err(void* h, int64_t timeoutMs, void** err)
{
    Consumer* k = handle_of(h, err);
    return k ? op_list_topics(k, timeoutMs, err) : nullptr;
}

KAFKA_EXPORT void* kafka_consumer_ConsumerHandle_groupMetadata_err(void* h, void** err)
{
    Consumer* k = handle_of(h, err);
    return k ? op_group_metadata(k, err) : nullptr;
}

KAFKA_EXPORT void kafka_consumer_ConsumerHandle_commitSync_err(void* h, void** err)
{
    if (Consumer* k = handle_of(h, err)) k->commit_sync(nullptr, k_default_timeout, err);
}

KAFKA_EXPORT void kafka_consumer_ConsumerHandle_commitSyncWithTimeout_err(void* h, int64_t timeoutMs, void** err)
{
    if (Consumer* k = handle_of(h, err)) k->commit_sync(nullptr, timeoutMs, err);
}

KAFKA_EXPORT void kafka_consumer_ConsumerHandle_commitSyncWithOffsets_err(void* h, void* offsets, void** err)
{
    if (Consumer* k = handle_of(h, err)) op_commit_offsets(k, offsets, k_default_timeout, err);
}

KAFKA_EXPORT void kafka_consumer_ConsumerHandle_commitSyncWithOffsetsTimeout_err(void* h, void* offsets,
                                                                                 int64_t timeoutMs, void** err)
{
    if (Consumer* k = handle_of(h, err)) op_commit_offsets(k, offsets, timeoutMs, err);
}

KAFKA_EXPORT void kafka_consumer_ConsumerHandle_commitAsync_err(void* h, void** err)
{
    if (Consumer* k = handle_of(h, err)) k->commit_async(nullptr, nullptr, err);
}

KAFKA_EXPORT void kafka_consumer_ConsumerHandle_commitAsyncWithCallback_err(void* h, void* callback, void** err)
{
    if (Consumer* k = handle_of(h, err)) op_commit_async_cb(k, nullptr, callback, err);
}

KAFKA_EXPORT void kafka_consumer_ConsumerHandle_commitAsyncWithOffsetsCallback_err(void* h, void* offsets,
                                                                                   void* callback, void** err)
{
    Consumer* k = handle_of(h, err);
    if (!k) return;
    Map empty;
    op_commit_async_cb(k, offsets ? offsets : &empty, callback, err);
}

// ---------------------------------------------------------------------------------------------- records

KAFKA_EXPORT int32_t kafka_consumer_ConsumerRecords_count_err(void* crs, void** err)
{
    ConsumerRecords* r = need<ConsumerRecords>(crs, err, "consumer records");
    return r ? r->count() : 0;
}

KAFKA_EXPORT void* kafka_consumer_ConsumerRecords_partitions_err(void* crs, void** err)
{
    ConsumerRecords* r = need<ConsumerRecords>(crs, err, "consumer records");
    if (!r) return nullptr;
    std::vector<TopicPartition> tps;
    for (const auto& p : r->partitions) tps.push_back(p.first);
    return new_topic_partition_list(tps);
}

KAFKA_EXPORT void* kafka_consumer_ConsumerRecords_recordsWithPartition_err(void* crs, void* tp, void** err)
{
    ConsumerRecords* r = need<ConsumerRecords>(crs, err, "consumer records");
    const TopicPartition* p = r ? tp_of(tp, err) : nullptr;
    if (!p) return nullptr;
    List* list = new List();   // borrows its records from the batch
    for (const auto& entry : r->partitions)
        if (entry.first == *p)
            for (const auto& record : entry.second) list->items.push_back(record.get());
    return list;
}

KAFKA_EXPORT void* kafka_consumer_ConsumerRecords_nextOffsets_err(void* crs, void** err)
{
    ConsumerRecords* r = need<ConsumerRecords>(crs, err, "consumer records");
    return r ? new_offset_map(r->next_offsets) : nullptr;
}

KAFKA_EXPORT void kafka_consumer_ConsumerRecords_destroy_err(void* crs, void**) { delete static_cast<ConsumerRecords*>(crs); }

KAFKA_EXPORT int64_t kafka_consumer_ConsumerRecord_offset_err(void* cr, void** err)
{
    ConsumerRecord* r = record_of(cr, err);
    return r ? r->offset : -1;
}

KAFKA_EXPORT int64_t kafka_consumer_ConsumerRecord_timestamp_err(void* cr, void** err)
{
    ConsumerRecord* r = record_of(cr, err);
    return r ? r->timestamp : -1;
}

KAFKA_EXPORT void* kafka_consumer_ConsumerRecord_timestampType_err(void* cr, void** err)
{
    ConsumerRecord* r = record_of(cr, err);
    return r ? const_cast<TimestampTypeToken*>(r->timestamp_type) : nullptr;
}

KAFKA_EXPORT void* kafka_consumer_ConsumerRecord_key_err(void* cr, void** err)
{
    ConsumerRecord* r = record_of(cr, err);
    return r ? r->key_ptr : nullptr;
}

KAFKA_EXPORT void* kafka_consumer_ConsumerRecord_value_err(void* cr, void** err)
{
    ConsumerRecord* r = record_of(cr, err);
    return r ? r->value_ptr : nullptr;
}

KAFKA_EXPORT void* kafka_consumer_ConsumerRecord_headers_err(void* cr, void** err)
{
    ConsumerRecord* r = record_of(cr, err);
    return r && r->headers ? &*r->headers : nullptr;
}

KAFKA_EXPORT int32_t kafka_consumer_ConsumerRecord_serializedKeySize_err(void* cr, void** err)
{
    ConsumerRecord* r = record_of(cr, err);
    return r ? r->serialized_key_size : -1;
}

KAFKA_EXPORT int32_t kafka_consumer_ConsumerRecord_serializedValueSize_err(void* cr, void** err)
{
    ConsumerRecord* r = record_of(cr, err);
    return r ? r->serialized_value_size : -1;
}

KAFKA_EXPORT int32_t kafka_consumer_ConsumerRecord_leaderEpoch_err(void* cr, void** err)
{
    ConsumerRecord* r = record_of(cr, err);
    return r ? r->leader_epoch : -1;
}

KAFKA_EXPORT int16_t kafka_consumer_ConsumerRecord_deliveryCount_err(void* cr, void** err)
{
    ConsumerRecord* r = record_of(cr, err);
    return r ? r->delivery_count : -1;
}

KAFKA_EXPORT void* kafka_consumer_ConsumerRecord_new_err(const char* topic, int32_t partition, int64_t offset, void* key,
                                                         void* value, void**)
{
    // The raw-bytes record: key and value are KafkaBytes* the managed side keeps alive; they are handed back as is.
    auto* r = new ConsumerRecord();
    r->topic = to_string(topic);
    r->partition = partition;
    r->offset = offset;
    r->timestamp_type = timestamp_type_token(TimestampType::NoTimestamp);
    r->key_ptr = key;
    r->value_ptr = value;
    r->headers = RecordHeaders();
    return r;
}

KAFKA_EXPORT void kafka_consumer_ConsumerRecord_destroy_err(void* cr, void**) { delete static_cast<ConsumerRecord*>(cr); }

KAFKA_EXPORT void* kafka_consumer_TimestampType_createTime_err(void**)
{
    return const_cast<TimestampTypeToken*>(timestamp_type_token(TimestampType::CreateTime));
}

KAFKA_EXPORT void* kafka_consumer_TimestampType_logAppendTime_err(void**)
{
    return const_cast<TimestampTypeToken*>(timestamp_type_token(TimestampType::LogAppendTime));
}

KAFKA_EXPORT void* kafka_consumer_TimestampType_noTimestampType_err(void**)
{
    return const_cast<TimestampTypeToken*>(timestamp_type_token(TimestampType::NoTimestamp));
}

KAFKA_EXPORT int32_t kafka_consumer_TimestampType__enum_err(void* token, void**) { return timestamp_type_enum(token); }

KAFKA_EXPORT void* kafka_consumer_RecordHeader_asHeader_err(void* recordHeader, void** err)
{
    return need<Header>(recordHeader, err, "record header");
}

KAFKA_EXPORT const char* kafka_consumer_Header_key_err(void* header, void** err)
{
    Header* h = need<Header>(header, err, "header");
    return h ? h->key.c_str() : nullptr;
}

KAFKA_EXPORT KafkaBytes kafka_consumer_Header_value_err(void* header, void** err)
{
    Header* h = need<Header>(header, err, "header");
    return h ? view_bytes(h->value) : KafkaBytes{nullptr, 0};
}

// ---------------------------------------------------------------------------------------------- group metadata, OAT

KAFKA_EXPORT void* kafka_consumer_ConsumerGroupMetadata_new_err(void* self, cgm_str_getter groupId,
                                                                cgm_int_getter generationId, cgm_str_getter memberId,
                                                                cgm_str_getter groupInstanceId, void** err)
{
    if (!groupId || !generationId || !memberId || !groupInstanceId)
    {
        fail(err, code::ILLEGAL_ARGUMENT, "null consumer group metadata getter");
        return nullptr;
    }
    auto* m = new ConsumerGroupMetadata();
    m->group_id = to_string(groupId(self));
    m->generation_id = generationId(self);
    m->member_id = to_string(memberId(self));
    m->group_instance_id = to_optional(groupInstanceId(self));
    return m;
}

KAFKA_EXPORT const char* kafka_consumer_ConsumerGroupMetadata_groupId_err(void* cgm, void** err)
{
    auto* m = need<ConsumerGroupMetadata>(cgm, err, "consumer group metadata");
    return m ? m->group_id.c_str() : nullptr;
}

KAFKA_EXPORT int32_t kafka_consumer_ConsumerGroupMetadata_generationId_err(void* cgm, void** err)
{
    auto* m = need<ConsumerGroupMetadata>(cgm, err, "consumer group metadata");
    return m ? m->generation_id : -1;
}

KAFKA_EXPORT const char* kafka_consumer_ConsumerGroupMetadata_memberId_err(void* cgm, void** err)
{
    auto* m = need<ConsumerGroupMetadata>(cgm, err, "consumer group metadata");
    return m ? m->member_id.c_str() : nullptr;
}

KAFKA_EXPORT const char* kafka_consumer_ConsumerGroupMetadata_groupInstanceId_err(void* cgm, void** err)
{
    auto* m = need<ConsumerGroupMetadata>(cgm, err, "consumer group metadata");
    return m && m->group_instance_id ? m->group_instance_id->c_str() : nullptr;
}

KAFKA_EXPORT void kafka_consumer_ConsumerGroupMetadata_destroy_err(void* cgm, void**)
{
    delete static_cast<ConsumerGroupMetadata*>(cgm);
}

KAFKA_EXPORT int64_t kafka_consumer_OffsetAndTimestamp_offset_err(void* oat, void** err)
{
    auto* o = need<OffsetAndTimestamp>(oat, err, "offset and timestamp");
    return o ? o->offset : -1;
}

KAFKA_EXPORT int64_t kafka_consumer_OffsetAndTimestamp_timestamp_err(void* oat, void** err)
{
    auto* o = need<OffsetAndTimestamp>(oat, err, "offset and timestamp");
    return o ? o->timestamp : -1;
}

KAFKA_EXPORT int32_t kafka_consumer_OffsetAndTimestamp_leaderEpoch_err(void* oat, void** err)
{
    auto* o = need<OffsetAndTimestamp>(oat, err, "offset and timestamp");
    return o ? o->leader_epoch : -1;
}
