// Stand-in for the native client core `confluent_kafka`, written for this project: the producer side's shared
// types. Every kafka_producer_Producer_* export (producer.cpp) receives a producer view, which is a `Producer*`
// and calls its virtual operations; KafkaProducer (producer.cpp) and the mock producer implement them. All of
// its state is in the process.
#pragma once

#include "cluster.h"

namespace kc {

/// Callback shapes of NativeMethods.cs (all cdecl).
using notify_fn = void (*)(void* opaque);
using void_cb = void (*)(void* err /*owned by the receiver*/, void* opaque);
using list_cb = void (*)(void* list /*owned*/, void* err /*owned*/, void* opaque);
using send_cb = void (*)(void* future /*owned*/, void* err /*owned*/, void* opaque);
using delivery_fn = void (*)(void* self, void* metadata /*borrowed*/, void* err /*borrowed*/, int64_t callback_id);

/// ProducerConfigNew: a copy of the char* -> char* map.
struct ProducerConfig : StringConfig {};

/// What a record to send carries; the builder, the options and the record each hold their own copy.
struct ProducerRecordData {
    std::string topic;
    int32_t partition = -1;          // -1 = choose
    int64_t timestamp = -1;          // -1 = now (CreateTime)
    Bytes key, value;
    std::vector<Header> headers;
};
struct ProducerRecordOptionsBuilder { ProducerRecordData data; };
struct ProducerRecordOptions { ProducerRecordData data; };
struct ProducerRecord { ProducerRecordData data; };

/// A delivered record's metadata (RecordMetadata* accessors); -1 where unknown.
struct RecordMetadata {
    std::string topic;
    int32_t partition = -1;
    int64_t offset = -1;
    int64_t timestamp = -1;
    int32_t serialized_key_size = -1;
    int32_t serialized_value_size = -1;
};
/// Metadata with the topic, partition and serialized sizes of a record filled in (no offset or timestamp yet).
RecordMetadata base_metadata(const std::string& topic, int32_t partition, const ProducerRecordData& record);

/// CallbackNew: the delivery callback object; the producer owns it once it is passed to a send.
struct DeliveryCallback {
    void* self = nullptr;
    delivery_fn fn = nullptr;
};

/// A flush, commit, abort or close waiting for its records: fires once every record sent up to `upto` was delivered
/// and its delivery callback answered, or at the deadline (KafkaProducer and the mock producer).
struct Waiter {
    int64_t upto = 0;
    int64_t deadline = -1;           // steady ms; -1 = none
    std::function<void(bool timed_out)> fire;
};
/// Takes out of `waiters` those that are ready at `now`, each with whether it timed out: all of its records are
/// answered when no id up to its `upto` is still in `unanswered`. Call with the owner's lock held.
std::vector<std::pair<Waiter, bool>> take_ready_waiters(std::vector<Waiter>& waiters,
                                                        const std::set<int64_t>& unanswered, int64_t now);
/// Fires them (call with no lock held).
void fire_all(std::vector<std::pair<Waiter, bool>>& ready);
/// Waits on cv (lock held) until notified, or at most until the earliest of wake_at and the waiters' deadlines
/// (-1 = none; with no deadline at all it waits until notified).
void wait_for_deadlines(std::condition_variable& cv, std::unique_lock<std::mutex>& lock,
                        const std::vector<Waiter>& waiters, int64_t wake_at = -1);
/// Producer::set_callback_result of both producers (mu guards unanswered and waiters): callback_id's answer
/// arrived; result_err is freed (the record's outcome stands); ILLEGAL_STATE if no such callback is waiting.
void answer_callback(std::mutex& mu, std::set<int64_t>& unanswered, std::vector<Waiter>& waiters,
                     int64_t callback_id, Error* result_err, void** err);

/// The producer view. Operations with a `void** err` report failures there (set_error); the `..._cb` forms
/// report exactly once through their callback, posted to `queue` (run by ProducerExecuteCallbacks). No lock may
/// be held while posting. After the owner's Destroy: queue->shutdown(), so nothing is called any more.
class Producer {
public:
    Producer() : queue(std::make_shared<CallbackQueue>()) {}
    virtual ~Producer() = default;
    Producer(const Producer&) = delete;
    Producer& operator=(const Producer&) = delete;

    const std::shared_ptr<CallbackQueue> queue;

    // ---- posting helpers: the errors/lists/futures passed in are owned by the posted call (and freed with it
    // if it is dropped at shutdown)
    void post_void(void_cb cb, Error* e, void* opaque);
    void post_list(list_cb cb, List* list, Error* e, void* opaque);
    void post_send(send_cb cb, void* future_handle, Error* e, void* opaque);
    /// Posts cb->fn(cb->self, &metadata, e (borrowed, may be NULL), callback_id); cb and e are freed after it
    /// ran. A NULL cb posts nothing.
    void post_delivery(std::shared_ptr<DeliveryCallback> cb, RecordMetadata metadata, Error* e, int64_t callback_id);

    // ---- operations
    /// Takes the record (copied by the caller) and the callback object (may be NULL). Returns a new future
    /// handle (settled with a RecordMetadata* at delivery) or NULL; on failure sets err (the callback object is
    /// then dropped and never called).
    virtual void* send(ProducerRecordData record, std::shared_ptr<DeliveryCallback> cb, void** err) = 0;
    /// The hand-over form: by default send(), then post_send(hand_over, future, error, opaque).
    virtual void send_with_hand_over(ProducerRecordData record, std::shared_ptr<DeliveryCallback> cb,
                                     send_cb hand_over, void* opaque);
    /// Delivery callback callback_id has finished; result_err (may be NULL) is owned from here on.
    virtual void set_callback_result(int64_t callback_id, Error* result_err, void** err) = 0;
    virtual void flush(void** err) = 0;
    virtual void flush_cb(void_cb cb, void* opaque) = 0;
    /// An owned list of new PartitionInfo (deleter delete_as<PartitionInfo>).
    virtual List* partitions_for(const std::string& topic, void** err) = 0;
    /// By default partitions_for(), then post_list.
    virtual void partitions_for_cb(const std::string& topic, list_cb cb, void* opaque);
    virtual MetricsView* metrics(void** err) = 0;
    /// timeout_ms: nullopt = no limit (ProducerCloseCb); 0 = don't wait.
    virtual void close_cb(std::optional<int64_t> timeout_ms, void_cb cb, void* opaque) = 0;

    virtual void init_transactions(void** err) = 0;
    virtual void begin_transaction(void** err) = 0;
    /// group is borrowed for the call (may be NULL).
    virtual void send_offsets_to_transaction(const std::vector<std::pair<TopicPartition, OffsetAndMetadata>>& offsets,
                                             const ConsumerGroupMetadata* group, void** err) = 0;
    virtual void commit_transaction(void** err) = 0;
    virtual void abort_transaction(void** err) = 0;
    /// By default the blocking form, then post_void with its error.
    virtual void init_transactions_cb(void_cb cb, void* opaque);
    virtual void begin_transaction_cb(void_cb cb, void* opaque);
    virtual void send_offsets_to_transaction_cb(const std::vector<std::pair<TopicPartition, OffsetAndMetadata>>& offsets,
                                                const ConsumerGroupMetadata* group, void_cb cb, void* opaque);
    virtual void commit_transaction_cb(void_cb cb, void* opaque) = 0;
    virtual void abort_transaction_cb(void_cb cb, void* opaque) = 0;
};

}  // namespace kc
