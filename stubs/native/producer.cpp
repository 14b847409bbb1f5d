// Stand-in for the native client core `confluent_kafka`, written for this project: the producer (KafkaProducer
// over the in-memory cluster of cluster.h) and the kafka_producer_* exports other than the mock producer's. All
// of its state is in the process.
//
// A KafkaProducer keeps sent records in an accumulator; its sender thread appends them to the cluster once they
// have lingered linger.ms (default 5), or at once when a flush, commit, abort or close asks for them, and then
// queues their delivery callbacks. Flush, commit, abort and close complete only when every record sent before
// them was delivered and its callback answered through ProducerSetCallbackResult.
#include "producer.h"

#include <algorithm>
#include <atomic>
#include <chrono>
#include <cstdlib>
#include <thread>

namespace kc {

// ---------------------------------------------------------------------------------------------- Producer base

namespace {

/// Owns a pointer until it is taken; frees it with del otherwise (a posted call dropped at shutdown).
struct Owned {
    void* p;
    Deleter del;
    Owned(void* p_, Deleter d) : p(p_), del(d) {}
    ~Owned() { if (p && del) del(p); }
    Owned(const Owned&) = delete;
    Owned& operator=(const Owned&) = delete;
    void* take()
    {
        void* t = p;
        p = nullptr;
        return t;
    }
};

std::shared_ptr<Owned> own(void* p, Deleter d) { return std::make_shared<Owned>(p, d); }

}  // namespace

void Producer::post_void(void_cb cb, Error* e, void* opaque)
{
    auto err = own(e, delete_as<Error>);
    queue->post([cb, err, opaque] { cb(err->take(), opaque); });
}

void Producer::post_list(list_cb cb, List* list, Error* e, void* opaque)
{
    auto value = own(list, delete_as<List>);
    auto err = own(e, delete_as<Error>);
    queue->post([cb, value, err, opaque] { cb(value->take(), err->take(), opaque); });
}

void Producer::post_send(send_cb cb, void* future_handle, Error* e, void* opaque)
{
    auto future = own(future_handle, delete_future_handle);
    auto err = own(e, delete_as<Error>);
    queue->post([cb, future, err, opaque] { cb(future->take(), err->take(), opaque); });
}

void Producer::post_delivery(std::shared_ptr<DeliveryCallback> cb, RecordMetadata metadata, Error* e,
                             int64_t callback_id)
{
    std::shared_ptr<Error> err(e);
    if (!cb || !cb->fn) return;
    auto md = std::make_shared<RecordMetadata>(std::move(metadata));
    queue->post([cb, md, err, callback_id] { cb->fn(cb->self, md.get(), err.get(), callback_id); });
}

void Producer::send_with_hand_over(ProducerRecordData record, std::shared_ptr<DeliveryCallback> cb, send_cb hand_over,
                                   void* opaque)
{
    Error* e = nullptr;
    void* future = send(std::move(record), std::move(cb), reinterpret_cast<void**>(&e));
    post_send(hand_over, future, e, opaque);
}

void Producer::partitions_for_cb(const std::string& topic, list_cb cb, void* opaque)
{
    Error* e = nullptr;
    List* list = partitions_for(topic, reinterpret_cast<void**>(&e));
    post_list(cb, list, e, opaque);
}

void Producer::init_transactions_cb(void_cb cb, void* opaque)
{
    Error* e = nullptr;
    init_transactions(reinterpret_cast<void**>(&e));
    post_void(cb, e, opaque);
}

void Producer::begin_transaction_cb(void_cb cb, void* opaque)
{
    Error* e = nullptr;
    begin_transaction(reinterpret_cast<void**>(&e));
    post_void(cb, e, opaque);
}

void Producer::send_offsets_to_transaction_cb(const std::vector<std::pair<TopicPartition, OffsetAndMetadata>>& offsets,
                                              const ConsumerGroupMetadata* group, void_cb cb, void* opaque)
{
    Error* e = nullptr;
    send_offsets_to_transaction(offsets, group, reinterpret_cast<void**>(&e));
    post_void(cb, e, opaque);
}

std::vector<std::pair<Waiter, bool>> take_ready_waiters(std::vector<Waiter>& waiters,
                                                        const std::set<int64_t>& unanswered, int64_t now)
{
    std::vector<std::pair<Waiter, bool>> ready;
    for (auto it = waiters.begin(); it != waiters.end();)
    {
        bool answered = unanswered.empty() || *unanswered.begin() > it->upto;
        if (answered || (it->deadline >= 0 && now >= it->deadline))
        {
            ready.emplace_back(std::move(*it), !answered);
            it = waiters.erase(it);
        }
        else
        {
            ++it;
        }
    }
    return ready;
}

void fire_all(std::vector<std::pair<Waiter, bool>>& ready)
{
    for (auto& entry : ready) entry.first.fire(entry.second);
}

void wait_for_deadlines(std::condition_variable& cv, std::unique_lock<std::mutex>& lock,
                        const std::vector<Waiter>& waiters, int64_t wake_at)
{
    for (const auto& w : waiters)
        if (w.deadline >= 0 && (wake_at < 0 || w.deadline < wake_at)) wake_at = w.deadline;
    if (wake_at < 0) cv.wait(lock);
    else cv.wait_for(lock, std::chrono::milliseconds(std::max<int64_t>(0, wake_at - steady_ms())));
}

void answer_callback(std::mutex& mu, std::set<int64_t>& unanswered, std::vector<Waiter>& waiters,
                     int64_t callback_id, Error* result_err, void** err)
{
    // A callback's own failure is the callback's business; the record's outcome stands.
    delete result_err;
    std::vector<std::pair<Waiter, bool>> ready;
    {
        std::lock_guard<std::mutex> lock(mu);
        if (unanswered.erase(callback_id) == 0)
        {
            kc::fail(err, code::ILLEGAL_STATE,
                     "No delivery callback " + std::to_string(callback_id) + " is waiting for its result");
            return;
        }
        ready = take_ready_waiters(waiters, unanswered, steady_ms());
    }
    fire_all(ready);
}

RecordMetadata base_metadata(const std::string& topic, int32_t partition, const ProducerRecordData& record)
{
    RecordMetadata md;
    md.topic = topic;
    md.partition = partition;
    md.serialized_key_size = size_of(record.key);
    md.serialized_value_size = size_of(record.value);
    return md;
}

// ---------------------------------------------------------------------------------------------- KafkaProducer

namespace {

const char* const kClosedMessage = "Cannot perform operation after producer has been closed";
const char* const kNoTransactionalIdMessage =
    "Transactions are not available: the producer was created without a transactional.id";

int64_t parse_long(const std::optional<std::string>& text, int64_t fallback)
{
    if (!text) return fallback;
    char* end = nullptr;
    long long v = std::strtoll(text->c_str(), &end, 10);
    return end == text->c_str() ? fallback : static_cast<int64_t>(v);
}

/// FNV-1a over the key bytes: the same key always lands on the same partition.
uint32_t key_hash(const std::vector<uint8_t>& key) { return fnv1a(key.data(), key.size()); }

int64_t record_bytes(const ProducerRecordData& r)
{
    int64_t n = (r.key ? static_cast<int64_t>(r.key->size()) : 0) + (r.value ? static_cast<int64_t>(r.value->size()) : 0);
    for (const auto& h : r.headers) n += static_cast<int64_t>(h.key.size()) + (h.value ? static_cast<int64_t>(h.value->size()) : 0);
    return n;
}

std::atomic<int64_t> g_producer_count{0};

/// A one-shot signal for the blocking forms.
struct Latch {
    std::mutex m;
    std::condition_variable cv;
    bool done = false;
    void set()
    {
        std::lock_guard<std::mutex> lock(m);
        done = true;
        cv.notify_all();
    }
    void wait()
    {
        std::unique_lock<std::mutex> lock(m);
        cv.wait(lock, [this] { return done; });
    }
};

/// A sent record on its way to the log.
struct Pending {
    int64_t seq = 0;                 // also the delivery callback id
    TopicPartition tp;
    ProducerRecordData data;
    int64_t timestamp = -1;
    int64_t producer_id = -1;
    int16_t producer_epoch = -1;
    bool transactional = false;
    int64_t enqueued_ms = 0;         // steady clock
    std::shared_ptr<DeliveryCallback> cb;
    std::shared_ptr<Future> future;
};

struct Counters {
    int64_t sent = 0, errors = 0, bytes = 0;
};

class KafkaProducer final : public Producer {
public:
    KafkaProducer(std::shared_ptr<Cluster> cluster, const ProducerConfig& config);
    ~KafkaProducer() override;

    void* send(ProducerRecordData record, std::shared_ptr<DeliveryCallback> cb, void** err) override;
    void set_callback_result(int64_t callback_id, Error* result_err, void** err) override;
    void flush(void** err) override;
    void flush_cb(void_cb cb, void* opaque) override;
    List* partitions_for(const std::string& topic, void** err) override;
    MetricsView* metrics(void** err) override;
    void close_cb(std::optional<int64_t> timeout_ms, void_cb cb, void* opaque) override;

    void init_transactions(void** err) override;
    void begin_transaction(void** err) override;
    void send_offsets_to_transaction(const std::vector<std::pair<TopicPartition, OffsetAndMetadata>>& offsets,
                                     const ConsumerGroupMetadata* group, void** err) override;
    void commit_transaction(void** err) override;
    void abort_transaction(void** err) override;
    void commit_transaction_cb(void_cb cb, void* opaque) override;
    void abort_transaction_cb(void_cb cb, void* opaque) override;

private:
    void run();
    void deliver(std::vector<Pending>& batch);
    void fail_records(std::deque<Pending>& records, const Error& error);
    /// Registers a waiter for the records sent so far (asking for them to be sent now); fires it at once if
    /// nothing is outstanding.
    void when_delivered(int64_t deadline, std::function<void(bool)> fire);
    std::vector<std::pair<Waiter, bool>> take_ready_waiters_locked(int64_t now)
    {
        return take_ready_waiters(waiters_, unreplied_, now);
    }
    void finish_close(void_cb cb, void* opaque);
    /// An error for a transactional call in the wrong state (NULL when allowed).
    Error* transaction_state_error(bool need_transaction);
    /// PRODUCER_FENCED when another producer took over the transactional.id (call with the cluster mutex).
    Error* fenced_locked(TransactionState*& txn, int64_t pid, int16_t epoch);
    /// Flushed already: ends the open transaction in the cluster.
    Error* end_transaction(bool commit);
    void end_transaction_when_delivered(bool commit, std::function<void(Error*)> done);
    /// commit_transaction / abort_transaction: waits until the transaction has ended.
    void end_transaction_blocking(bool commit, void** err);

    const std::shared_ptr<Cluster> cluster_;
    std::string client_id_;
    std::optional<std::string> transactional_id_;
    int64_t linger_ms_ = 5;
    int32_t transaction_timeout_ms_ = 60000;

    std::mutex mu_;                     // guards everything below
    std::condition_variable wake_;      // the sender thread waits here
    std::condition_variable batch_done_;
    std::deque<Pending> accumulator_;
    int64_t last_seq_ = 0;
    int64_t flush_upto_ = 0;            // records up to here are sent at once
    std::set<int64_t> unreplied_;       // sent, callback not answered yet
    std::vector<Waiter> waiters_;
    bool sending_batch_ = false;
    bool close_requested_ = false;
    bool closing_ = false;              // no more sends
    bool stop_ = false;                 // the sender thread ends
    int64_t producer_id_ = -1;
    int16_t producer_epoch_ = -1;
    bool txn_initialized_ = false;
    bool in_txn_ = false;
    bool ending_txn_ = false;           // a commit or abort waits for its records
    std::shared_ptr<Error> txn_error_;  // the first failed record of the open transaction
    std::map<std::string, int64_t> round_robin_;
    Counters total_;
    std::map<std::string, Counters> per_topic_;
    int64_t record_size_max_ = 0;
    int64_t requests_ = 0;

    std::thread worker_;
};

KafkaProducer::KafkaProducer(std::shared_ptr<Cluster> cluster, const ProducerConfig& config)
    : cluster_(std::move(cluster))
{
    transactional_id_ = config.get("transactional.id");
    if (transactional_id_ && transactional_id_->empty()) transactional_id_.reset();
    int64_t n = ++g_producer_count;
    std::optional<std::string> client_id = config.get("client.id");
    client_id_ = client_id && !client_id->empty()
        ? *client_id
        : "producer-" + (transactional_id_ ? *transactional_id_ : std::to_string(n));
    linger_ms_ = std::max<int64_t>(0, parse_long(config.get("linger.ms"), 5));
    transaction_timeout_ms_ = static_cast<int32_t>(parse_long(config.get("transaction.timeout.ms"), 60000));
    if (!transactional_id_)
    {
        // An idempotent producer id, for the log; a transactional one gets its id at InitTransactions.
        std::lock_guard<std::mutex> lock(cluster_->mutex);
        producer_id_ = cluster_->new_producer_id();
        producer_epoch_ = 0;
    }
    worker_ = std::thread([this] { run(); });
}

KafkaProducer::~KafkaProducer()
{
    {
        std::lock_guard<std::mutex> lock(mu_);
        stop_ = true;
        accumulator_.clear();
        waiters_.clear();
        wake_.notify_all();
    }
    if (worker_.joinable()) worker_.join();
    queue->shutdown();
}

void KafkaProducer::run()
{
    std::unique_lock<std::mutex> lock(mu_);
    for (;;)
    {
        std::vector<Pending> batch;
        if (!accumulator_.empty())
        {
            bool lingered = accumulator_.front().enqueued_ms + linger_ms_ <= steady_ms();
            while (!accumulator_.empty() && (lingered || accumulator_.front().seq <= flush_upto_))
            {
                batch.push_back(std::move(accumulator_.front()));
                accumulator_.pop_front();
            }
        }
        if (!batch.empty())
        {
            sending_batch_ = true;
            lock.unlock();
            deliver(batch);
            lock.lock();
            sending_batch_ = false;
            batch_done_.notify_all();
        }
        auto ready = take_ready_waiters_locked(steady_ms());
        if (!ready.empty())
        {
            lock.unlock();
            fire_all(ready);
            lock.lock();
            continue;
        }
        if (stop_) break;
        if (!batch.empty()) continue;

        int64_t wake_at = -1;
        if (!accumulator_.empty()) wake_at = accumulator_.front().enqueued_ms + linger_ms_;
        wait_for_deadlines(wake_, lock, waiters_, wake_at);
    }
}

void KafkaProducer::deliver(std::vector<Pending>& batch)
{
    struct Outcome {
        RecordMetadata md;
        Error* error = nullptr;
        int64_t bytes = 0;
    };
    std::vector<Outcome> outcomes(batch.size());
    {
        std::lock_guard<std::mutex> lock(cluster_->mutex);
        for (size_t i = 0; i < batch.size(); ++i)
        {
            Pending& p = batch[i];
            Outcome& o = outcomes[i];
            o.md = base_metadata(p.tp.topic, p.tp.partition, p.data);
            o.bytes = record_bytes(p.data);
            Topic* topic = cluster_->find_topic(p.tp.topic);
            Partition* partition = topic ? cluster_->find_partition(p.tp) : nullptr;
            if (!partition)
            {
                o.error = make_error(code::UNKNOWN_TOPIC_OR_PARTITION,
                                     "The cluster has no partition " + partition_name(p.tp));
                continue;
            }
            LogRecord record;
            if (p.transactional)
            {
                TransactionState* txn = nullptr;
                if ((o.error = fenced_locked(txn, p.producer_id, p.producer_epoch))) continue;
                cluster_->add_to_transaction(*txn, p.tp);
                record.transactional = true;
                record.txn = RecordTxn::Open;
            }
            record.timestamp = p.timestamp;
            record.timestamp_type = TimestampType::CreateTime;
            if (cluster_->topic_config(*topic, "message.timestamp.type") == "LogAppendTime")
            {
                record.timestamp = now_ms();
                record.timestamp_type = TimestampType::LogAppendTime;
            }
            record.key = std::move(p.data.key);
            record.value = std::move(p.data.value);
            record.headers = std::move(p.data.headers);
            record.producer_id = p.producer_id;
            record.producer_epoch = p.producer_epoch;
            o.md.timestamp = record.timestamp;
            o.md.offset = cluster_->append(*partition, std::move(record));
        }
    }
    {
        std::lock_guard<std::mutex> lock(mu_);
        ++requests_;
        for (size_t i = 0; i < batch.size(); ++i)
        {
            const Pending& p = batch[i];
            Counters& topic = per_topic_[p.tp.topic];
            if (outcomes[i].error)
            {
                ++total_.errors;
                ++topic.errors;
                if (p.transactional && !txn_error_) txn_error_.reset(copy_error(outcomes[i].error));
            }
            else
            {
                int64_t bytes = outcomes[i].bytes;
                ++total_.sent;
                ++topic.sent;
                total_.bytes += bytes;
                topic.bytes += bytes;
                record_size_max_ = std::max(record_size_max_, bytes);
            }
            if (!p.cb || !p.cb->fn) unreplied_.erase(p.seq);
        }
    }
    for (size_t i = 0; i < batch.size(); ++i)
    {
        Pending& p = batch[i];
        Outcome& o = outcomes[i];
        if (o.error) p.future->settle_error(copy_error(o.error));
        else p.future->settle_value(new RecordMetadata(o.md), delete_as<RecordMetadata>);
        post_delivery(p.cb, std::move(o.md), o.error, p.seq);
    }
}

void KafkaProducer::fail_records(std::deque<Pending>& records, const Error& error)
{
    {
        std::lock_guard<std::mutex> lock(mu_);
        for (const Pending& p : records)
        {
            ++total_.errors;
            ++per_topic_[p.tp.topic].errors;
            if (!p.cb || !p.cb->fn) unreplied_.erase(p.seq);
        }
    }
    for (Pending& p : records)
    {
        p.future->settle_error(copy_error(&error));
        post_delivery(p.cb, base_metadata(p.tp.topic, p.tp.partition, p.data), copy_error(&error), p.seq);
    }
}

void KafkaProducer::when_delivered(int64_t deadline, std::function<void(bool)> fire)
{
    std::vector<std::pair<Waiter, bool>> ready;
    {
        std::lock_guard<std::mutex> lock(mu_);
        flush_upto_ = std::max(flush_upto_, last_seq_);
        waiters_.push_back(Waiter{last_seq_, deadline, std::move(fire)});
        ready = take_ready_waiters_locked(steady_ms());
        wake_.notify_all();
    }
    fire_all(ready);
}

void* KafkaProducer::send(ProducerRecordData record, std::shared_ptr<DeliveryCallback> cb, void** err)
{
    if (record.timestamp < -1)
    {
        kc::fail(err, code::ILLEGAL_ARGUMENT,
                 "Invalid timestamp: " + std::to_string(record.timestamp) + ". Timestamps must not be negative.");
        return nullptr;
    }
    if (record.topic.empty())
    {
        auto view = std::make_shared<ErrorView>(ViewKind::InvalidTopic);
        view->topics.push_back(record.topic);
        set_error(err, make_view_error(code::INVALID_TOPIC, "Invalid topic: the topic name is empty", view));
        return nullptr;
    }
    {
        std::lock_guard<std::mutex> lock(mu_);
        if (closing_)
        {
            kc::fail(err, code::ILLEGAL_STATE, kClosedMessage);
            return nullptr;
        }
        if (transactional_id_ && ending_txn_)
        {
            kc::fail(err, code::ILLEGAL_STATE, "Cannot send a record while the transaction is being committed or aborted");
            return nullptr;
        }
        if (transactional_id_ && !in_txn_)
        {
            kc::fail(err, code::ILLEGAL_STATE,
                     txn_initialized_ ? "Cannot send a record outside a transaction: call BeginTransaction first"
                                      : "Cannot send a record before InitTransactions has completed");
            return nullptr;
        }
    }
    int32_t count;
    {
        std::lock_guard<std::mutex> lock(cluster_->mutex);
        count = static_cast<int32_t>(cluster_->topic_for_write(record.topic).partitions.size());
    }
    if (record.partition >= count || record.partition < -1)
    {
        kc::fail(err, code::GENERIC,
                 "Partition " + std::to_string(record.partition) + " of topic " + record.topic +
                     " does not exist: the topic has " + std::to_string(count) + " partition(s)");
        return nullptr;
    }

    auto future = new_future(queue);
    {
        std::lock_guard<std::mutex> lock(mu_);
        if (closing_)
        {
            kc::fail(err, code::ILLEGAL_STATE, kClosedMessage);
            return nullptr;
        }
        Pending p;
        p.seq = ++last_seq_;
        int32_t partition = record.partition;
        if (partition < 0)
        {
            if (record.key) partition = static_cast<int32_t>(key_hash(*record.key) % static_cast<uint32_t>(count));
            else partition = static_cast<int32_t>(round_robin_[record.topic]++ % count);
        }
        p.tp = TopicPartition{record.topic, partition};
        p.timestamp = record.timestamp >= 0 ? record.timestamp : now_ms();
        p.producer_id = producer_id_;
        p.producer_epoch = producer_epoch_;
        p.transactional = transactional_id_.has_value();
        p.enqueued_ms = steady_ms();
        p.cb = std::move(cb);
        p.future = future;
        p.data = std::move(record);
        unreplied_.insert(p.seq);
        accumulator_.push_back(std::move(p));
        wake_.notify_all();
    }
    return future_handle(future);
}

void KafkaProducer::set_callback_result(int64_t callback_id, Error* result_err, void** err)
{
    answer_callback(mu_, unreplied_, waiters_, callback_id, result_err, err);
}

void KafkaProducer::flush(void** err)
{
    (void)err;
    auto latch = std::make_shared<Latch>();
    when_delivered(-1, [latch](bool) { latch->set(); });
    latch->wait();
}

void KafkaProducer::flush_cb(void_cb cb, void* opaque)
{
    when_delivered(-1, [this, cb, opaque](bool) { post_void(cb, nullptr, opaque); });
}

List* KafkaProducer::partitions_for(const std::string& topic, void** err)
{
    std::lock_guard<std::mutex> lock(cluster_->mutex);
    Topic* t = cluster_->find_topic(topic);
    if (!t)
    {
        kc::fail(err, code::UNKNOWN_TOPIC_OR_PARTITION, "Topic " + topic + " is not in the cluster's metadata");
        return nullptr;
    }
    List* list = new List(delete_as<PartitionInfo>);
    for (const Partition& p : t->partitions) list->items.push_back(new PartitionInfo(cluster_->partition_info(*t, p)));
    return list;
}

MetricsView* KafkaProducer::metrics(void**)
{
    auto* view = new MetricsView();
    std::lock_guard<std::mutex> lock(mu_);
    const std::vector<std::pair<std::string, std::string>> tags{{"client-id", client_id_}};
    auto add = [&](const char* name, const char* group, const char* description,
                   const std::vector<std::pair<std::string, std::string>>& t, double value) {
        view->add(MetricName{name, group, description, t}, MetricValue::of_double(value));
    };
    add("record-send-total", "producer-metrics", "The total number of records sent.", tags,
        static_cast<double>(total_.sent));
    add("record-error-total", "producer-metrics", "The total number of record sends that failed.", tags,
        static_cast<double>(total_.errors));
    add("outgoing-byte-total", "producer-metrics", "The total number of record bytes (keys, values, headers) sent.", tags,
        static_cast<double>(total_.bytes));
    add("record-size-max", "producer-metrics", "The largest record sent, in bytes of key, value and headers.", tags,
        static_cast<double>(record_size_max_));
    add("record-size-avg", "producer-metrics", "The average record size, in bytes of key, value and headers.", tags,
        total_.sent ? static_cast<double>(total_.bytes) / static_cast<double>(total_.sent) : 0.0);
    add("request-total", "producer-metrics", "The total number of batches written to the cluster.", tags,
        static_cast<double>(requests_));
    add("records-queued", "producer-metrics", "The number of records waiting to be sent.", tags,
        static_cast<double>(accumulator_.size()));
    for (const auto& entry : per_topic_)
    {
        const std::vector<std::pair<std::string, std::string>> topic_tags{{"client-id", client_id_},
                                                                          {"topic", entry.first}};
        add("record-send-total", "producer-topic-metrics", "The total number of records sent to the topic.",
            topic_tags, static_cast<double>(entry.second.sent));
        add("record-error-total", "producer-topic-metrics", "The total number of failed record sends to the topic.",
            topic_tags, static_cast<double>(entry.second.errors));
        add("byte-total", "producer-topic-metrics", "The total number of record bytes sent to the topic.",
            topic_tags, static_cast<double>(entry.second.bytes));
    }
    return view;
}

void KafkaProducer::close_cb(std::optional<int64_t> timeout_ms, void_cb cb, void* opaque)
{
    bool again;
    {
        std::lock_guard<std::mutex> lock(mu_);
        again = close_requested_;
        close_requested_ = true;
        closing_ = true;
        wake_.notify_all();
    }
    if (again)
    {
        // Closed already (or closing): nothing more to wait for here (posted with no lock held).
        post_void(cb, nullptr, opaque);
        return;
    }
    if (timeout_ms && *timeout_ms <= 0)
    {
        finish_close(cb, opaque);
        return;
    }
    int64_t deadline = timeout_ms ? steady_ms() + *timeout_ms : -1;
    when_delivered(deadline, [this, cb, opaque](bool) { finish_close(cb, opaque); });
}

void KafkaProducer::finish_close(void_cb cb, void* opaque)
{
    std::deque<Pending> leftovers;
    bool abort_open = false;
    {
        std::unique_lock<std::mutex> lock(mu_);
        stop_ = true;
        leftovers.swap(accumulator_);
        // A batch being appended posts its callbacks before the close completes.
        if (std::this_thread::get_id() != worker_.get_id())
            batch_done_.wait(lock, [this] { return !sending_batch_; });
        abort_open = in_txn_;
        wake_.notify_all();
    }
    if (!leftovers.empty())
    {
        Error error(code::GENERIC, "The producer was closed before the record could be sent");
        fail_records(leftovers, error);
    }
    // The coordinator aborts a transaction its producer left open.
    if (abort_open) delete end_transaction(false);
    post_void(cb, nullptr, opaque);
}

// ---- transactions

Error* KafkaProducer::transaction_state_error(bool need_transaction)
{
    if (!transactional_id_) return make_error(code::ILLEGAL_STATE, kNoTransactionalIdMessage);
    std::lock_guard<std::mutex> lock(mu_);
    if (closing_) return make_error(code::ILLEGAL_STATE, kClosedMessage);
    if (!txn_initialized_)
        return make_error(code::ILLEGAL_STATE, "InitTransactions must complete before any other transactional call");
    if (need_transaction && !in_txn_) return make_error(code::ILLEGAL_STATE, "No transaction is in progress");
    return nullptr;
}

Error* KafkaProducer::fenced_locked(TransactionState*& txn, int64_t pid, int16_t epoch)
{
    auto it = cluster_->transactions.find(*transactional_id_);
    if (it == cluster_->transactions.end() || it->second.producer_id != pid || it->second.producer_epoch != epoch)
        return make_error(code::PRODUCER_FENCED,
                          "There is a newer producer with the same transactional.id " + *transactional_id_ +
                              "; this producer has been fenced");
    txn = &it->second;
    return nullptr;
}

void KafkaProducer::init_transactions(void** err)
{
    if (!transactional_id_)
    {
        kc::fail(err, code::ILLEGAL_STATE, kNoTransactionalIdMessage);
        return;
    }
    {
        std::lock_guard<std::mutex> lock(mu_);
        if (closing_)
        {
            kc::fail(err, code::ILLEGAL_STATE, kClosedMessage);
            return;
        }
        if (txn_initialized_)
        {
            kc::fail(err, code::ILLEGAL_STATE, "InitTransactions has already completed for this producer");
            return;
        }
    }
    int64_t pid;
    int16_t epoch;
    {
        std::lock_guard<std::mutex> lock(cluster_->mutex);
        auto it = cluster_->transactions.find(*transactional_id_);
        if (it == cluster_->transactions.end())
        {
            TransactionState& txn = cluster_->transactions[*transactional_id_];
            txn.transactional_id = *transactional_id_;
            txn.producer_id = cluster_->new_producer_id();
            txn.producer_epoch = 0;
            it = cluster_->transactions.find(*transactional_id_);
        }
        else
        {
            // A new producer for the id: the previous one's open transaction is aborted and it is fenced.
            TransactionState& txn = it->second;
            if (txn.state == TxnState::Ongoing) cluster_->end_transaction(txn, false);
            cluster_->bump_epoch(txn);
        }
        TransactionState& txn = it->second;
        txn.state = TxnState::Empty;
        txn.timeout_ms = transaction_timeout_ms_;
        pid = txn.producer_id;
        epoch = txn.producer_epoch;
        cluster_->changed.notify_all();
    }
    std::lock_guard<std::mutex> lock(mu_);
    producer_id_ = pid;
    producer_epoch_ = epoch;
    txn_initialized_ = true;
}

void KafkaProducer::begin_transaction(void** err)
{
    if (Error* e = transaction_state_error(false))
    {
        set_error(err, e);
        return;
    }
    int64_t pid;
    int16_t epoch;
    {
        std::lock_guard<std::mutex> lock(mu_);
        if (in_txn_)
        {
            kc::fail(err, code::ILLEGAL_STATE, "A transaction is already in progress");
            return;
        }
        pid = producer_id_;
        epoch = producer_epoch_;
    }
    {
        std::lock_guard<std::mutex> lock(cluster_->mutex);
        TransactionState* txn = nullptr;
        if (Error* e = fenced_locked(txn, pid, epoch))
        {
            set_error(err, e);
            return;
        }
    }
    std::lock_guard<std::mutex> lock(mu_);
    in_txn_ = true;
    txn_error_.reset();
}

void KafkaProducer::send_offsets_to_transaction(const std::vector<std::pair<TopicPartition, OffsetAndMetadata>>& offsets,
                                                const ConsumerGroupMetadata* group, void** err)
{
    if (Error* e = transaction_state_error(true))
    {
        set_error(err, e);
        return;
    }
    if (!group)
    {
        kc::fail(err, code::ILLEGAL_ARGUMENT, "The consumer group metadata must not be null");
        return;
    }
    int64_t pid;
    int16_t epoch;
    {
        std::lock_guard<std::mutex> lock(mu_);
        pid = producer_id_;
        epoch = producer_epoch_;
    }
    std::lock_guard<std::mutex> lock(cluster_->mutex);
    TransactionState* txn = nullptr;
    if (Error* e = fenced_locked(txn, pid, epoch))
    {
        set_error(err, e);
        return;
    }
    if (!offsets.empty()) cluster_->add_offsets_to_transaction(*txn, group->group_id, offsets);
}

Error* KafkaProducer::end_transaction(bool commit)
{
    int64_t pid;
    int16_t epoch;
    std::shared_ptr<Error> failed;
    {
        std::lock_guard<std::mutex> lock(mu_);
        ending_txn_ = false;
        if (!in_txn_) return make_error(code::ILLEGAL_STATE, "No transaction is in progress");
        pid = producer_id_;
        epoch = producer_epoch_;
        failed = txn_error_;
    }
    {
        std::lock_guard<std::mutex> lock(cluster_->mutex);
        TransactionState* txn = nullptr;
        if (Error* e = fenced_locked(txn, pid, epoch)) return e;
        if (commit && failed)
            return make_error(code::GENERIC,
                              "The transaction cannot be committed because a record sent in it failed; abort it",
                              copy_error(failed.get()));
        cluster_->end_transaction(*txn, commit);
    }
    std::lock_guard<std::mutex> lock(mu_);
    in_txn_ = false;
    txn_error_.reset();
    return nullptr;
}

void KafkaProducer::end_transaction_when_delivered(bool commit, std::function<void(Error*)> done)
{
    if (Error* e = transaction_state_error(true))
    {
        done(e);
        return;
    }
    {
        // Sends are refused until the transaction has ended.
        std::lock_guard<std::mutex> lock(mu_);
        ending_txn_ = true;
    }
    when_delivered(-1, [this, commit, done](bool) { done(end_transaction(commit)); });
}

void KafkaProducer::end_transaction_blocking(bool commit, void** err)
{
    auto latch = std::make_shared<Latch>();
    auto result = std::make_shared<Error*>(nullptr);
    end_transaction_when_delivered(commit, [latch, result](Error* e) {
        *result = e;
        latch->set();
    });
    latch->wait();
    if (*result) set_error(err, *result);
}

void KafkaProducer::commit_transaction(void** err) { end_transaction_blocking(true, err); }

void KafkaProducer::abort_transaction(void** err) { end_transaction_blocking(false, err); }

void KafkaProducer::commit_transaction_cb(void_cb cb, void* opaque)
{
    end_transaction_when_delivered(true, [this, cb, opaque](Error* e) { post_void(cb, e, opaque); });
}

void KafkaProducer::abort_transaction_cb(void_cb cb, void* opaque)
{
    end_transaction_when_delivered(false, [this, cb, opaque](Error* e) { post_void(cb, e, opaque); });
}

}  // namespace

}  // namespace kc

// ================================================================================================ exports

using namespace kc;

namespace {

Producer* view_of(void* producer) { return static_cast<Producer*>(producer); }

ProducerRecordData* builder_data(void* builder, void** err)
{
    auto* b = need<ProducerRecordOptionsBuilder>(builder, err, "record options builder");
    return b ? &b->data : nullptr;
}

}  // namespace

// ---------------------------------------------------------------------------------------------- creation

KAFKA_EXPORT void* kafka_producer_ProducerConfig_new_err(void* map, void**)
{
    auto* config = new ProducerConfig();
    config->entries = copy_string_map(map);
    return config;
}

KAFKA_EXPORT void kafka_producer_ProducerConfig_destroy_err(void* config, void**)
{
    delete static_cast<ProducerConfig*>(config);
}

KAFKA_EXPORT void* kafka_producer_KafkaProducer_new_err(void* config, void* keySerializer, void* valueSerializer,
                                                        void** err)
{
    (void)keySerializer;
    (void)valueSerializer;
    auto* c = need<ProducerConfig>(config, err, "producer config");
    if (!c) return nullptr;
    std::optional<std::string> bootstrap = bootstrap_servers(*c, "Failed to construct kafka producer", err);
    if (!bootstrap) return nullptr;
    return new KafkaProducer(cluster_for(*bootstrap), *c);
}

KAFKA_EXPORT void* kafka_producer_KafkaProducer_asProducer_err(void* kafkaProducer, void** err)
{
    auto* p = need<KafkaProducer>(kafkaProducer, err, "producer");
    return p ? static_cast<Producer*>(p) : nullptr;
}

KAFKA_EXPORT void kafka_producer_KafkaProducer_destroy_err(void* kafkaProducer, void**)
{
    delete static_cast<KafkaProducer*>(kafkaProducer);
}

// ---------------------------------------------------------------------------------------------- operations

KAFKA_EXPORT void kafka_producer_Producer_setCallbacksNotify_err(void* producer, notify_fn fn, void* opaque, void** err)
{
    if (Producer* p = need<Producer>(producer, err, "producer")) p->queue->set_notify(fn, opaque);
}

KAFKA_EXPORT int32_t kafka_producer_Producer_executeCallbacks_err(void* producer, void** err)
{
    Producer* p = need<Producer>(producer, err, "producer");
    return p ? p->queue->drain() : 0;
}

KAFKA_EXPORT void* kafka_producer_Producer_sendWithCallback_err(void* producer, void* record, void* callback,
                                                               void** err)
{
    std::shared_ptr<DeliveryCallback> cb(static_cast<DeliveryCallback*>(callback));
    Producer* p = need<Producer>(producer, err, "producer");
    if (!p) return nullptr;
    auto* r = need<ProducerRecord>(record, err, "record");
    if (!r) return nullptr;
    return p->send(r->data, std::move(cb), err);
}

KAFKA_EXPORT void kafka_producer_Producer_sendWithCallbackCb_cb(void* producer, void* record, void* callback,
                                                               send_cb handOver, void* opaque)
{
    std::shared_ptr<DeliveryCallback> cb(static_cast<DeliveryCallback*>(callback));
    if (!producer)
    {
        handOver(nullptr, make_error(code::ILLEGAL_ARGUMENT, "null producer"), opaque);
        return;
    }
    Producer* p = view_of(producer);
    if (!record)
    {
        p->post_send(handOver, nullptr, make_error(code::ILLEGAL_ARGUMENT, "null record"), opaque);
        return;
    }
    p->send_with_hand_over(static_cast<ProducerRecord*>(record)->data, std::move(cb), handOver, opaque);
}

KAFKA_EXPORT void kafka_producer_Producer_setCallbackResult_err(void* producer, int64_t callbackId, void* result,
                                                               void* error, void** err)
{
    (void)result;
    Producer* p = need<Producer>(producer, err, "producer");
    if (!p)
    {
        delete static_cast<Error*>(error);
        return;
    }
    p->set_callback_result(callbackId, static_cast<Error*>(error), err);
}

KAFKA_EXPORT void kafka_producer_Producer_flush_err(void* producer, void** err)
{
    if (Producer* p = need<Producer>(producer, err, "producer")) p->flush(err);
}

KAFKA_EXPORT void kafka_producer_Producer_flushCb_cb(void* producer, void_cb cb, void* opaque)
{
    if (!producer)
    {
        cb(make_error(code::ILLEGAL_ARGUMENT, "null producer"), opaque);
        return;
    }
    view_of(producer)->flush_cb(cb, opaque);
}

KAFKA_EXPORT void* kafka_producer_Producer_partitionsFor_err(void* producer, const char* topic, void** err)
{
    Producer* p = need<Producer>(producer, err, "producer");
    return p ? p->partitions_for(to_string(topic), err) : nullptr;
}

KAFKA_EXPORT void kafka_producer_Producer_partitionsForCb_cb(void* producer, const char* topic, list_cb cb,
                                                            void* opaque)
{
    if (!producer)
    {
        cb(nullptr, make_error(code::ILLEGAL_ARGUMENT, "null producer"), opaque);
        return;
    }
    view_of(producer)->partitions_for_cb(to_string(topic), cb, opaque);
}

KAFKA_EXPORT void* kafka_producer_Producer_metrics_err(void* producer, void** err)
{
    Producer* p = need<Producer>(producer, err, "producer");
    return p ? p->metrics(err) : nullptr;
}

KAFKA_EXPORT void kafka_producer_Producer_closeCb_cb(void* producer, void_cb cb, void* opaque)
{
    if (!producer)
    {
        cb(make_error(code::ILLEGAL_ARGUMENT, "null producer"), opaque);
        return;
    }
    view_of(producer)->close_cb(std::nullopt, cb, opaque);
}

KAFKA_EXPORT void kafka_producer_Producer_closeWithTimeoutCb_cb(void* producer, int64_t timeoutMs, void_cb cb,
                                                               void* opaque)
{
    if (!producer)
    {
        cb(make_error(code::ILLEGAL_ARGUMENT, "null producer"), opaque);
        return;
    }
    view_of(producer)->close_cb(timeoutMs, cb, opaque);
}

// ---- transactions

#define KC_TXN_EXPORTS(name, method)                                                                    \
    KAFKA_EXPORT void kafka_producer_Producer_##name##_err(void* producer, void** err)                  \
    {                                                                                                   \
        if (Producer* p = need<Producer>(producer, err, "producer")) p->method(err);                   \
    }                                                                                                   \
    KAFKA_EXPORT void kafka_producer_Producer_##name##Cb_cb(void* producer, void_cb cb, void* opaque)  \
    {                                                                                                   \
        if (!producer)                                                                                  \
        {                                                                                               \
            cb(make_error(code::ILLEGAL_ARGUMENT, "null producer"), opaque);                            \
            return;                                                                                     \
        }                                                                                               \
        view_of(producer)->method##_cb(cb, opaque);                                                     \
    }
KC_TXN_EXPORTS(initTransactions, init_transactions)
KC_TXN_EXPORTS(beginTransaction, begin_transaction)
KC_TXN_EXPORTS(commitTransaction, commit_transaction)
KC_TXN_EXPORTS(abortTransaction, abort_transaction)
#undef KC_TXN_EXPORTS

KAFKA_EXPORT void kafka_producer_Producer_sendOffsetsToTransaction_err(void* producer, void* offsets,
                                                                      void* groupMetadata, void** err)
{
    if (Producer* p = need<Producer>(producer, err, "producer"))
        p->send_offsets_to_transaction(copy_offset_map(offsets), static_cast<ConsumerGroupMetadata*>(groupMetadata),
                                       err);
}

KAFKA_EXPORT void kafka_producer_Producer_sendOffsetsToTransactionCb_cb(void* producer, void* offsets,
                                                                       void* groupMetadata, void_cb cb, void* opaque)
{
    if (!producer)
    {
        cb(make_error(code::ILLEGAL_ARGUMENT, "null producer"), opaque);
        return;
    }
    view_of(producer)->send_offsets_to_transaction_cb(copy_offset_map(offsets),
                                                      static_cast<ConsumerGroupMetadata*>(groupMetadata), cb, opaque);
}

// ---------------------------------------------------------------------------------------------- records

KAFKA_EXPORT void* kafka_producer_ProducerRecordOptionsBuilder_new_err(void**)
{
    return new ProducerRecordOptionsBuilder();
}

KAFKA_EXPORT void kafka_producer_ProducerRecordOptionsBuilder_setTopic_err(void* builder, const char* topic, void** err)
{
    if (ProducerRecordData* d = builder_data(builder, err)) d->topic = to_string(topic);
}

KAFKA_EXPORT void kafka_producer_ProducerRecordOptionsBuilder_setPartition_err(void* builder, int32_t partition,
                                                                              void** err)
{
    if (ProducerRecordData* d = builder_data(builder, err)) d->partition = partition;
}

KAFKA_EXPORT void kafka_producer_ProducerRecordOptionsBuilder_setTimestamp_err(void* builder, int64_t timestamp,
                                                                              void** err)
{
    if (ProducerRecordData* d = builder_data(builder, err)) d->timestamp = timestamp;
}

KAFKA_EXPORT void kafka_producer_ProducerRecordOptionsBuilder_setKey_err(void* builder, const KafkaBytes* key,
                                                                        void** err)
{
    if (ProducerRecordData* d = builder_data(builder, err)) d->key = copy_bytes(key);
}

KAFKA_EXPORT void kafka_producer_ProducerRecordOptionsBuilder_setValue_err(void* builder, const KafkaBytes* value,
                                                                          void** err)
{
    if (ProducerRecordData* d = builder_data(builder, err)) d->value = copy_bytes(value);
}

KAFKA_EXPORT void kafka_producer_ProducerRecordOptionsBuilder_setHeaders_err(void* builder, void* headers, void** err)
{
    if (ProducerRecordData* d = builder_data(builder, err))
        d->headers = headers ? static_cast<RecordHeaders*>(headers)->items : std::vector<Header>();
}

KAFKA_EXPORT void* kafka_producer_ProducerRecordOptionsBuilder_build_err(void* builder, void** err)
{
    ProducerRecordData* d = builder_data(builder, err);
    return d ? new ProducerRecordOptions{*d} : nullptr;
}

KAFKA_EXPORT void kafka_producer_ProducerRecordOptionsBuilder_destroy_err(void* builder, void**)
{
    delete static_cast<ProducerRecordOptionsBuilder*>(builder);
}

KAFKA_EXPORT void kafka_producer_ProducerRecordOptions_destroy_err(void* options, void**)
{
    delete static_cast<ProducerRecordOptions*>(options);
}

KAFKA_EXPORT void* kafka_producer_ProducerRecord_withOptions_err(void* options, void** err)
{
    auto* o = need<ProducerRecordOptions>(options, err, "record options");
    return o ? new ProducerRecord{o->data} : nullptr;
}

KAFKA_EXPORT void kafka_producer_ProducerRecord_destroy_err(void* record, void**)
{
    delete static_cast<ProducerRecord*>(record);
}

// ---------------------------------------------------------------------------------------------- headers

KAFKA_EXPORT void* kafka_producer_RecordHeaders_new_err(void**) { return new RecordHeaders(); }

KAFKA_EXPORT void* kafka_producer_RecordHeaders_asHeaders_err(void* recordHeaders, void** err)
{
    return need<RecordHeaders>(recordHeaders, err, "record headers");
}

KAFKA_EXPORT void kafka_producer_RecordHeaders_destroy_err(void* recordHeaders, void**)
{
    delete static_cast<RecordHeaders*>(recordHeaders);
}

KAFKA_EXPORT void kafka_producer_Headers_addWithKeyValue_err(void* headers, const char* key, KafkaBytes value,
                                                            void** err)
{
    if (auto* h = need<RecordHeaders>(headers, err, "headers")) h->items.push_back(Header{to_string(key), copy_bytes(&value)});
}

KAFKA_EXPORT void* kafka_producer_Headers_toArray_err(void* headers, void** err)
{
    auto* h = need<RecordHeaders>(headers, err, "headers");
    if (!h) return nullptr;
    List* list = new List(delete_as<Header>);
    for (const Header& header : h->items) list->items.push_back(new Header(header));
    return list;
}

// ---------------------------------------------------------------------------------------------- metadata, callback

KAFKA_EXPORT int64_t kafka_producer_RecordMetadata_offset_err(void* metadata, void** err)
{
    auto* m = need<RecordMetadata>(metadata, err, "record metadata");
    return m ? m->offset : -1;
}

KAFKA_EXPORT int32_t kafka_producer_RecordMetadata_partition_err(void* metadata, void** err)
{
    auto* m = need<RecordMetadata>(metadata, err, "record metadata");
    return m ? m->partition : -1;
}

KAFKA_EXPORT const char* kafka_producer_RecordMetadata_topic_err(void* metadata, void** err)
{
    auto* m = need<RecordMetadata>(metadata, err, "record metadata");
    return m ? m->topic.c_str() : nullptr;
}

KAFKA_EXPORT int64_t kafka_producer_RecordMetadata_timestamp_err(void* metadata, void** err)
{
    auto* m = need<RecordMetadata>(metadata, err, "record metadata");
    return m ? m->timestamp : -1;
}

KAFKA_EXPORT int32_t kafka_producer_RecordMetadata_serializedKeySize_err(void* metadata, void** err)
{
    auto* m = need<RecordMetadata>(metadata, err, "record metadata");
    return m ? m->serialized_key_size : -1;
}

KAFKA_EXPORT int32_t kafka_producer_RecordMetadata_serializedValueSize_err(void* metadata, void** err)
{
    auto* m = need<RecordMetadata>(metadata, err, "record metadata");
    return m ? m->serialized_value_size : -1;
}

KAFKA_EXPORT void* kafka_producer_Callback_new_err(void* self, delivery_fn onCompletion, void**)
{
    return new DeliveryCallback{self, onCompletion};
}
