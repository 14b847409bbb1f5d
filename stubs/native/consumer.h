// Stand-in for the native client core `confluent_kafka`, written for this project: the consumer side's shared
// types. Every kafka_consumer_Consumer_* export (consumer.cpp) receives a consumer view, which is a `Consumer*`,
// and calls its virtual operations; KafkaConsumer (consumer.cpp) and the mock consumer implement them. The
// ConsumerHandle_* exports (the reentrancy handle used inside callbacks) forward to the same operations. All of
// its state is in the process.
#pragma once

#include "cluster.h"

#include <atomic>
#include <regex>

namespace kc {

/// Consumer error codes from the managed ErrorClasses table (besides core.h's code::*).
namespace consumer_code {
constexpr int32_t LOG_TRUNCATION = -20;            // Consumer.LogTruncationException (view ConsumerLogTruncation)
constexpr int32_t NO_OFFSET_FOR_PARTITION = -21;   // Consumer.NoOffsetForPartitionException (view with partitions)
constexpr int32_t OFFSET_OUT_OF_RANGE = -22;       // Consumer.OffsetOutOfRangeException (view with offsets)
constexpr int32_t RETRIABLE_COMMIT_FAILED = -23;
constexpr int32_t INVALID_GROUP_ID = 24;           // Common.Errors.InvalidGroupIdException
constexpr int32_t REBALANCE_IN_PROGRESS = 27;
}  // namespace consumer_code

/// Parses an ISO-8601 duration ("PT1H", "P2DT3.5S", "-PT1M"; the by_duration:<duration> reset strategy) into
/// milliseconds; false when the text is no such duration.
bool parse_iso_duration_ms(const std::string& text, int64_t* ms);

// ---------------------------------------------------------------------------------------------- messages
// Shared by the consumer and the mock consumer (consumer.cpp).

/// An ASCII lower-case copy.
std::string lower(std::string s);
/// "[t-0, t-1]".
std::string partition_names(const std::vector<TopicPartition>& tps);
/// ILLEGAL_STATE: "No current assignment for partition <tp>".
Error* no_current_assignment(const TopicPartition& tp);
/// NO_OFFSET_FOR_PARTITION, with a ConsumerNoOffsetForPartition view of the partitions.
Error* no_offset_error(const std::vector<TopicPartition>& partitions);
/// ILLEGAL_STATE messages.
constexpr const char* k_closed = "This consumer has already been closed.";
constexpr const char* k_mutually_exclusive = "Subscription to topics, partitions and pattern are mutually exclusive";
/// Compiles a subscription pattern (ECMAScript) into regex; false, with ILLEGAL_ARGUMENT "Invalid regular
/// expression: <pattern>" in err, when it does not compile.
bool compile_pattern(const std::string& pattern, std::regex& regex, void** err);
/// The topics sorted, each once.
std::vector<std::string> sorted_unique(std::vector<std::string> topics);

// ---------------------------------------------------------------------------------------------- callback shapes

/// Callback shapes of NativeMethods.cs / CompletionThread.cs (all cdecl).
using consumer_notify_fn = void (*)(void* opaque);
using consumer_void_cb = void (*)(void* err /*owned by the receiver*/, void* opaque);
using consumer_ptr_cb = void (*)(void* value /*owned*/, void* err /*owned*/, void* opaque);
using consumer_optscalar_cb = void (*)(int8_t present, int64_t value, void* err /*owned*/, void* opaque);
using listener_fn = void (*)(void* self, void* partitions /*List of TopicPartition*, borrowed*/, int64_t callback_id);
using commit_fn = void (*)(void* self, void* offsets /*Map TP*->OAM*, borrowed, NULL on failure*/,
                           void* err /*borrowed, NULL = ok*/, int64_t callback_id);
using cgm_str_getter = const char* (*)(void* self);
using cgm_int_getter = int32_t (*)(void* self);

/// ConsumerRebalanceListenerNew: copied out by the subscribe that receives it.
struct RebalanceListener {
    void* self = nullptr;
    listener_fn revoked = nullptr, assigned = nullptr, lost = nullptr;
};

/// OffsetCommitCallbackNew: copied out by the commit that receives it.
struct OffsetCommitCallback {
    void* self = nullptr;
    commit_fn on_complete = nullptr;
};

// ---------------------------------------------------------------------------------------------- tokens, options

/// The static TimestampType tokens (TimestampType_createTime/logAppendTime/noTimestampType).
struct TimestampTypeToken {
    TimestampType type;
};
/// The static token of a type (never NULL).
const TimestampTypeToken* timestamp_type_token(TimestampType type);
/// TimestampType__enum: 1 CreateTime, 2 LogAppendTime, 0 otherwise (NULL included).
int32_t timestamp_type_enum(const void* token);

/// GroupMembershipOperation numbering.
enum class MembershipOp : int32_t { LeaveGroup = 0, RemainInGroup = 1, Default = 2 };
/// The static CloseOptions_leaveGroup/remainInGroup/default tokens.
struct MembershipOpToken {
    MembershipOp op;
};
struct CloseOptions {
    MembershipOp op = MembershipOp::Default;
    std::optional<int64_t> timeout_ms;   // nullopt = the default
};

struct OffsetAndTimestamp {
    int64_t offset = -1;
    int64_t timestamp = -1;
    int32_t leader_epoch = -1;   // -1 = none
};

/// ConsumerConfigNew: a copy of the char* -> char* map.
struct ConsumerConfig : StringConfig {};

// ---------------------------------------------------------------------------------------------- records

/// One record (of a poll batch, or a mock record). ConsumerRecord_key/value return key_ptr/value_ptr unchanged:
/// for a record read from the log they point at key_view/value_view (bind_bytes), for a mock record they are the
/// opaque slot ids the managed side gave (never dereferenced).
struct ConsumerRecord {
    std::string topic;
    int32_t partition = -1;
    int64_t offset = -1;
    int64_t timestamp = -1;
    const TimestampTypeToken* timestamp_type = nullptr;   // NULL = none
    void* key_ptr = nullptr;
    void* value_ptr = nullptr;
    Bytes key, value;                                     // a log record's own bytes
    KafkaBytes key_view{nullptr, 0}, value_view{nullptr, 0};
    std::optional<RecordHeaders> headers;                 // ConsumerRecord_headers: &*headers, or NULL
    int32_t serialized_key_size = -1;
    int32_t serialized_value_size = -1;
    int32_t leader_epoch = -1;                            // <0 = none
    int16_t delivery_count = -1;                          // <0 = none

    /// Points key_ptr/value_ptr at views of key/value (NULL for null bytes). Call once the record has its
    /// final address (records are held by unique_ptr).
    void bind_bytes();
};

/// A poll batch (ConsumerRecords_*). Independent of the consumer: it may be destroyed after it, on any thread.
struct ConsumerRecords {
    /// Partitions in delivery order, each with its records.
    std::vector<std::pair<TopicPartition, std::vector<std::unique_ptr<ConsumerRecord>>>> partitions;
    /// The next offset per partition (what a commit stores).
    std::vector<std::pair<TopicPartition, OffsetAndMetadata>> next_offsets;

    int32_t count() const;
    /// The records of tp (added at the end when absent).
    std::vector<std::unique_ptr<ConsumerRecord>>& of(const TopicPartition& tp);
    bool empty() const { return partitions.empty() && next_offsets.empty(); }
};

/// Everything ListTopics returns.
using TopicPartitionInfos = std::vector<std::pair<std::string, std::vector<PartitionInfo>>>;

// ---------------------------------------------------------------------------------------------- consumer view

/// The consumer view. Operations report failures in `err` (set_error); the ones returning containers return
/// C++ values that the exports turn into owned lists/maps. User callbacks (listener and commit callbacks) run on
/// the thread inside poll / close / executeCallbacks (or the mock's rebalance), with no native lock held, through
/// run_listener / post_commit_completion; their outcomes arrive through set_callback_result.
/// Owners call shutdown() in their destroy, so that no notify or callback runs after it.
class Consumer {
public:
    Consumer() : queue(std::make_shared<CallbackQueue>()) {}
    virtual ~Consumer() = default;
    Consumer(const Consumer&) = delete;
    Consumer& operator=(const Consumer&) = delete;

    /// Commit completions and the `...Cb` completions; drained by run_queued (executeCallbacks, poll, close).
    const std::shared_ptr<CallbackQueue> queue;

    // ---- callbacks (call with no lock held)
    /// Calls fn(self, partitions, id) on this thread and waits for the outcome reported for id through
    /// set_callback_result (a synchronous listener reports before it returns, an asynchronous one later from
    /// another thread). Returns the reported error (owned) or NULL. A NULL fn runs nothing.
    Error* run_listener(listener_fn fn, void* self, const std::vector<TopicPartition>& partitions);
    /// Queues one commit completion: at the next drain cb.on_complete(self, offsets or NULL on failure, e, id)
    /// runs and its outcome is awaited; a failure is kept for the draining call (run_queued). e is owned.
    void post_commit_completion(const OffsetCommitCallback& cb,
                                std::vector<std::pair<TopicPartition, OffsetAndMetadata>> offsets, Error* e);
    /// Posts a `...Cb` completion (the err and value handed over are owned by the posted call).
    void post_void(consumer_void_cb cb, Error* e, void* opaque);
    void post_ptr(consumer_ptr_cb cb, void* value, Deleter value_del, Error* e, void* opaque);
    void post_optscalar(consumer_optscalar_cb cb, bool present, int64_t value, Error* e, void* opaque);
    /// Runs everything queued on this thread; a callback's failure (the first) goes to err. Returns the count.
    int32_t run_queued(void** err);
    /// Records the outcome of callback callback_id (e owned, NULL = ok).
    void set_callback_result(int64_t callback_id, Error* e);
    void set_notify(consumer_notify_fn fn, void* opaque);
    /// True once set_notify installed a hook (pump mode: only executeCallbacks drains).
    bool has_notify() const { return notify_set_.load(); }
    /// Drops queued callbacks and stops notifying (from the owner's destroy).
    void shutdown() { queue->shutdown(); }

    // ---- wakeup
    /// Makes the current or next wakeable call fail once with WAKEUP; then on_wakeup().
    void wakeup();
    /// True, with a WAKEUP error in err, when a wakeup was pending (it is consumed).
    bool take_wakeup(void** err);
    /// Drops a pending wakeup without failing any call.
    void drop_wakeup() { wakeup_ = false; }
    /// Called after wakeup() set the flag (any thread, no lock held): wake a waiting call.
    virtual void on_wakeup() {}

    // ---- operations (timeouts: nullopt = the call's default)
    virtual void subscribe_topics(const std::vector<std::string>& topics, const RebalanceListener* listener,
                                  void** err) = 0;
    virtual void subscribe_pattern(const std::string& pattern, const RebalanceListener* listener, void** err) = 0;
    virtual void unsubscribe(void** err) = 0;
    virtual std::vector<std::string> subscription(void** err) = 0;
    virtual void assign(const std::vector<TopicPartition>& partitions, void** err) = 0;
    virtual std::vector<TopicPartition> assignment(void** err) = 0;
    virtual void pause(const std::vector<TopicPartition>& partitions, void** err) = 0;
    virtual void resume(const std::vector<TopicPartition>& partitions, void** err) = 0;
    virtual std::vector<TopicPartition> paused(void** err) = 0;
    /// leader_epoch -1 = none.
    virtual void seek(const TopicPartition& tp, int64_t offset, int32_t leader_epoch, void** err) = 0;
    virtual void seek_to_beginning(const std::vector<TopicPartition>& partitions, void** err) = 0;
    virtual void seek_to_end(const std::vector<TopicPartition>& partitions, void** err) = 0;
    virtual int64_t position(const TopicPartition& tp, std::optional<int64_t> timeout_ms, void** err) = 0;
    /// Returns whether the lag is known (then stored in *lag).
    virtual bool current_lag(const TopicPartition& tp, int64_t* lag, void** err) = 0;
    /// An owned batch, or NULL for none.
    virtual ConsumerRecords* poll(int64_t timeout_ms, void** err) = 0;
    /// offsets NULL = the current positions of the assignment.
    virtual void commit_sync(const std::vector<std::pair<TopicPartition, OffsetAndMetadata>>* offsets,
                             std::optional<int64_t> timeout_ms, void** err) = 0;
    /// offsets NULL = the current positions; cb NULL = no completion. On an error returned here the callback
    /// never runs.
    virtual void commit_async(const std::vector<std::pair<TopicPartition, OffsetAndMetadata>>* offsets,
                              const OffsetCommitCallback* cb, void** err) = 0;
    /// Only the partitions with a committed offset.
    virtual std::vector<std::pair<TopicPartition, OffsetAndMetadata>> committed(
        const std::vector<TopicPartition>& partitions, std::optional<int64_t> timeout_ms, void** err) = 0;
    virtual std::vector<std::pair<TopicPartition, int64_t>> beginning_offsets(
        const std::vector<TopicPartition>& partitions, std::optional<int64_t> timeout_ms, void** err) = 0;
    virtual std::vector<std::pair<TopicPartition, int64_t>> end_offsets(
        const std::vector<TopicPartition>& partitions, std::optional<int64_t> timeout_ms, void** err) = 0;
    /// nullopt value = no such record.
    virtual std::vector<std::pair<TopicPartition, std::optional<OffsetAndTimestamp>>> offsets_for_times(
        const std::vector<std::pair<TopicPartition, int64_t>>& timestamps, std::optional<int64_t> timeout_ms,
        void** err) = 0;
    virtual std::vector<PartitionInfo> partitions_for(const std::string& topic, std::optional<int64_t> timeout_ms,
                                                      void** err) = 0;
    virtual TopicPartitionInfos list_topics(std::optional<int64_t> timeout_ms, void** err) = 0;
    virtual ConsumerGroupMetadata group_metadata(void** err) = 0;
    virtual MetricsView* metrics(void** err) = 0;
    /// reason NULL = none.
    virtual void enforce_rebalance(const std::string* reason, void** err) = 0;
    virtual void close(const CloseOptions& options, void** err) = 0;

protected:
    /// Keeps e as first when first is NULL, else frees it.
    static void keep_first(Error*& first, Error* e);
    /// Runs the queued callbacks; true (err set) when one failed.
    bool drain_failed(void** err);

private:
    std::mutex results_mutex_;
    std::condition_variable results_changed_;
    struct Outcome {
        bool done = false;
        Error* error = nullptr;
    };
    std::map<int64_t, Outcome> results_;
    std::atomic<int64_t> next_callback_id_{1};
    std::atomic<bool> wakeup_{false};
    std::atomic<bool> notify_set_{false};
    std::mutex kept_mutex_;
    Error* kept_failure_ = nullptr;   // a drained callback's failure, for run_queued

    int64_t begin_callback();
    Error* await_callback(int64_t id);
    void keep_failure(Error* e);
};

/// Hands a `...Cb` result over through the consumer's queue (or inline when there is no consumer).
void finish_void(Consumer* k, void* e, consumer_void_cb cb, void* opaque);

/// The reentrancy handle (ConsumerGetHandle): forwards to the consumer; destroying it never touches the
/// consumer (it may outlive it).
struct ConsumerHandle {
    Consumer* consumer;
};

}  // namespace kc
