// Stand-in for the native client core `confluent_kafka`, written for this project: the mock consumer. It talks to
// no cluster: it keeps its own assignment, positions, committed offsets, beginning/end/duration offsets, topic
// metadata and the records queued by MockConsumer_addRecord, and implements the consumer view of consumer.h over
// them, so every kafka_consumer_Consumer_* export works on it. Also the mock's own controls (MockConsumer_*) and
// the record builder (ConsumerRecordOptionsBuilder_*, ConsumerRecord_withOptions). All of its state is in the
// process.
//
// Record keys and values of mock records are opaque slot ids chosen by the managed side (MockRecordSlots): they
// are stored and handed back unchanged by ConsumerRecord_key/value, never read.
#include "consumer.h"

#include <algorithm>
#include <limits>
#include <regex>

namespace kc {

namespace {

// ---------------------------------------------------------------------------------------------- helpers

/// The auto offset reset strategies of MockConsumer_new.
enum class Reset { Earliest, Latest, None, ByDuration };

// ---------------------------------------------------------------------------------------------- the mock

/// The mock consumer. Its state is guarded by mutex_, which is never held while a user callback runs (listener
/// callbacks and commit completions re-enter through the reentrancy handle on the same thread).
class MockConsumer final : public Consumer {
public:
    explicit MockConsumer(Reset reset) : reset_(reset) {}

    ~MockConsumer() override
    {
        delete poll_error_;
        delete offsets_error_;
    }

    // ---- consumer view

    void subscribe_topics(const std::vector<std::string>& topics, const RebalanceListener* listener,
                          void** err) override
    {
        std::lock_guard<std::mutex> lock(mutex_);
        if (closed_) return fail(err, code::ILLEGAL_STATE, k_closed);
        if (mode_ == Mode::Manual) return fail(err, code::ILLEGAL_STATE, k_mutually_exclusive);
        // An empty list subscribes to the empty set.
        mode_ = Mode::Topics;
        topics_ = sorted_unique(topics);
        pattern_.reset();
        listener_ = listener ? std::optional<RebalanceListener>(*listener) : std::nullopt;
    }

    void subscribe_pattern(const std::string& pattern, const RebalanceListener* listener, void** err) override
    {
        std::regex regex;
        if (!compile_pattern(pattern, regex, err)) return;
        std::lock_guard<std::mutex> lock(mutex_);
        if (closed_) return fail(err, code::ILLEGAL_STATE, k_closed);
        if (mode_ == Mode::Manual) return fail(err, code::ILLEGAL_STATE, k_mutually_exclusive);
        mode_ = Mode::Pattern;
        topics_.clear();
        pattern_ = std::move(regex);
        listener_ = listener ? std::optional<RebalanceListener>(*listener) : std::nullopt;
    }

    void unsubscribe(void** err) override
    {
        std::optional<RebalanceListener> listener;
        std::vector<TopicPartition> revoked;
        {
            std::lock_guard<std::mutex> lock(mutex_);
            if (closed_) return fail(err, code::ILLEGAL_STATE, k_closed);
            if (subscribed() && listener_ && !assigned_.empty())
            {
                listener = listener_;
                revoked = assignment_locked();
            }
        }
        Error* e = listener ? run_listener(listener->revoked, listener->self, revoked) : nullptr;
        {
            std::lock_guard<std::mutex> lock(mutex_);
            mode_ = Mode::None;
            topics_.clear();
            pattern_.reset();
            listener_.reset();
            assigned_.clear();
        }
        if (e) set_error(err, e);
    }

    std::vector<std::string> subscription(void** err) override
    {
        std::lock_guard<std::mutex> lock(mutex_);
        if (closed_)
        {
            fail(err, code::ILLEGAL_STATE, k_closed);
            return {};
        }
        if (mode_ == Mode::Topics) return topics_;
        std::vector<std::string> out;
        if (mode_ == Mode::Pattern)
            for (const auto& entry : metadata_)
                if (std::regex_match(entry.first, *pattern_)) out.push_back(entry.first);
        return out;
    }

    void assign(const std::vector<TopicPartition>& partitions, void** err) override
    {
        std::lock_guard<std::mutex> lock(mutex_);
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

    std::vector<TopicPartition> assignment(void** err) override
    {
        std::lock_guard<std::mutex> lock(mutex_);
        if (closed_)
        {
            fail(err, code::ILLEGAL_STATE, k_closed);
            return {};
        }
        return assignment_locked();
    }

    void pause(const std::vector<TopicPartition>& partitions, void** err) override { set_paused(partitions, true, err); }
    void resume(const std::vector<TopicPartition>& partitions, void** err) override { set_paused(partitions, false, err); }

    std::vector<TopicPartition> paused(void** err) override
    {
        std::lock_guard<std::mutex> lock(mutex_);
        if (closed_)
        {
            fail(err, code::ILLEGAL_STATE, k_closed);
            return {};
        }
        std::vector<TopicPartition> out;
        for (const auto& entry : assigned_)
            if (entry.second.paused) out.push_back(entry.first);
        return out;
    }

    void seek(const TopicPartition& tp, int64_t offset, int32_t, void** err) override
    {
        std::lock_guard<std::mutex> lock(mutex_);
        if (closed_) return fail(err, code::ILLEGAL_STATE, k_closed);
        auto it = assigned_.find(tp);
        if (it == assigned_.end()) return set_error(err, no_current_assignment(tp));
        it->second.position = offset;
        it->second.pending = Pending::None;
    }

    void seek_to_beginning(const std::vector<TopicPartition>& partitions, void** err) override
    {
        seek_to(partitions, Pending::Beginning, err);
    }

    void seek_to_end(const std::vector<TopicPartition>& partitions, void** err) override
    {
        seek_to(partitions, Pending::End, err);
    }

    int64_t position(const TopicPartition& tp, std::optional<int64_t>, void** err) override
    {
        if (take_wakeup(err)) return -1;
        std::lock_guard<std::mutex> lock(mutex_);
        if (closed_)
        {
            fail(err, code::ILLEGAL_STATE, k_closed);
            return -1;
        }
        auto it = assigned_.find(tp);
        if (it == assigned_.end())
        {
            fail(err, code::ILLEGAL_ARGUMENT, "You can only check the position for partitions assigned to this consumer.");
            return -1;
        }
        if (Error* e = resolve_locked(tp, it->second))
        {
            set_error(err, e);
            return -1;
        }
        return *it->second.position;
    }

    bool current_lag(const TopicPartition& tp, int64_t* lag, void** err) override
    {
        std::lock_guard<std::mutex> lock(mutex_);
        if (closed_)
        {
            fail(err, code::ILLEGAL_STATE, k_closed);
            return false;
        }
        auto it = assigned_.find(tp);
        if (it == assigned_.end())
        {
            set_error(err, no_current_assignment(tp));
            return false;
        }
        auto end = end_.find(tp);
        if (!it->second.position || it->second.pending != Pending::None || end == end_.end()) return false;
        *lag = std::max<int64_t>(0, end->second - *it->second.position);
        return true;
    }

    ConsumerRecords* poll(int64_t timeout_ms, void** err) override
    {
        {
            std::lock_guard<std::mutex> lock(mutex_);
            if (closed_)
            {
                fail(err, code::ILLEGAL_STATE, k_closed);
                return nullptr;
            }
            last_poll_timeout_ms_ = timeout_ms;
        }
        // Commit completions run on the polling thread (with no lock held).
        if (!has_notify() && drain_failed(err)) return nullptr;
        if (take_wakeup(err)) return nullptr;

        std::lock_guard<std::mutex> lock(mutex_);
        if (poll_error_)
        {
            // The scripted failure, once.
            set_error(err, std::exchange(poll_error_, nullptr));
            return nullptr;
        }

        // Positions of the assigned, unpaused partitions; with the "none" strategy a partition without a committed
        // offset fails the poll.
        std::vector<TopicPartition> missing;
        for (auto& entry : assigned_)
        {
            if (entry.second.paused) continue;
            if (needs_reset_locked(entry.first, entry.second))
            {
                missing.push_back(entry.first);
                continue;
            }
            if (Error* e = resolve_locked(entry.first, entry.second))
            {
                set_error(err, e);
                return nullptr;
            }
        }
        if (!missing.empty())
        {
            set_error(err, no_offset_error(missing));
            return nullptr;
        }

        auto batch = std::make_unique<ConsumerRecords>();
        int64_t remaining = max_poll_records_;
        for (auto& queued : records_)
        {
            if (remaining <= 0) break;
            const TopicPartition& tp = queued.first;
            auto it = assigned_.find(tp);
            if (it == assigned_.end() || it->second.paused || queued.second.empty()) continue;
            Assigned& st = it->second;
            int64_t before = *st.position;
            auto& list = queued.second;
            while (!list.empty() && remaining > 0)
            {
                std::unique_ptr<ConsumerRecord> record = std::move(list.front());
                list.pop_front();
                if (record->offset < *st.position) continue;   // behind the position: never returned
                st.position = record->offset + 1;
                batch->of(tp).push_back(std::move(record));
                --remaining;
            }
            if (*st.position != before)
                batch->next_offsets.emplace_back(tp, OffsetAndMetadata{*st.position, -1, std::string()});
        }
        if (batch->empty()) return nullptr;
        return batch.release();
    }

    void commit_sync(const std::vector<std::pair<TopicPartition, OffsetAndMetadata>>* offsets,
                     std::optional<int64_t>, void** err) override
    {
        if (take_wakeup(err)) return;
        std::lock_guard<std::mutex> lock(mutex_);
        if (closed_) return fail(err, code::ILLEGAL_STATE, k_closed);
        if (Error* e = take_offsets_error_locked()) return set_error(err, e);
        commit_locked(offsets ? *offsets : consumed_locked());
    }

    void commit_async(const std::vector<std::pair<TopicPartition, OffsetAndMetadata>>* offsets,
                      const OffsetCommitCallback* cb, void** err) override
    {
        std::vector<std::pair<TopicPartition, OffsetAndMetadata>> committed;
        Error* scripted;
        {
            std::lock_guard<std::mutex> lock(mutex_);
            if (closed_) return fail(err, code::ILLEGAL_STATE, k_closed);
            committed = offsets ? *offsets : consumed_locked();
            scripted = take_offsets_error_locked();
            if (!scripted) commit_locked(committed);
        }
        if (cb) post_commit_completion(*cb, std::move(committed), scripted);
        else delete scripted;
    }

    std::vector<std::pair<TopicPartition, OffsetAndMetadata>> committed(const std::vector<TopicPartition>& partitions,
                                                                        std::optional<int64_t>, void** err) override
    {
        if (take_wakeup(err)) return {};
        std::lock_guard<std::mutex> lock(mutex_);
        if (closed_)
        {
            fail(err, code::ILLEGAL_STATE, k_closed);
            return {};
        }
        std::vector<std::pair<TopicPartition, OffsetAndMetadata>> out;
        for (const auto& tp : partitions)
        {
            auto it = committed_.find(tp);
            if (it != committed_.end()) out.emplace_back(tp, it->second);
        }
        return out;
    }

    std::vector<std::pair<TopicPartition, int64_t>> beginning_offsets(const std::vector<TopicPartition>& partitions,
                                                                      std::optional<int64_t>, void** err) override
    {
        return lookup(partitions, beginning_, "a beginning offset", err);
    }

    std::vector<std::pair<TopicPartition, int64_t>> end_offsets(const std::vector<TopicPartition>& partitions,
                                                                std::optional<int64_t>, void** err) override
    {
        return lookup(partitions, end_, "an end offset", err);
    }

    std::vector<std::pair<TopicPartition, std::optional<OffsetAndTimestamp>>> offsets_for_times(
        const std::vector<std::pair<TopicPartition, int64_t>>&, std::optional<int64_t>, void** err) override
    {
        std::lock_guard<std::mutex> lock(mutex_);
        if (closed_) fail(err, code::ILLEGAL_STATE, k_closed);
        else fail(err, code::UNSUPPORTED_OPERATION, "Not implemented yet.");
        return {};
    }

    std::vector<PartitionInfo> partitions_for(const std::string& topic, std::optional<int64_t>, void** err) override
    {
        if (take_wakeup(err)) return {};
        std::lock_guard<std::mutex> lock(mutex_);
        if (closed_)
        {
            fail(err, code::ILLEGAL_STATE, k_closed);
            return {};
        }
        auto it = metadata_.find(topic);
        return it != metadata_.end() ? it->second : std::vector<PartitionInfo>();
    }

    TopicPartitionInfos list_topics(std::optional<int64_t>, void** err) override
    {
        if (take_wakeup(err)) return {};
        std::lock_guard<std::mutex> lock(mutex_);
        if (closed_)
        {
            fail(err, code::ILLEGAL_STATE, k_closed);
            return {};
        }
        return TopicPartitionInfos(metadata_.begin(), metadata_.end());
    }

    ConsumerGroupMetadata group_metadata(void** err) override
    {
        std::lock_guard<std::mutex> lock(mutex_);
        if (closed_) fail(err, code::ILLEGAL_STATE, k_closed);
        ConsumerGroupMetadata m;
        m.group_id = "mock.group.id";
        m.generation_id = 1;
        m.member_id = "mock-member";
        return m;
    }

    MetricsView* metrics(void** err) override
    {
        std::lock_guard<std::mutex> lock(mutex_);
        if (closed_)
        {
            fail(err, code::ILLEGAL_STATE, k_closed);
            return nullptr;
        }
        return new MetricsView();
    }

    void enforce_rebalance(const std::string*, void** err) override
    {
        std::lock_guard<std::mutex> lock(mutex_);
        if (closed_) fail(err, code::ILLEGAL_STATE, k_closed);
    }

    void close(const CloseOptions&, void** err) override
    {
        {
            std::lock_guard<std::mutex> lock(mutex_);
            if (closed_) return;
        }
        // Pending commit completions still run (on the closing thread); the close happens whatever they report.
        void* failure = nullptr;
        if (!has_notify()) run_queued(&failure);
        {
            std::lock_guard<std::mutex> lock(mutex_);
            closed_ = true;
        }
        if (failure) set_error(err, static_cast<Error*>(failure));
    }

    // ---- mock controls

    void add_record(const ConsumerRecord& record, void** err)
    {
        std::lock_guard<std::mutex> lock(mutex_);
        if (closed_) return fail(err, code::ILLEGAL_STATE, k_closed);
        TopicPartition tp{record.topic, record.partition};
        if (!assigned_.count(tp))
            return fail(err, code::ILLEGAL_STATE, "Cannot add records for a partition that is not assigned to the consumer");
        records_[tp].push_back(std::make_unique<ConsumerRecord>(record));
    }

    /// Revokes the assignment and assigns newAssignment, calling the listener. Every queued record is dropped,
    /// whatever the outcome (the managed slot table counts on it).
    void rebalance(const std::vector<TopicPartition>& partitions, void** err)
    {
        std::optional<RebalanceListener> listener;
        std::vector<TopicPartition> revoked;
        {
            std::lock_guard<std::mutex> lock(mutex_);
            if (closed_) return fail(err, code::ILLEGAL_STATE, k_closed);
            records_.clear();
            if (mode_ == Mode::Manual)
                return fail(err, code::ILLEGAL_ARGUMENT,
                            "Attempt to dynamically assign partitions while manual assignment in use");
            for (const auto& tp : partitions)
                if (!subscribed_to_locked(tp.topic))
                    return fail(err, code::ILLEGAL_ARGUMENT,
                                "Assigned partition " + partition_name(tp) + " for non-subscribed topic.");
            listener = listener_;
            revoked = assignment_locked();
        }
        Error* first = nullptr;
        if (listener && !revoked.empty()) first = run_listener(listener->revoked, listener->self, revoked);
        std::vector<TopicPartition> assigned;
        {
            std::lock_guard<std::mutex> lock(mutex_);
            assigned_.clear();
            for (const auto& tp : partitions) assigned_[tp] = Assigned();
            assigned = assignment_locked();
        }
        if (listener) keep_first(first, run_listener(listener->assigned, listener->self, assigned));
        if (first) set_error(err, first);
    }

    /// Calls the listener's lost callback (revoked when it has none), unassigns the partitions and drops their
    /// queued records (also when the listener failed).
    void lose_partitions(const std::vector<TopicPartition>& partitions, void** err)
    {
        std::optional<RebalanceListener> listener;
        {
            std::lock_guard<std::mutex> lock(mutex_);
            if (closed_) return fail(err, code::ILLEGAL_STATE, k_closed);
            std::vector<TopicPartition> missing;
            for (const auto& tp : partitions)
                if (!assigned_.count(tp) && std::find(missing.begin(), missing.end(), tp) == missing.end())
                    missing.push_back(tp);
            if (!missing.empty())
                return fail(err, code::ILLEGAL_STATE,
                            "Cannot lose partitions that are not currently assigned: " + partition_names(missing));
            listener = listener_;
        }
        Error* e = nullptr;
        if (listener) e = run_listener(listener->lost ? listener->lost : listener->revoked, listener->self, partitions);
        {
            std::lock_guard<std::mutex> lock(mutex_);
            for (const auto& tp : partitions)
            {
                assigned_.erase(tp);
                records_.erase(tp);
            }
        }
        if (e) set_error(err, e);
    }

    void update_partitions(const std::string& topic, std::vector<PartitionInfo> infos)
    {
        std::lock_guard<std::mutex> lock(mutex_);
        metadata_[topic] = std::move(infos);
    }

    enum class Offsets { Beginning, End, Duration };

    void update_offsets(Offsets kind, const std::vector<std::pair<TopicPartition, int64_t>>& values)
    {
        std::lock_guard<std::mutex> lock(mutex_);
        auto& target = kind == Offsets::Beginning ? beginning_ : kind == Offsets::End ? end_ : duration_;
        for (const auto& entry : values) target[entry.first] = entry.second;
    }

    /// The scripted failures: of the next poll, or of the next commit (CommitSync) or offsets request
    /// (BeginningOffsets, EndOffsets).
    enum class Scripted { Poll, Offsets };

    /// Stores the error (owned; NULL clears) for the next call of that kind.
    void set_scripted_error(Scripted kind, Error* e)
    {
        {
            std::lock_guard<std::mutex> lock(mutex_);
            std::swap(kind == Scripted::Poll ? poll_error_ : offsets_error_, e);
        }
        delete e;   // the previous one, outside the lock: a managed exception's release may run
    }

    void set_max_poll_records(int64_t max)
    {
        std::lock_guard<std::mutex> lock(mutex_);
        max_poll_records_ = max;
    }

    int64_t last_poll_timeout()
    {
        std::lock_guard<std::mutex> lock(mutex_);
        return last_poll_timeout_ms_;
    }

    bool closed()
    {
        std::lock_guard<std::mutex> lock(mutex_);
        return closed_;
    }

private:
    enum class Mode { None, Topics, Pattern, Manual };
    enum class Pending { None, Beginning, End };

    /// An assigned partition: its position once known, or how to find it.
    struct Assigned {
        std::optional<int64_t> position;
        Pending pending = Pending::None;
        bool paused = false;
    };

    const Reset reset_;
    std::mutex mutex_;
    // ---- guarded by mutex_
    Mode mode_ = Mode::None;
    std::vector<std::string> topics_;
    std::optional<std::regex> pattern_;
    std::optional<RebalanceListener> listener_;
    std::map<TopicPartition, Assigned> assigned_;
    std::map<TopicPartition, std::deque<std::unique_ptr<ConsumerRecord>>> records_;
    std::map<TopicPartition, OffsetAndMetadata> committed_;
    std::map<TopicPartition, int64_t> beginning_, end_, duration_;
    std::map<std::string, std::vector<PartitionInfo>> metadata_;
    Error* poll_error_ = nullptr;
    Error* offsets_error_ = nullptr;
    int64_t max_poll_records_ = std::numeric_limits<int64_t>::max();
    int64_t last_poll_timeout_ms_ = -1;
    bool closed_ = false;

    bool subscribed() const { return mode_ == Mode::Topics || mode_ == Mode::Pattern; }

    bool subscribed_to_locked(const std::string& topic) const
    {
        if (mode_ == Mode::Topics) return std::binary_search(topics_.begin(), topics_.end(), topic);
        if (mode_ == Mode::Pattern) return std::regex_match(topic, *pattern_);
        return false;
    }

    std::vector<TopicPartition> assignment_locked() const
    {
        std::vector<TopicPartition> out;
        for (const auto& entry : assigned_) out.push_back(entry.first);
        return out;
    }

    /// The scripted offsets error (handed over, cleared), or NULL.
    Error* take_offsets_error_locked() { return std::exchange(offsets_error_, nullptr); }

    /// True when the position has to come from the reset strategy "none" (no seek, no committed offset).
    bool needs_reset_locked(const TopicPartition& tp, const Assigned& st) const
    {
        return reset_ == Reset::None && !st.position && st.pending == Pending::None && !committed_.count(tp);
    }

    static Error* no_offset_of(const TopicPartition& tp, const char* what)
    {
        return make_error(code::ILLEGAL_STATE, "The partition " + partition_name(tp) + " does not have " + what + ".");
    }

    /// Finds the position: a seek's, the committed offset, else the reset strategy's offset.
    Error* resolve_locked(const TopicPartition& tp, Assigned& st)
    {
        if (st.position && st.pending == Pending::None) return nullptr;
        const std::map<TopicPartition, int64_t>* source = nullptr;
        const char* what = nullptr;
        if (st.pending == Pending::Beginning)
        {
            source = &beginning_;
            what = "a beginning offset";
        }
        else if (st.pending == Pending::End)
        {
            source = &end_;
            what = "an end offset";
        }
        else if (auto it = committed_.find(tp); it != committed_.end())
        {
            st.position = it->second.offset;
            return nullptr;
        }
        else
        {
            switch (reset_)
            {
            case Reset::Earliest: source = &beginning_; what = "a beginning offset"; break;
            case Reset::Latest: source = &end_; what = "an end offset"; break;
            case Reset::ByDuration: source = &duration_; what = "a duration offset"; break;
            case Reset::None: return no_offset_error({tp});
            }
        }
        auto found = source->find(tp);
        if (found == source->end()) return no_offset_of(tp, what);
        st.position = found->second;
        st.pending = Pending::None;
        return nullptr;
    }

    std::vector<std::pair<TopicPartition, OffsetAndMetadata>> consumed_locked() const
    {
        std::vector<std::pair<TopicPartition, OffsetAndMetadata>> out;
        for (const auto& entry : assigned_)
            if (entry.second.position && entry.second.pending == Pending::None)
                out.emplace_back(entry.first, OffsetAndMetadata{*entry.second.position, -1, std::string()});
        return out;
    }

    void commit_locked(const std::vector<std::pair<TopicPartition, OffsetAndMetadata>>& offsets)
    {
        for (const auto& entry : offsets) committed_[entry.first] = entry.second;
    }

    void set_paused(const std::vector<TopicPartition>& partitions, bool paused, void** err)
    {
        std::lock_guard<std::mutex> lock(mutex_);
        if (closed_) return fail(err, code::ILLEGAL_STATE, k_closed);
        for (const auto& tp : partitions)
            if (!assigned_.count(tp)) return set_error(err, no_current_assignment(tp));
        for (const auto& tp : partitions) assigned_[tp].paused = paused;
    }

    void seek_to(const std::vector<TopicPartition>& partitions, Pending where, void** err)
    {
        std::lock_guard<std::mutex> lock(mutex_);
        if (closed_) return fail(err, code::ILLEGAL_STATE, k_closed);
        for (const auto& tp : partitions)
            if (!assigned_.count(tp)) return set_error(err, no_current_assignment(tp));
        for (const auto& tp : partitions) assigned_[tp].pending = where;
    }

    std::vector<std::pair<TopicPartition, int64_t>> lookup(const std::vector<TopicPartition>& partitions,
                                                           const std::map<TopicPartition, int64_t>& source,
                                                           const char* what, void** err)
    {
        std::lock_guard<std::mutex> lock(mutex_);
        if (closed_)
        {
            fail(err, code::ILLEGAL_STATE, k_closed);
            return {};
        }
        if (Error* e = take_offsets_error_locked())
        {
            set_error(err, e);
            return {};
        }
        std::vector<std::pair<TopicPartition, int64_t>> out;
        for (const auto& tp : partitions)
        {
            auto it = source.find(tp);
            if (it == source.end())
            {
                set_error(err, no_offset_of(tp, what));
                return {};
            }
            out.emplace_back(tp, it->second);
        }
        return out;
    }
};

/// ConsumerRecordOptionsBuilder: the record being described, and the headers given to setHeaders (borrowed until
/// build copies them).
struct RecordOptionsBuilder {
    ConsumerRecord record;
    const RecordHeaders* headers = nullptr;
};

/// ConsumerRecordOptions: a finished record description; ConsumerRecord_withOptions copies it.
struct RecordOptions {
    ConsumerRecord record;
};

MockConsumer* mock_of(void* m, void** err) { return need<MockConsumer>(m, err, "mock consumer"); }
RecordOptionsBuilder* builder_of(void* b, void** err) { return need<RecordOptionsBuilder>(b, err, "record options builder"); }

}  // namespace

}  // namespace kc

// ================================================================================================ exports

using namespace kc;

// ---------------------------------------------------------------------------------------------- creation

KAFKA_EXPORT void* kafka_consumer_MockConsumer_new_err(const char* autoOffsetReset, void** err)
{
    std::string text = autoOffsetReset ? autoOffsetReset : "null";
    std::string strategy = lower(text);
    const std::string prefix = "by_duration:";
    if (strategy == "earliest") return new MockConsumer(Reset::Earliest);
    if (strategy == "latest") return new MockConsumer(Reset::Latest);
    if (strategy == "none") return new MockConsumer(Reset::None);
    if (autoOffsetReset && strategy.compare(0, prefix.size(), prefix) == 0)
    {
        int64_t ms = 0;
        if (parse_iso_duration_ms(text.substr(prefix.size()), &ms)) return new MockConsumer(Reset::ByDuration);
        set_error(err, make_error(code::ILLEGAL_ARGUMENT,
                                  "Unable to parse duration string in by_duration offset reset strategy.",
                                  make_error(code::ILLEGAL_ARGUMENT, "Text cannot be parsed to a Duration")));
        return nullptr;
    }
    fail(err, code::ILLEGAL_ARGUMENT, "Unknown auto offset reset strategy: " + text);
    return nullptr;
}

KAFKA_EXPORT void* kafka_consumer_MockConsumer_asConsumer_err(void* m, void** err)
{
    MockConsumer* mock = mock_of(m, err);
    return mock ? static_cast<Consumer*>(mock) : nullptr;
}

KAFKA_EXPORT void kafka_consumer_MockConsumer_destroy_err(void* m, void**)
{
    MockConsumer* mock = static_cast<MockConsumer*>(m);
    if (!mock) return;
    mock->shutdown();
    delete mock;
}

// ---------------------------------------------------------------------------------------------- mock controls

KAFKA_EXPORT void kafka_consumer_MockConsumer_addRecord_err(void* m, void* cr, void** err)
{
    MockConsumer* mock = mock_of(m, err);
    ConsumerRecord* record = mock ? need<ConsumerRecord>(cr, err, "consumer record") : nullptr;
    if (record) mock->add_record(*record, err);
}

KAFKA_EXPORT void kafka_consumer_MockConsumer_rebalance_err(void* m, void* partitions, void** err)
{
    if (MockConsumer* mock = mock_of(m, err)) mock->rebalance(copy_topic_partitions(partitions), err);
}

KAFKA_EXPORT void kafka_consumer_MockConsumer_losePartitions_err(void* m, void* partitions, void** err)
{
    if (MockConsumer* mock = mock_of(m, err)) mock->lose_partitions(copy_topic_partitions(partitions), err);
}

KAFKA_EXPORT void kafka_consumer_MockConsumer_rebalanceCb_cb(void* m, void* partitions, consumer_void_cb cb,
                                                             void* opaque)
{
    void* e = nullptr;
    kafka_consumer_MockConsumer_rebalance_err(m, partitions, &e);
    finish_void(static_cast<MockConsumer*>(m), e, cb, opaque);
}

KAFKA_EXPORT void kafka_consumer_MockConsumer_losePartitionsCb_cb(void* m, void* partitions, consumer_void_cb cb,
                                                                  void* opaque)
{
    void* e = nullptr;
    kafka_consumer_MockConsumer_losePartitions_err(m, partitions, &e);
    finish_void(static_cast<MockConsumer*>(m), e, cb, opaque);
}

KAFKA_EXPORT void kafka_consumer_MockConsumer_updatePartitions_err(void* m, const char* topic, void* partitions,
                                                                   void** err)
{
    MockConsumer* mock = mock_of(m, err);
    if (!mock) return;
    std::vector<PartitionInfo> infos;
    for (void* item : items_of(partitions))
        if (item) infos.push_back(*static_cast<PartitionInfo*>(item));
    mock->update_partitions(to_string(topic), std::move(infos));
}

KAFKA_EXPORT void kafka_consumer_MockConsumer_updateBeginningOffsets_err(void* m, void* offsets, void** err)
{
    if (MockConsumer* mock = mock_of(m, err)) mock->update_offsets(MockConsumer::Offsets::Beginning, copy_long_map(offsets));
}

KAFKA_EXPORT void kafka_consumer_MockConsumer_updateEndOffsets_err(void* m, void* offsets, void** err)
{
    if (MockConsumer* mock = mock_of(m, err)) mock->update_offsets(MockConsumer::Offsets::End, copy_long_map(offsets));
}

KAFKA_EXPORT void kafka_consumer_MockConsumer_updateDurationOffsets_err(void* m, void* offsets, void** err)
{
    if (MockConsumer* mock = mock_of(m, err)) mock->update_offsets(MockConsumer::Offsets::Duration, copy_long_map(offsets));
}

KAFKA_EXPORT void kafka_consumer_MockConsumer_setPollError_err(void* m, void* error, void** err)
{
    MockConsumer* mock = mock_of(m, err);
    if (mock) mock->set_scripted_error(MockConsumer::Scripted::Poll, static_cast<Error*>(error));
    else delete static_cast<Error*>(error);
}

KAFKA_EXPORT void kafka_consumer_MockConsumer_setOffsetsError_err(void* m, void* error, void** err)
{
    MockConsumer* mock = mock_of(m, err);
    if (mock) mock->set_scripted_error(MockConsumer::Scripted::Offsets, static_cast<Error*>(error));
    else delete static_cast<Error*>(error);
}

KAFKA_EXPORT void kafka_consumer_MockConsumer_scheduleNopPollTask_err(void* m, void** err)
{
    mock_of(m, err);   // the scheduled task would do nothing: only the mock is checked
}

KAFKA_EXPORT void kafka_consumer_MockConsumer_setMaxPollRecords_err(void* m, int64_t max, void** err)
{
    if (MockConsumer* mock = mock_of(m, err)) mock->set_max_poll_records(max);
}

KAFKA_EXPORT int64_t kafka_consumer_MockConsumer_lastPollTimeout_err(void* m, void** err)
{
    MockConsumer* mock = mock_of(m, err);
    return mock ? mock->last_poll_timeout() : -1;
}

KAFKA_EXPORT int8_t kafka_consumer_MockConsumer_closed_err(void* m, void** err)
{
    MockConsumer* mock = mock_of(m, err);
    return mock && mock->closed() ? 1 : 0;
}

// ---------------------------------------------------------------------------------------------- record builder

KAFKA_EXPORT void* kafka_consumer_ConsumerRecordOptionsBuilder_new_err(void**)
{
    auto* b = new RecordOptionsBuilder();
    b->record.timestamp_type = timestamp_type_token(TimestampType::NoTimestamp);
    return b;
}

KAFKA_EXPORT void kafka_consumer_ConsumerRecordOptionsBuilder_setTopic_err(void* b, const char* topic, void** err)
{
    if (RecordOptionsBuilder* builder = builder_of(b, err)) builder->record.topic = to_string(topic);
}

KAFKA_EXPORT void kafka_consumer_ConsumerRecordOptionsBuilder_setPartition_err(void* b, int32_t partition, void** err)
{
    if (RecordOptionsBuilder* builder = builder_of(b, err)) builder->record.partition = partition;
}

KAFKA_EXPORT void kafka_consumer_ConsumerRecordOptionsBuilder_setOffset_err(void* b, int64_t offset, void** err)
{
    if (RecordOptionsBuilder* builder = builder_of(b, err)) builder->record.offset = offset;
}

KAFKA_EXPORT void kafka_consumer_ConsumerRecordOptionsBuilder_setTimestamp_err(void* b, int64_t timestamp, void** err)
{
    if (RecordOptionsBuilder* builder = builder_of(b, err)) builder->record.timestamp = timestamp;
}

KAFKA_EXPORT void kafka_consumer_ConsumerRecordOptionsBuilder_setTimestampType_err(void* b, void* token, void** err)
{
    if (RecordOptionsBuilder* builder = builder_of(b, err))
        builder->record.timestamp_type = static_cast<const TimestampTypeToken*>(token);
}

KAFKA_EXPORT void kafka_consumer_ConsumerRecordOptionsBuilder_setSerializedKeySize_err(void* b, int32_t size, void** err)
{
    if (RecordOptionsBuilder* builder = builder_of(b, err)) builder->record.serialized_key_size = size;
}

KAFKA_EXPORT void kafka_consumer_ConsumerRecordOptionsBuilder_setSerializedValueSize_err(void* b, int32_t size,
                                                                                         void** err)
{
    if (RecordOptionsBuilder* builder = builder_of(b, err)) builder->record.serialized_value_size = size;
}

KAFKA_EXPORT void kafka_consumer_ConsumerRecordOptionsBuilder_setKey_err(void* b, void* key, void** err)
{
    if (RecordOptionsBuilder* builder = builder_of(b, err)) builder->record.key_ptr = key;   // a slot id, kept as is
}

KAFKA_EXPORT void kafka_consumer_ConsumerRecordOptionsBuilder_setValue_err(void* b, void* value, void** err)
{
    if (RecordOptionsBuilder* builder = builder_of(b, err)) builder->record.value_ptr = value;
}

KAFKA_EXPORT void kafka_consumer_ConsumerRecordOptionsBuilder_setLeaderEpoch_err(void* b, int32_t epoch, void** err)
{
    if (RecordOptionsBuilder* builder = builder_of(b, err)) builder->record.leader_epoch = epoch;
}

KAFKA_EXPORT void kafka_consumer_ConsumerRecordOptionsBuilder_setDeliveryCount_err(void* b, int16_t count, void** err)
{
    if (RecordOptionsBuilder* builder = builder_of(b, err)) builder->record.delivery_count = count;
}

KAFKA_EXPORT void kafka_consumer_ConsumerRecordOptionsBuilder_setHeaders_err(void* b, void* headers, void** err)
{
    if (RecordOptionsBuilder* builder = builder_of(b, err)) builder->headers = static_cast<RecordHeaders*>(headers);
}

KAFKA_EXPORT void* kafka_consumer_ConsumerRecordOptionsBuilder_build_err(void* b, void** err)
{
    RecordOptionsBuilder* builder = builder_of(b, err);
    if (!builder) return nullptr;
    auto* options = new RecordOptions{builder->record};
    options->record.headers = builder->headers ? *builder->headers : RecordHeaders();
    return options;
}

KAFKA_EXPORT void kafka_consumer_ConsumerRecordOptionsBuilder_destroy_err(void* b, void**)
{
    delete static_cast<RecordOptionsBuilder*>(b);
}

KAFKA_EXPORT void kafka_consumer_ConsumerRecordOptions_destroy_err(void* options, void**)
{
    delete static_cast<RecordOptions*>(options);
}

KAFKA_EXPORT void* kafka_consumer_ConsumerRecord_withOptions_err(void* options, void** err)
{
    RecordOptions* o = need<RecordOptions>(options, err, "consumer record options");
    return o ? new ConsumerRecord(o->record) : nullptr;
}
