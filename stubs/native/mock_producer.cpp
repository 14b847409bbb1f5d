// Stand-in for the native client core `confluent_kafka`, written for this project: the mock producer
// (kafka_producer_MockProducer_* exports). It keeps its own state (no cluster): a history of the records sent,
// the records still pending, scripted errors and transaction flags. All of its state is in the process.
//
// Its producer view is a kc::Producer like KafkaProducer's, so every kafka_producer_Producer_* export works on
// it. Completed sends report through the producer's callback queue (run by ProducerExecuteCallbacks), never
// inline in CompleteNext/ErrorNext. Flush, commit, abort and close complete the pending records first and then,
// in their `..._cb` forms, wait until every delivery callback was answered through ProducerSetCallbackResult;
// the blocking forms (called by managed code from inside the drain) do not wait.
#include "producer.h"

#include <algorithm>
#include <chrono>
#include <thread>

namespace kc {

namespace {

const char* const kMockClosedMessage = "MockProducer is already closed.";
const char* const kMockFencedMessage = "MockProducer is fenced.";

/// The operations a stored error can be scripted for (MockProducerSet<Op>Error).
enum Op { OpSend, OpFlush, OpPartitionsFor, OpInit, OpBegin, OpSendOffsets, OpCommit, OpAbort, OpCount };

using OffsetList = std::vector<std::pair<TopicPartition, OffsetAndMetadata>>;
/// Group id -> offsets, in the order the groups first appeared.
using GroupOffsets = std::vector<std::pair<std::string, OffsetList>>;

/// A sent record that has not been completed yet.
struct MockPending {
    int64_t seq = 0;                 // also the delivery callback id
    ProducerRecordData data;
    std::shared_ptr<DeliveryCallback> cb;
    std::shared_ptr<Future> future;
};

/// Owned map char* -> map(TopicPartition -> OffsetAndMetadata) (MapDestroy frees the nested maps).
Map* new_group_offsets_map(const GroupOffsets& offsets)
{
    Map* map = new Map(free_cstr, delete_as<Map>);
    for (const auto& group : offsets) map->entries.emplace_back(dup_cstr(group.first.c_str()), new_offset_map(group.second));
    return map;
}

class MockProducer final : public Producer {
public:
    explicit MockProducer(bool auto_complete) : auto_complete_(auto_complete) {}
    ~MockProducer() override;

    void* send(ProducerRecordData record, std::shared_ptr<DeliveryCallback> cb, void** err) override;
    void set_callback_result(int64_t callback_id, Error* result_err, void** err) override;
    void flush(void** err) override;
    void flush_cb(void_cb cb, void* opaque) override;
    List* partitions_for(const std::string& topic, void** err) override;
    MetricsView* metrics(void** err) override;
    void close_cb(std::optional<int64_t> timeout_ms, void_cb cb, void* opaque) override;

    void init_transactions(void** err) override;
    void begin_transaction(void** err) override;
    void send_offsets_to_transaction(const OffsetList& offsets, const ConsumerGroupMetadata* group, void** err) override;
    void commit_transaction(void** err) override;
    void abort_transaction(void** err) override;
    void commit_transaction_cb(void_cb cb, void* opaque) override;
    void abort_transaction_cb(void_cb cb, void* opaque) override;

    // ---- scripting and inspection
    /// Completes the oldest pending record, failing it with e when e is set (e owned); false if none.
    bool complete_next(Error* e);
    List* history();
    void clear();
    bool closed();
    bool flushed();
    /// Stores e (owned; NULL clears) for op, freeing the previous one.
    void set_stored_error(Op op, Error* e);
    void fence();
    bool flag(const bool MockProducer::*member);
    int64_t commit_count();
    List* consumer_group_offsets_history();
    Map* uncommitted_offsets();

    bool transaction_initialized_ = false;
    bool transaction_in_flight_ = false;
    bool transaction_committed_ = false;
    bool transaction_aborted_ = false;
    bool sent_offsets_ = false;

private:
    /// Settles the record's future and queues its delivery callback; e (owned) fails it.
    void complete(MockPending& p, Error* e);
    /// Completes every pending record, oldest first; returns the last record sent by then.
    int64_t complete_pending();
    /// A copy of the error stored for op, or NULL.
    Error* stored_error_locked(Op op) const { return copy_error(errors_[op].get()); }
    /// The stored error, then fencing, then the state the call needs (NULL when the call may go on).
    Error* transaction_error(Op op, bool need_init, bool need_transaction);
    /// Ends the open transaction (after its records were completed).
    Error* end_transaction(bool commit);
    void end_transaction_cb(bool commit, void_cb cb, void* opaque);
    /// commit_transaction / abort_transaction: completes the pending records, then ends the transaction.
    void end_transaction_blocking(bool commit, void** err);
    /// Registers a waiter for the records sent up to `upto`; fires it at once if they are all answered.
    void when_answered(int64_t upto, int64_t deadline, std::function<void(bool)> fire);
    std::vector<std::pair<Waiter, bool>> take_ready_waiters_locked(int64_t now)
    {
        return take_ready_waiters(waiters_, unanswered_, now);
    }
    void run_timer();

    const bool auto_complete_;
    std::mutex mu_;                           // guards everything below
    std::condition_variable timer_wake_;
    std::deque<MockPending> pending_;
    std::vector<ProducerRecordData> history_;
    int64_t last_seq_ = 0;
    std::set<int64_t> unanswered_;            // sent, callback not answered yet
    std::vector<Waiter> waiters_;
    std::map<TopicPartition, int64_t> next_offset_;
    std::unique_ptr<Error> errors_[OpCount];
    bool closed_ = false;
    bool fenced_ = false;
    int64_t commit_count_ = 0;
    GroupOffsets uncommitted_;
    std::vector<GroupOffsets> offsets_history_;
    bool stop_ = false;
    std::thread timer_;                       // started by the first waiter with a deadline
};

MockProducer::~MockProducer()
{
    {
        std::lock_guard<std::mutex> lock(mu_);
        stop_ = true;
        waiters_.clear();
        timer_wake_.notify_all();
    }
    if (timer_.joinable()) timer_.join();
    queue->shutdown();
}

void* MockProducer::send(ProducerRecordData record, std::shared_ptr<DeliveryCallback> cb, void** err)
{
    MockPending p;
    {
        std::lock_guard<std::mutex> lock(mu_);
        if (closed_)
        {
            kc::fail(err, code::ILLEGAL_STATE, kMockClosedMessage);
            return nullptr;
        }
        if (errors_[OpSend])
        {
            set_error(err, stored_error_locked(OpSend));
            return nullptr;
        }
        if (record.timestamp < 0) record.timestamp = now_ms();
        history_.push_back(record);
        p.seq = ++last_seq_;
        p.data = std::move(record);
        p.cb = std::move(cb);
        p.future = new_future(queue);
        unanswered_.insert(p.seq);
        if (!auto_complete_)
        {
            pending_.push_back(p);
            return future_handle(p.future);
        }
    }
    complete(p, nullptr);
    return future_handle(p.future);
}

void MockProducer::complete(MockPending& p, Error* e)
{
    RecordMetadata md = base_metadata(p.data.topic, p.data.partition >= 0 ? p.data.partition : 0, p.data);
    {
        std::lock_guard<std::mutex> lock(mu_);
        if (!e)
        {
            md.offset = next_offset_[TopicPartition{md.topic, md.partition}]++;
            md.timestamp = p.data.timestamp;
        }
        if (!p.cb || !p.cb->fn) unanswered_.erase(p.seq);
    }
    if (e) p.future->settle_error(copy_error(e));
    else p.future->settle_value(new RecordMetadata(md), delete_as<RecordMetadata>);
    post_delivery(p.cb, std::move(md), e, p.seq);
}

bool MockProducer::complete_next(Error* e)
{
    MockPending p;
    bool none;
    {
        std::lock_guard<std::mutex> lock(mu_);
        none = pending_.empty();
        if (!none)
        {
            p = std::move(pending_.front());
            pending_.pop_front();
        }
    }
    if (none)
    {
        delete e;   // outside the lock: a managed exception's release may run
        return false;
    }
    complete(p, e);
    return true;
}

int64_t MockProducer::complete_pending()
{
    std::deque<MockPending> taken;
    int64_t upto;
    {
        std::lock_guard<std::mutex> lock(mu_);
        taken.swap(pending_);
        upto = last_seq_;
    }
    for (MockPending& p : taken) complete(p, nullptr);
    return upto;
}

void MockProducer::set_callback_result(int64_t callback_id, Error* result_err, void** err)
{
    answer_callback(mu_, unanswered_, waiters_, callback_id, result_err, err);
}

void MockProducer::when_answered(int64_t upto, int64_t deadline, std::function<void(bool)> fire)
{
    std::vector<std::pair<Waiter, bool>> ready;
    {
        std::lock_guard<std::mutex> lock(mu_);
        waiters_.push_back(Waiter{upto, deadline, std::move(fire)});
        ready = take_ready_waiters_locked(steady_ms());
        if (deadline >= 0 && !waiters_.empty())
        {
            if (!timer_.joinable()) timer_ = std::thread([this] { run_timer(); });
            timer_wake_.notify_all();
        }
    }
    fire_all(ready);
}

void MockProducer::run_timer()
{
    std::unique_lock<std::mutex> lock(mu_);
    while (!stop_)
    {
        auto ready = take_ready_waiters_locked(steady_ms());
        if (!ready.empty())
        {
            lock.unlock();
            fire_all(ready);
            lock.lock();
            continue;
        }
        wait_for_deadlines(timer_wake_, lock, waiters_);
    }
}

void MockProducer::flush(void** err)
{
    {
        std::lock_guard<std::mutex> lock(mu_);
        if (errors_[OpFlush])
        {
            set_error(err, stored_error_locked(OpFlush));
            return;
        }
    }
    complete_pending();
}

void MockProducer::flush_cb(void_cb cb, void* opaque)
{
    Error* e = nullptr;
    {
        std::lock_guard<std::mutex> lock(mu_);
        e = stored_error_locked(OpFlush);
    }
    if (e)
    {
        post_void(cb, e, opaque);
        return;
    }
    int64_t upto = complete_pending();
    when_answered(upto, -1, [this, cb, opaque](bool) { post_void(cb, nullptr, opaque); });
}

List* MockProducer::partitions_for(const std::string&, void** err)
{
    // The mock has no cluster: no topic has partitions it knows of.
    std::lock_guard<std::mutex> lock(mu_);
    if (errors_[OpPartitionsFor])
    {
        set_error(err, stored_error_locked(OpPartitionsFor));
        return nullptr;
    }
    return new List(delete_as<PartitionInfo>);
}

MetricsView* MockProducer::metrics(void**) { return new MetricsView(); }

void MockProducer::close_cb(std::optional<int64_t> timeout_ms, void_cb cb, void* opaque)
{
    bool again;
    {
        std::lock_guard<std::mutex> lock(mu_);
        again = closed_;
        closed_ = true;
    }
    if (again)
    {
        post_void(cb, nullptr, opaque);   // with no lock held
        return;
    }
    if (timeout_ms && *timeout_ms <= 0)
    {
        // Not waiting: the records still pending fail through their callbacks.
        std::deque<MockPending> leftovers;
        {
            std::lock_guard<std::mutex> lock(mu_);
            leftovers.swap(pending_);
        }
        for (MockPending& p : leftovers)
            complete(p, make_error(code::GENERIC, "The producer was closed before the record could be sent"));
        post_void(cb, nullptr, opaque);
        return;
    }
    int64_t upto = complete_pending();
    int64_t deadline = timeout_ms ? steady_ms() + *timeout_ms : -1;
    when_answered(upto, deadline, [this, cb, opaque](bool) { post_void(cb, nullptr, opaque); });
}

List* MockProducer::history()
{
    std::lock_guard<std::mutex> lock(mu_);
    List* list = new List(delete_as<ProducerRecord>);
    for (const ProducerRecordData& r : history_) list->items.push_back(new ProducerRecord{r});
    return list;
}

void MockProducer::clear()
{
    std::deque<MockPending> dropped;
    std::vector<std::pair<Waiter, bool>> ready;
    {
        std::lock_guard<std::mutex> lock(mu_);
        history_.clear();
        dropped.swap(pending_);
        for (const MockPending& p : dropped) unanswered_.erase(p.seq);
        uncommitted_.clear();
        offsets_history_.clear();
        sent_offsets_ = false;
        ready = take_ready_waiters_locked(steady_ms());
    }
    fire_all(ready);
}

bool MockProducer::closed()
{
    std::lock_guard<std::mutex> lock(mu_);
    return closed_;
}

bool MockProducer::flushed()
{
    std::lock_guard<std::mutex> lock(mu_);
    return pending_.empty();
}

void MockProducer::set_stored_error(Op op, Error* e)
{
    std::unique_ptr<Error> previous(e);
    std::lock_guard<std::mutex> lock(mu_);
    errors_[op].swap(previous);
}

void MockProducer::fence()
{
    std::lock_guard<std::mutex> lock(mu_);
    fenced_ = true;
}

bool MockProducer::flag(const bool MockProducer::*member)
{
    std::lock_guard<std::mutex> lock(mu_);
    return this->*member;
}

int64_t MockProducer::commit_count()
{
    std::lock_guard<std::mutex> lock(mu_);
    return commit_count_;
}

List* MockProducer::consumer_group_offsets_history()
{
    std::lock_guard<std::mutex> lock(mu_);
    List* list = new List(delete_as<Map>);
    for (const GroupOffsets& offsets : offsets_history_) list->items.push_back(new_group_offsets_map(offsets));
    return list;
}

Map* MockProducer::uncommitted_offsets()
{
    std::lock_guard<std::mutex> lock(mu_);
    return new_group_offsets_map(uncommitted_);
}

// ---- transactions

Error* MockProducer::transaction_error(Op op, bool need_init, bool need_transaction)
{
    std::lock_guard<std::mutex> lock(mu_);
    if (errors_[op]) return stored_error_locked(op);
    if (fenced_) return make_error(code::PRODUCER_FENCED, kMockFencedMessage);
    if (need_init && !transaction_initialized_)
        return make_error(code::ILLEGAL_STATE, "MockProducer hasn't been initialized for transactions.");
    if (need_transaction && !transaction_in_flight_)
        return make_error(code::ILLEGAL_STATE, "MockProducer has no transaction in progress.");
    return nullptr;
}

void MockProducer::init_transactions(void** err)
{
    if (Error* e = transaction_error(OpInit, false, false))
    {
        set_error(err, e);
        return;
    }
    std::lock_guard<std::mutex> lock(mu_);
    if (transaction_initialized_)
    {
        kc::fail(err, code::ILLEGAL_STATE, "MockProducer has already been initialized for transactions.");
        return;
    }
    transaction_initialized_ = true;
}

void MockProducer::begin_transaction(void** err)
{
    if (Error* e = transaction_error(OpBegin, true, false))
    {
        set_error(err, e);
        return;
    }
    std::lock_guard<std::mutex> lock(mu_);
    if (transaction_in_flight_)
    {
        kc::fail(err, code::ILLEGAL_STATE, "A transaction is already in progress");
        return;
    }
    transaction_in_flight_ = true;
    transaction_committed_ = false;
    transaction_aborted_ = false;
    sent_offsets_ = false;
}

void MockProducer::send_offsets_to_transaction(const OffsetList& offsets, const ConsumerGroupMetadata* group,
                                               void** err)
{
    if (Error* e = transaction_error(OpSendOffsets, true, true))
    {
        set_error(err, e);
        return;
    }
    if (!group)
    {
        kc::fail(err, code::ILLEGAL_ARGUMENT, "The consumer group metadata must not be null");
        return;
    }
    if (offsets.empty()) return;
    std::lock_guard<std::mutex> lock(mu_);
    auto it = uncommitted_.begin();
    while (it != uncommitted_.end() && it->first != group->group_id) ++it;
    if (it == uncommitted_.end()) it = uncommitted_.insert(it, {group->group_id, OffsetList()});
    for (const auto& entry : offsets)
    {
        auto same = it->second.begin();
        while (same != it->second.end() && !(same->first == entry.first)) ++same;
        if (same == it->second.end()) it->second.push_back(entry);
        else same->second = entry.second;
    }
    sent_offsets_ = true;
}

Error* MockProducer::end_transaction(bool commit)
{
    std::lock_guard<std::mutex> lock(mu_);
    if (fenced_) return make_error(code::PRODUCER_FENCED, kMockFencedMessage);
    if (!transaction_in_flight_) return make_error(code::ILLEGAL_STATE, "MockProducer has no transaction in progress.");
    if (commit)
    {
        if (!uncommitted_.empty()) offsets_history_.push_back(uncommitted_);
        ++commit_count_;
    }
    uncommitted_.clear();
    transaction_in_flight_ = false;
    transaction_committed_ = commit;
    transaction_aborted_ = !commit;
    return nullptr;
}

void MockProducer::end_transaction_blocking(bool commit, void** err)
{
    if (Error* e = transaction_error(commit ? OpCommit : OpAbort, true, true))
    {
        set_error(err, e);
        return;
    }
    complete_pending();
    if (Error* e = end_transaction(commit)) set_error(err, e);
}

void MockProducer::commit_transaction(void** err) { end_transaction_blocking(true, err); }

void MockProducer::abort_transaction(void** err) { end_transaction_blocking(false, err); }

void MockProducer::end_transaction_cb(bool commit, void_cb cb, void* opaque)
{
    if (Error* e = transaction_error(commit ? OpCommit : OpAbort, true, true))
    {
        post_void(cb, e, opaque);
        return;
    }
    int64_t upto = complete_pending();
    when_answered(upto, -1, [this, commit, cb, opaque](bool) { post_void(cb, end_transaction(commit), opaque); });
}

void MockProducer::commit_transaction_cb(void_cb cb, void* opaque) { end_transaction_cb(true, cb, opaque); }

void MockProducer::abort_transaction_cb(void_cb cb, void* opaque) { end_transaction_cb(false, cb, opaque); }

}  // namespace

}  // namespace kc

// ================================================================================================ exports

using namespace kc;

namespace {

MockProducer* mock_of(void* mock, void** err) { return need<MockProducer>(mock, err, "mock producer"); }

int8_t mock_flag(void* mock, const bool MockProducer::*member, void** err)
{
    MockProducer* m = mock_of(mock, err);
    return m && m->flag(member) ? 1 : 0;
}

void set_mock_error(void* mock, Op op, void* error, void** err)
{
    if (MockProducer* m = mock_of(mock, err)) m->set_stored_error(op, static_cast<Error*>(error));
    else delete static_cast<Error*>(error);
}

}  // namespace

KAFKA_EXPORT void* kafka_producer_MockProducer_withAutoComplete_err(int8_t autoComplete, void**)
{
    return new MockProducer(autoComplete != 0);
}

KAFKA_EXPORT void* kafka_producer_MockProducer_asProducer_err(void* mock, void** err)
{
    MockProducer* m = mock_of(mock, err);
    return m ? static_cast<Producer*>(m) : nullptr;
}

KAFKA_EXPORT void kafka_producer_MockProducer_destroy_err(void* mock, void**)
{
    delete static_cast<MockProducer*>(mock);
}

KAFKA_EXPORT int8_t kafka_producer_MockProducer_completeNext_err(void* mock, void** err)
{
    MockProducer* m = mock_of(mock, err);
    return m && m->complete_next(nullptr) ? 1 : 0;
}

KAFKA_EXPORT int8_t kafka_producer_MockProducer_errorNext_err(void* mock, void* error, void** err)
{
    MockProducer* m = mock_of(mock, err);
    if (!m)
    {
        delete static_cast<Error*>(error);
        return 0;
    }
    return m->complete_next(static_cast<Error*>(error)) ? 1 : 0;
}

KAFKA_EXPORT void* kafka_producer_MockProducer_history_err(void* mock, void** err)
{
    MockProducer* m = mock_of(mock, err);
    return m ? m->history() : nullptr;
}

KAFKA_EXPORT void kafka_producer_MockProducer_clear_err(void* mock, void** err)
{
    if (MockProducer* m = mock_of(mock, err)) m->clear();
}

KAFKA_EXPORT int8_t kafka_producer_MockProducer_closed_err(void* mock, void** err)
{
    MockProducer* m = mock_of(mock, err);
    return m && m->closed() ? 1 : 0;
}

KAFKA_EXPORT int8_t kafka_producer_MockProducer_flushed_err(void* mock, void** err)
{
    MockProducer* m = mock_of(mock, err);
    return m && m->flushed() ? 1 : 0;
}

#define KC_MOCK_ERROR_EXPORT(name, op)                                                                       \
    KAFKA_EXPORT void kafka_producer_MockProducer_set##name##Error_err(void* mock, void* error, void** err) \
    {                                                                                                        \
        set_mock_error(mock, op, error, err);                                                                \
    }
KC_MOCK_ERROR_EXPORT(Send, OpSend)
KC_MOCK_ERROR_EXPORT(Flush, OpFlush)
KC_MOCK_ERROR_EXPORT(PartitionsFor, OpPartitionsFor)
KC_MOCK_ERROR_EXPORT(InitTransaction, OpInit)
KC_MOCK_ERROR_EXPORT(BeginTransaction, OpBegin)
KC_MOCK_ERROR_EXPORT(SendOffsetsToTransaction, OpSendOffsets)
KC_MOCK_ERROR_EXPORT(CommitTransaction, OpCommit)
KC_MOCK_ERROR_EXPORT(AbortTransaction, OpAbort)
#undef KC_MOCK_ERROR_EXPORT

KAFKA_EXPORT void kafka_producer_MockProducer_fenceProducer_err(void* mock, void** err)
{
    if (MockProducer* m = mock_of(mock, err)) m->fence();
}

KAFKA_EXPORT int8_t kafka_producer_MockProducer_transactionInitialized_err(void* mock, void** err)
{
    return mock_flag(mock, &MockProducer::transaction_initialized_, err);
}

KAFKA_EXPORT int8_t kafka_producer_MockProducer_transactionInFlight_err(void* mock, void** err)
{
    return mock_flag(mock, &MockProducer::transaction_in_flight_, err);
}

KAFKA_EXPORT int8_t kafka_producer_MockProducer_transactionCommitted_err(void* mock, void** err)
{
    return mock_flag(mock, &MockProducer::transaction_committed_, err);
}

KAFKA_EXPORT int8_t kafka_producer_MockProducer_transactionAborted_err(void* mock, void** err)
{
    return mock_flag(mock, &MockProducer::transaction_aborted_, err);
}

KAFKA_EXPORT int8_t kafka_producer_MockProducer_sentOffsets_err(void* mock, void** err)
{
    return mock_flag(mock, &MockProducer::sent_offsets_, err);
}

KAFKA_EXPORT int64_t kafka_producer_MockProducer_commitCount_err(void* mock, void** err)
{
    MockProducer* m = mock_of(mock, err);
    return m ? m->commit_count() : 0;
}

KAFKA_EXPORT void* kafka_producer_MockProducer_consumerGroupOffsetsHistory_err(void* mock, void** err)
{
    MockProducer* m = mock_of(mock, err);
    return m ? m->consumer_group_offsets_history() : nullptr;
}

KAFKA_EXPORT void* kafka_producer_MockProducer_uncommittedOffsets_err(void* mock, void** err)
{
    MockProducer* m = mock_of(mock, err);
    return m ? m->uncommitted_offsets() : nullptr;
}
