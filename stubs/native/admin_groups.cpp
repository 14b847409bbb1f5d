// Stand-in for the native client core `confluent_kafka`, written for this project: the admin operations on
// consumer groups (ListGroups, DescribeConsumerGroups, DescribeClassicGroups, the group offsets operations,
// DeleteConsumerGroups, RemoveMembersFromConsumerGroup) and on transactions and producers (DescribeTransactions,
// ListTransactions, FenceProducers, DescribeProducers, AbortTransaction, ForceTerminateTransaction), over the
// groups and transactions that consumers and producers keep in the in-memory cluster (cluster.h). All of its state
// is in the process.
//
// Coordinators: a group id or a transactional id is coordinated by the broker its hash picks (coordinator_of), the
// same broker for every operation. A group made by the consumers here has the type of the group.protocol its first
// member joined with (CONSUMER or CLASSIC), the protocol type "consumer" and the assignor "range" (consumer.cpp); a
// group that only has committed offsets is CLASSIC with no protocol type (a simple consumer group). A producer's
// state on a partition (what DescribeProducers reports) is derived from the partition's log.
#include "admin.h"

#include <algorithm>
#include <regex>

namespace kc {

/// Codes of the managed ErrorClasses table used here (besides core.h's and admin.h's code::*).
namespace groups_code {
constexpr int32_t NOT_LEADER_OR_FOLLOWER = 6;
constexpr int32_t UNKNOWN_MEMBER_ID = 25;
constexpr int32_t INVALID_PRODUCER_EPOCH = 47;
constexpr int32_t GROUP_NOT_EMPTY = 68;
constexpr int32_t GROUP_ID_NOT_FOUND = 69;
constexpr int32_t GROUP_SUBSCRIBED_TO_TOPIC = 86;
constexpr int32_t TRANSACTIONAL_ID_NOT_FOUND = 105;
}  // namespace groups_code

// Everything below is file-local (the model objects too: other files may use the same names).
namespace {

/// The broker that coordinates a group id or a transactional id (FNV-1a of the id over the brokers).
int32_t coordinator_of(const Cluster& cluster, const std::string& id)
{
    uint32_t h = fnv1a(reinterpret_cast<const uint8_t*>(id.data()), id.size());
    return cluster.brokers[h % cluster.brokers.size()].id;
}

// ---------------------------------------------------------------------------------------------- transaction objects

/// TransactionState singleton; codes as TransactionMarshal reads them: 0 Ongoing, 1 PrepareAbort,
/// 2 PrepareCommit, 3 CompleteAbort, 4 CompleteCommit, 5 Empty, 6 PrepareEpochFence, 7 Unknown.
struct TxnStateToken {
    int32_t code;
};

const TxnStateToken* txn_state_token(int32_t code)
{
    static const TxnStateToken tokens[] = {{0}, {1}, {2}, {3}, {4}, {5}, {6}, {7}};
    return &tokens[code >= 0 && code <= 7 ? code : 7];
}

int32_t txn_state_code(TxnState state)
{
    switch (state)
    {
    case TxnState::Ongoing: return 0;
    case TxnState::PrepareAbort: return 1;
    case TxnState::PrepareCommit: return 2;
    case TxnState::CompleteAbort: return 3;
    case TxnState::CompleteCommit: return 4;
    case TxnState::Empty: return 5;
    case TxnState::PrepareEpochFence: return 6;
    case TxnState::Dead: return 7;
    }
    return 7;
}

/// An element of a ListTransactions listing.
struct TransactionListing {
    std::string transactional_id;
    int64_t producer_id = -1;
    const TxnStateToken* state = nullptr;
};

/// The value of a DescribeTransactions future.
struct TransactionDescription {
    int32_t coordinator_id = -1;
    const TxnStateToken* state = nullptr;
    int64_t producer_id = -1;
    int32_t producer_epoch = -1;
    int64_t timeout_ms = 0;
    int64_t start_ms = -1;   // -1 = no open transaction
    std::vector<TopicPartition> partitions;
};

/// One active producer of a partition (DescribeProducers).
struct ProducerStateInfo {
    int64_t producer_id = -1;
    int32_t producer_epoch = -1;
    int32_t last_sequence = -1;
    int64_t last_timestamp = -1;
    int32_t coordinator_epoch = -1;          // -1 = none (no marker written for it yet)
    int64_t current_txn_start_offset = -1;   // -1 = no open transaction on the partition
};

/// The value of a DescribeProducers future.
struct PartitionProducerState {
    std::vector<ProducerStateInfo> producers;
};

/// AbortTransactionSpecNew.
struct AbortTransactionSpec {
    TopicPartition tp;
    int64_t producer_id = -1;
    int16_t producer_epoch = -1;
    int32_t coordinator_epoch = -1;
};

/// The producers that wrote to a partition, from its log, in the order they first appear. Sequence numbers count
/// a producer's data records at its latest epoch (they start at 0 with each epoch).
PartitionProducerState producers_of(const Partition& p)
{
    PartitionProducerState state;
    for (const LogRecord& r : p.log)
    {
        if (r.producer_id < 0) continue;
        auto it = std::find_if(state.producers.begin(), state.producers.end(),
                               [&](const ProducerStateInfo& s) { return s.producer_id == r.producer_id; });
        if (it == state.producers.end())
        {
            state.producers.push_back(ProducerStateInfo{});
            it = state.producers.end() - 1;
            it->producer_id = r.producer_id;
        }
        if (r.producer_epoch != it->producer_epoch)
        {
            it->producer_epoch = r.producer_epoch;
            it->last_sequence = -1;
        }
        if (r.control == ControlKind::None) ++it->last_sequence;
        else it->coordinator_epoch = 0;
        it->last_timestamp = r.timestamp;
    }
    for (auto& s : state.producers)
    {
        auto open = p.open_txns.find(s.producer_id);
        if (open != p.open_txns.end()) s.current_txn_start_offset = open->second;
    }
    return state;
}

/// Bumps the epoch of a transactional id (a new producer id once the epoch is exhausted), so that its current
/// producer is fenced, and aborts its open transaction (the markers carry the new epoch): the state becomes
/// CompleteAbort, or Empty when no transaction was open.
void fence(Cluster& cluster, TransactionState& txn)
{
    bool open = txn.state == TxnState::Ongoing;
    txn.state = TxnState::PrepareEpochFence;
    cluster.bump_epoch(txn);
    if (open) cluster.end_transaction(txn, false);
    else txn.state = TxnState::Empty;
    cluster.changed.notify_all();
}

std::string no_transactional_id(const std::string& id)
{
    return "The transactional id " + id + " is not known to its coordinator";
}


// ---------------------------------------------------------------------------------------------- group objects

/// GroupState singleton (also read as a ClassicGroupState); codes as GroupMarshal reads them: 0 Unknown,
/// 1 PreparingRebalance, 2 CompletingRebalance, 3 Stable, 4 Dead, 5 Empty, 6 Assigning, 7 Reconciling, 8 NotReady.
struct GroupStateToken {
    int32_t code;
};

const GroupStateToken* group_state_token(int32_t code)
{
    static const GroupStateToken tokens[] = {{0}, {1}, {2}, {3}, {4}, {5}, {6}, {7}, {8}};
    return &tokens[code >= 0 && code <= 8 ? code : 0];
}

int32_t group_state_code(GroupState state)
{
    switch (state)
    {
    case GroupState::PreparingRebalance: return 1;
    case GroupState::CompletingRebalance: return 2;
    case GroupState::Stable: return 3;
    case GroupState::Dead: return 4;
    case GroupState::Empty: return 5;
    }
    return 0;
}

/// GroupType singleton: 0 Unknown, 1 Consumer, 2 Classic, 3 Share, 4 Streams.
struct GroupTypeToken {
    int32_t code;
};

const GroupTypeToken* group_type_token(int32_t code)
{
    static const GroupTypeToken tokens[] = {{0}, {1}, {2}, {3}, {4}};
    return &tokens[code >= 0 && code <= 4 ? code : 0];
}

/// The codes of a borrowed list of state/type singletons (NULL elements skipped).
template <class Token> std::vector<int32_t> codes_of(void* list)
{
    std::vector<int32_t> codes;
    for (void* item : items_of(list))
        if (item) codes.push_back(static_cast<Token*>(item)->code);
    return codes;
}

/// The operations a describe reports when asked (READ, DELETE, DESCRIBE, DESCRIBE_CONFIGS, ALTER_CONFIGS).
const std::vector<int8_t> GROUP_OPERATIONS = {3, 6, 8, 10, 11};

/// An element of a ListGroups listing.
struct GroupListing {
    std::string group_id;
    const GroupTypeToken* type = nullptr;
    std::string protocol_type;
    const GroupStateToken* state = nullptr;
};

/// A member's assignment (MemberDescriptionAssignment, borrowed from its member).
struct MemberAssignment {
    std::vector<TopicPartition> partitions;
};

struct MemberDescription {
    std::string member_id;
    std::optional<std::string> group_instance_id;
    std::string client_id;
    std::string host;
    MemberAssignment assignment;
};

/// The value of a DescribeConsumerGroups or DescribeClassicGroups future.
struct GroupDescription {
    std::string group_id;
    bool simple = false;                 // no protocol type: a group that only has committed offsets
    std::string protocol_type;           // "consumer", or ""
    std::string protocol;                // the assignor ("range"), or ""
    int32_t type = 2;                    // the group's GroupType code
    const GroupStateToken* state = nullptr;
    Node coordinator;
    std::vector<MemberDescription> members;
    std::optional<std::vector<int8_t>> authorized_operations;   // nullopt = not requested
};

/// MemberToRemoveNew: a static member, by its group instance id.
struct MemberToRemove {
    std::string group_instance_id;
};

/// ListConsumerGroupOffsetsSpecNew; no partitions set = all the group's committed offsets.
struct ListConsumerGroupOffsetsSpec {
    std::optional<std::vector<TopicPartition>> partitions;
};

/// The group of an id, NULL when the cluster has none. Members whose consumer closed without leaving are dropped
/// first once their session timed out (the coordinator's session expiry; the group then rebalances).
Group* find_group(Cluster& cluster, const std::string& id)
{
    auto it = cluster.groups.find(id);
    if (it == cluster.groups.end()) return nullptr;
    expire_orphans(cluster, it->second);
    return &it->second;
}

GroupDescription describe_group(const Cluster& cluster, const Group& g, bool authorized_operations)
{
    GroupDescription d;
    d.group_id = g.id;
    d.simple = g.protocol_type.empty();
    d.protocol_type = g.protocol_type;
    d.protocol = g.protocol;
    d.type = g.type;
    d.state = group_state_token(group_state_code(g.state));
    d.coordinator = cluster.node(coordinator_of(cluster, g.id));
    for (const auto& m : g.members)
        d.members.push_back(MemberDescription{m.member_id, m.group_instance_id, m.client_id, m.host,
                                              MemberAssignment{m.assignment}});
    if (authorized_operations) d.authorized_operations = GROUP_OPERATIONS;
    return d;
}

/// True when a member of the group subscribes to the topic.
bool subscribed(const Group& g, const std::string& topic)
{
    for (const auto& m : g.members)
        if (std::find(m.subscription.begin(), m.subscription.end(), topic) != m.subscription.end()) return true;
    return false;
}

std::string no_group(const std::string& id) { return "Group " + id + " not found."; }


}  // namespace

}  // namespace kc

// ================================================================================================ exports

using namespace kc;

// ---------------------------------------------------------------------------------------------- transaction objects

#define KC_TXN_STATE(method, code_)                                                                   \
    KAFKA_EXPORT void* kafka_admin_TransactionState_##method##_err(void**)                            \
    {                                                                                                 \
        return const_cast<TxnStateToken*>(txn_state_token(code_));                                    \
    }
KC_TXN_STATE(ongoing, 0)
KC_TXN_STATE(prepareAbort, 1)
KC_TXN_STATE(prepareCommit, 2)
KC_TXN_STATE(completeAbort, 3)
KC_TXN_STATE(completeCommit, 4)
KC_TXN_STATE(empty, 5)
KC_TXN_STATE(prepareEpochFence, 6)
KC_TXN_STATE(unknown, 7)
#undef KC_TXN_STATE

KAFKA_EXPORT int32_t kafka_admin_TransactionState__enum_err(void* state, void** err)
{
    auto* s = need<TxnStateToken>(state, err, "transaction state");
    return s ? s->code : 7;
}

KAFKA_EXPORT const char* kafka_admin_TransactionListing_transactionalId_err(void* listing, void** err)
{
    auto* l = need<TransactionListing>(listing, err, "transaction listing");
    return l ? l->transactional_id.c_str() : nullptr;
}

KAFKA_EXPORT int64_t kafka_admin_TransactionListing_producerId_err(void* listing, void** err)
{
    auto* l = need<TransactionListing>(listing, err, "transaction listing");
    return l ? l->producer_id : -1;
}

KAFKA_EXPORT void* kafka_admin_TransactionListing_state_err(void* listing, void** err)
{
    auto* l = need<TransactionListing>(listing, err, "transaction listing");
    return l ? const_cast<TxnStateToken*>(l->state) : nullptr;
}

KAFKA_EXPORT int32_t kafka_admin_TransactionDescription_coordinatorId_err(void* description, void** err)
{
    auto* d = need<TransactionDescription>(description, err, "transaction description");
    return d ? d->coordinator_id : -1;
}

KAFKA_EXPORT void* kafka_admin_TransactionDescription_state_err(void* description, void** err)
{
    auto* d = need<TransactionDescription>(description, err, "transaction description");
    return d ? const_cast<TxnStateToken*>(d->state) : nullptr;
}

KAFKA_EXPORT int64_t kafka_admin_TransactionDescription_producerId_err(void* description, void** err)
{
    auto* d = need<TransactionDescription>(description, err, "transaction description");
    return d ? d->producer_id : -1;
}

KAFKA_EXPORT int32_t kafka_admin_TransactionDescription_producerEpoch_err(void* description, void** err)
{
    auto* d = need<TransactionDescription>(description, err, "transaction description");
    return d ? d->producer_epoch : -1;
}

KAFKA_EXPORT int64_t kafka_admin_TransactionDescription_transactionTimeoutMs_err(void* description, void** err)
{
    auto* d = need<TransactionDescription>(description, err, "transaction description");
    return d ? d->timeout_ms : 0;
}

KAFKA_EXPORT int64_t kafka_admin_TransactionDescription_transactionStartTimeMs_err(void* description, void** err)
{
    auto* d = need<TransactionDescription>(description, err, "transaction description");
    return d ? d->start_ms : -1;
}

/// An owned list of TopicPartition copies.
KAFKA_EXPORT void* kafka_admin_TransactionDescription_topicPartitions_err(void* description, void** err)
{
    auto* d = need<TransactionDescription>(description, err, "transaction description");
    return d ? new_topic_partition_list(d->partitions) : nullptr;
}

/// An owned list (not owning its elements) of the state's ProducerState* objects.
KAFKA_EXPORT void* kafka_admin_PartitionProducerState_activeProducers_err(void* state, void** err)
{
    auto* s = need<PartitionProducerState>(state, err, "partition producer state");
    if (!s) return nullptr;
    return borrowed_list(s->producers);
}

#define KC_PRODUCER_STATE(method, ctype, field, none)                                                 \
    KAFKA_EXPORT ctype kafka_admin_ProducerState_##method##_err(void* state, void** err)             \
    {                                                                                                 \
        auto* s = need<ProducerStateInfo>(state, err, "producer state");                              \
        return s ? s->field : none;                                                                   \
    }
KC_PRODUCER_STATE(producerId, int64_t, producer_id, -1)
KC_PRODUCER_STATE(producerEpoch, int32_t, producer_epoch, -1)
KC_PRODUCER_STATE(lastSequence, int32_t, last_sequence, -1)
KC_PRODUCER_STATE(lastTimestamp, int64_t, last_timestamp, -1)
KC_PRODUCER_STATE(coordinatorEpoch, int32_t, coordinator_epoch, -1)
KC_PRODUCER_STATE(currentTransactionStartOffset, int64_t, current_txn_start_offset, -1)
#undef KC_PRODUCER_STATE

KAFKA_EXPORT void* kafka_admin_AbortTransactionSpec_new_err(void* topicPartition, int64_t producerId,
                                                           int16_t producerEpoch, int32_t coordinatorEpoch, void** err)
{
    auto* tp = need<TopicPartition>(topicPartition, err, "topic partition");
    return tp ? new AbortTransactionSpec{*tp, producerId, producerEpoch, coordinatorEpoch} : nullptr;
}

KAFKA_EXPORT void kafka_admin_AbortTransactionSpec_destroy_err(void* spec, void**)
{
    delete static_cast<AbortTransactionSpec*>(spec);
}

// ---------------------------------------------------------------------------------------------- DescribeTransactions

KC_ADMIN_OPTIONS(DescribeTransactions)
KC_ADMIN_RESULT_DESTROY(DescribeTransactions)

KAFKA_EXPORT void* kafka_admin_DescribeTransactionsResult_description_err(void* result, void* key, void** err)
{
    return result_future(result, "description", ResultKey::of_string(to_string(static_cast<const char*>(key))), err);
}

/// Futures "description" by transactional id: a TransactionDescription*; an unknown id fails with
/// TRANSACTIONAL_ID_NOT_FOUND.
KAFKA_EXPORT void* kafka_admin_Admin_describeTransactionsWithOptions_err(void* admin, void* transactionalIds, void* options,
                                                                         void** err)
{
    std::vector<std::string> ids = copy_strings(transactionalIds);
    return run_admin_op(admin, options, err, [&](AdminOp& op) {
        for (const auto& id : ids)
        {
            ResultKey key = ResultKey::of_string(id);
            auto it = op.cluster.transactions.find(id);
            if (it == op.cluster.transactions.end())
            {
                op.fail("description", key, groups_code::TRANSACTIONAL_ID_NOT_FOUND, no_transactional_id(id));
                continue;
            }
            const TransactionState& txn = it->second;
            auto* d = new TransactionDescription();
            d->coordinator_id = coordinator_of(op.cluster, id);
            d->state = txn_state_token(txn_state_code(txn.state));
            d->producer_id = txn.producer_id;
            d->producer_epoch = txn.producer_epoch;
            d->timeout_ms = txn.timeout_ms;
            d->start_ms = txn.start_ms;
            d->partitions.assign(txn.partitions.begin(), txn.partitions.end());
            op.ok("description", key, d, delete_as<TransactionDescription>);
        }
    });
}

// ---------------------------------------------------------------------------------------------- ListTransactions

KC_ADMIN_OPTIONS(ListTransactions)
KC_ADMIN_LONG_SETTER(ListTransactions, filterOnDuration, "duration")
KC_ADMIN_RESULT_DESTROY(ListTransactions)
KC_ADMIN_OWNED_ACCESSOR(ListTransactions, byBrokerId, "byBrokerId")

KAFKA_EXPORT void kafka_admin_ListTransactionsOptions_filterStates_err(void* options, void* list, void** err)
{
    auto* o = need<AdminOptions>(options, err, "options");
    if (!o) return;
    o->set("states", codes_of<TxnStateToken>(list));
}

KAFKA_EXPORT void kafka_admin_ListTransactionsOptions_filterProducerIds_err(void* options, void* producerIds, void** err)
{
    auto* o = need<AdminOptions>(options, err, "options");
    if (!o) return;
    o->set("producerIds", copy_items<int64_t>(producerIds));
}

KAFKA_EXPORT void kafka_admin_ListTransactionsOptions_filterOnTransactionalIdPattern_err(void* options,
                                                                                        const char* pattern, void** err)
{
    if (auto* o = need<AdminOptions>(options, err, "options")) o->set("pattern", to_string(pattern));
}

/// One future "byBrokerId": a Map int32_t* broker id -> future handle (settled, borrowed from the map) of a List of
/// TransactionListing*, one entry per broker, each listing the transactional ids it coordinates that pass the
/// filters (states, producer ids, transactional id pattern as a whole-id regular expression, duration: open for at
/// least that many ms). An invalid pattern fails the request's future with ILLEGAL_ARGUMENT.
KAFKA_EXPORT void* kafka_admin_Admin_listTransactionsWithOptions_err(void* admin, void* options, void** err)
{
    return run_admin_op(admin, options, err, [&](AdminOp& op) {
        auto states = op.options.get<std::vector<int32_t>>("states", {});
        auto producer_ids = op.options.get<std::vector<int64_t>>("producerIds", {});
        int64_t duration = op.options.get<int64_t>("duration", -1);
        std::string pattern_text = op.options.get<std::string>("pattern", "");
        std::optional<std::regex> pattern;
        if (!pattern_text.empty())
        {
            try
            {
                pattern.emplace(pattern_text);
            }
            catch (const std::regex_error&)
            {
                op.fail("byBrokerId", ResultKey::none(), code::ILLEGAL_ARGUMENT,
                        "Invalid transactional id pattern: " + pattern_text);
                return;
            }
        }
        int64_t now = now_ms();
        Map* by_broker = new Map(delete_as<int32_t>, delete_future_handle);
        for (const Broker& b : op.cluster.brokers)
        {
            List* listings = new List(delete_as<TransactionListing>);
            for (const auto& entry : op.cluster.transactions)
            {
                const TransactionState& txn = entry.second;
                int32_t state = txn_state_code(txn.state);
                if (coordinator_of(op.cluster, entry.first) != b.id) continue;
                if (!states.empty() && std::find(states.begin(), states.end(), state) == states.end()) continue;
                if (!producer_ids.empty() &&
                    std::find(producer_ids.begin(), producer_ids.end(), txn.producer_id) == producer_ids.end())
                    continue;
                if (duration >= 0 && (txn.start_ms < 0 || now - txn.start_ms < duration)) continue;
                if (pattern && !std::regex_match(entry.first, *pattern)) continue;
                listings->items.push_back(new TransactionListing{entry.first, txn.producer_id, txn_state_token(state)});
            }
            auto inner = new_future(op.admin.queue);
            inner->settle_value(listings, delete_as<List>);
            by_broker->entries.emplace_back(new int32_t(b.id), future_handle(inner));
        }
        op.ok("byBrokerId", ResultKey::none(), by_broker, delete_as<Map>);
    });
}

// ---------------------------------------------------------------------------------------------- FenceProducers

KC_ADMIN_OPTIONS(FenceProducers)
KC_ADMIN_RESULT_DESTROY(FenceProducers)

KAFKA_EXPORT void* kafka_admin_FenceProducersResult_producerId_err(void* result, void* key, void** err)
{
    return result_future(result, "producerId", ResultKey::of_string(to_string(static_cast<const char*>(key))), err);
}

KAFKA_EXPORT void* kafka_admin_FenceProducersResult_epochId_err(void* result, void* key, void** err)
{
    return result_future(result, "epochId", ResultKey::of_string(to_string(static_cast<const char*>(key))), err);
}

/// Futures by transactional id: "producerId" an int64_t*, "epochId" an int16_t*, the new producer id and epoch
/// (fence() bumps the epoch and aborts the open transaction, so the producer's next transactional call fails with
/// PRODUCER_FENCED). An unknown id fails with TRANSACTIONAL_ID_NOT_FOUND.
KAFKA_EXPORT void* kafka_admin_Admin_fenceProducersWithOptions_err(void* admin, void* transactionalIds, void* options,
                                                                   void** err)
{
    std::vector<std::string> ids = copy_strings(transactionalIds);
    return run_admin_op(admin, options, err, [&](AdminOp& op) {
        for (const auto& id : ids)
        {
            ResultKey key = ResultKey::of_string(id);
            auto it = op.cluster.transactions.find(id);
            if (it == op.cluster.transactions.end())
            {
                op.fail("producerId", key, groups_code::TRANSACTIONAL_ID_NOT_FOUND, no_transactional_id(id));
                continue;
            }
            fence(op.cluster, it->second);
            op.ok("producerId", key, new int64_t(it->second.producer_id), delete_as<int64_t>);
            op.ok("epochId", key, new int16_t(it->second.producer_epoch), delete_as<int16_t>);
        }
    });
}

// ---------------------------------------------------------------------------------------------- DescribeProducers

KC_ADMIN_OPTIONS(DescribeProducers)
KC_ADMIN_INT_SETTER(DescribeProducers, setBrokerId, "brokerId")
KC_ADMIN_RESULT_DESTROY(DescribeProducers)

KAFKA_EXPORT void* kafka_admin_DescribeProducersResult_partitionResult_err(void* result, void* key, void** err)
{
    auto* tp = need<TopicPartition>(key, err, "topic partition");
    return tp ? result_future(result, "partitionResult", ResultKey::of_topic_partition(*tp), err) : nullptr;
}

/// Futures "partitionResult" by TopicPartition: a PartitionProducerState* (producers_of its log). An unknown
/// partition fails with UNKNOWN_TOPIC_OR_PARTITION; with brokerId set, a partition that broker does not lead fails
/// with NOT_LEADER_OR_FOLLOWER.
KAFKA_EXPORT void* kafka_admin_Admin_describeProducers_err(void* admin, void* partitions, void* options, void** err)
{
    std::vector<TopicPartition> tps = copy_topic_partitions(partitions);
    return run_admin_op(admin, options, err, [&](AdminOp& op) {
        bool by_broker = op.options.has("brokerId");
        int32_t broker = op.options.get<int32_t>("brokerId", -1);
        for (const auto& tp : tps)
        {
            ResultKey key = ResultKey::of_topic_partition(tp);
            const Partition* p = op.cluster.find_partition(tp);
            if (!p)
                op.fail("partitionResult", key, code::UNKNOWN_TOPIC_OR_PARTITION,
                        "This server does not host this topic-partition: " + partition_name(tp));
            else if (by_broker && p->leader != broker)
                op.fail("partitionResult", key, groups_code::NOT_LEADER_OR_FOLLOWER,
                        "Broker " + std::to_string(broker) + " is not the leader of " + partition_name(tp));
            else
                op.ok("partitionResult", key, new PartitionProducerState(producers_of(*p)),
                      delete_as<PartitionProducerState>);
        }
    });
}

// ---------------------------------------------------------------------------------------------- AbortTransaction

KC_ADMIN_OPTIONS(AbortTransaction)
KC_ADMIN_RESULT_DESTROY(AbortTransaction)
KC_ADMIN_OWNED_ACCESSOR(AbortTransaction, all, "all")

/// One future "all": writes an abort marker for the spec's producer on the partition (its open records there
/// become aborted and its open transaction there ends). An unknown partition fails with UNKNOWN_TOPIC_OR_PARTITION;
/// an epoch older than the one the producer last wrote there with fails with INVALID_PRODUCER_EPOCH.
KAFKA_EXPORT void* kafka_admin_Admin_abortTransaction_err(void* admin, void* spec, void* options, void** err)
{
    auto* s = need<AbortTransactionSpec>(spec, err, "abort transaction spec");
    if (!s) return nullptr;
    AbortTransactionSpec request = *s;
    return run_admin_op(admin, options, err, [&](AdminOp& op) {
        Partition* p = op.cluster.find_partition(request.tp);
        if (!p)
        {
            op.fail("all", ResultKey::none(), code::UNKNOWN_TOPIC_OR_PARTITION,
                    "This server does not host this topic-partition: " + partition_name(request.tp));
            return;
        }
        for (const auto& producer : producers_of(*p).producers)
        {
            if (producer.producer_id == request.producer_id && request.producer_epoch < producer.producer_epoch)
            {
                op.fail("all", ResultKey::none(), groups_code::INVALID_PRODUCER_EPOCH,
                        "Producer " + std::to_string(request.producer_id) + " has epoch " +
                            std::to_string(producer.producer_epoch) + " on " + partition_name(request.tp) +
                            ", newer than the marker's epoch " + std::to_string(request.producer_epoch));
                return;
            }
        }
        op.cluster.write_marker(*p, request.producer_id, request.producer_epoch, false);
        op.ok("all", ResultKey::none());
    });
}

// ---------------------------------------------------------------------------------------------- ForceTerminateTransaction

KC_ADMIN_OPTIONS(TerminateTransaction)
KC_ADMIN_RESULT_DESTROY(TerminateTransaction)
KC_ADMIN_OWNED_ACCESSOR(TerminateTransaction, result, "result")

/// One future "result": fences the transactional id (fence(): its open transaction is aborted and its producer
/// fenced). An unknown id fails with TRANSACTIONAL_ID_NOT_FOUND.
KAFKA_EXPORT void* kafka_admin_Admin_terminateTransaction_err(void* admin, const char* transactionalId, void* options,
                                                              void** err)
{
    std::string id = to_string(transactionalId);
    return run_admin_op(admin, options, err, [&](AdminOp& op) {
        auto it = op.cluster.transactions.find(id);
        if (it == op.cluster.transactions.end())
        {
            op.fail("result", ResultKey::none(), groups_code::TRANSACTIONAL_ID_NOT_FOUND, no_transactional_id(id));
            return;
        }
        fence(op.cluster, it->second);
        op.ok("result", ResultKey::none());
    });
}

// ---------------------------------------------------------------------------------------------- group objects

#define KC_GROUP_STATE(method, code_)                                                                 \
    KAFKA_EXPORT void* kafka_admin_GroupState_##method##_err(void**)                                  \
    {                                                                                                 \
        return const_cast<GroupStateToken*>(group_state_token(code_));                                \
    }
KC_GROUP_STATE(unknown, 0)
KC_GROUP_STATE(preparingRebalance, 1)
KC_GROUP_STATE(completingRebalance, 2)
KC_GROUP_STATE(stable, 3)
KC_GROUP_STATE(dead, 4)
KC_GROUP_STATE(empty, 5)
KC_GROUP_STATE(assigning, 6)
KC_GROUP_STATE(reconciling, 7)
KC_GROUP_STATE(notReady, 8)
#undef KC_GROUP_STATE

KAFKA_EXPORT int32_t kafka_admin_GroupState__enum_err(void* state, void** err)
{
    auto* s = need<GroupStateToken>(state, err, "group state");
    return s ? s->code : 0;
}

KAFKA_EXPORT int32_t kafka_admin_ClassicGroupState__enum_err(void* state, void** err)
{
    auto* s = need<GroupStateToken>(state, err, "classic group state");
    return s ? s->code : 0;
}

#define KC_GROUP_TYPE(method, code_)                                                                  \
    KAFKA_EXPORT void* kafka_admin_GroupType_##method##_err(void**)                                   \
    {                                                                                                 \
        return const_cast<GroupTypeToken*>(group_type_token(code_));                                  \
    }
KC_GROUP_TYPE(unknown, 0)
KC_GROUP_TYPE(consumer, 1)
KC_GROUP_TYPE(classic, 2)
KC_GROUP_TYPE(share, 3)
KC_GROUP_TYPE(streams, 4)
#undef KC_GROUP_TYPE

KAFKA_EXPORT int32_t kafka_admin_GroupType__enum_err(void* type, void** err)
{
    auto* t = need<GroupTypeToken>(type, err, "group type");
    return t ? t->code : 0;
}

KAFKA_EXPORT const char* kafka_admin_GroupListing_groupId_err(void* listing, void** err)
{
    auto* l = need<GroupListing>(listing, err, "group listing");
    return l ? l->group_id.c_str() : nullptr;
}

KAFKA_EXPORT void* kafka_admin_GroupListing_type_err(void* listing, void** err)
{
    auto* l = need<GroupListing>(listing, err, "group listing");
    return l ? const_cast<GroupTypeToken*>(l->type) : nullptr;
}

/// The group's protocol type ("consumer", or "" for a group that only has committed offsets).
KAFKA_EXPORT const char* kafka_admin_GroupListing_protocol_err(void* listing, void** err)
{
    auto* l = need<GroupListing>(listing, err, "group listing");
    return l ? l->protocol_type.c_str() : nullptr;
}

KAFKA_EXPORT void* kafka_admin_GroupListing_groupState_err(void* listing, void** err)
{
    auto* l = need<GroupListing>(listing, err, "group listing");
    return l ? const_cast<GroupStateToken*>(l->state) : nullptr;
}

namespace {

/// An owned list of AclOperation singletons, or NULL when they were not requested.
List* operation_list(const GroupDescription& d)
{
    return d.authorized_operations ? acl_operation_list(*d.authorized_operations) : nullptr;
}

GroupDescription* description_of(void* description, void** err)
{
    return need<GroupDescription>(description, err, "group description");
}

}  // namespace

KAFKA_EXPORT const char* kafka_admin_ConsumerGroupDescription_groupId_err(void* description, void** err)
{
    auto* d = description_of(description, err);
    return d ? d->group_id.c_str() : nullptr;
}

KAFKA_EXPORT int8_t kafka_admin_ConsumerGroupDescription_isSimpleConsumerGroup_err(void* description, void** err)
{
    auto* d = description_of(description, err);
    return d && d->simple ? 1 : 0;
}

KAFKA_EXPORT void* kafka_admin_ConsumerGroupDescription_members_err(void* description, void** err)
{
    auto* d = description_of(description, err);
    return d ? borrowed_list(d->members) : nullptr;
}

KAFKA_EXPORT const char* kafka_admin_ConsumerGroupDescription_partitionAssignor_err(void* description, void** err)
{
    auto* d = description_of(description, err);
    return d ? d->protocol.c_str() : nullptr;
}

KAFKA_EXPORT void* kafka_admin_ConsumerGroupDescription_type_err(void* description, void** err)
{
    auto* d = description_of(description, err);
    return d ? const_cast<GroupTypeToken*>(group_type_token(d->type)) : nullptr;
}

KAFKA_EXPORT void* kafka_admin_ConsumerGroupDescription_groupState_err(void* description, void** err)
{
    auto* d = description_of(description, err);
    return d ? const_cast<GroupStateToken*>(d->state) : nullptr;
}

KAFKA_EXPORT void* kafka_admin_ConsumerGroupDescription_coordinator_err(void* description, void** err)
{
    auto* d = description_of(description, err);
    return d ? &d->coordinator : nullptr;
}

KAFKA_EXPORT void* kafka_admin_ConsumerGroupDescription_authorizedOperations_err(void* description, void** err)
{
    auto* d = description_of(description, err);
    return d ? operation_list(*d) : nullptr;
}

/// -1 (none): the stand-in keeps no epochs of the consumer protocol, and classic groups have none.
KAFKA_EXPORT int32_t kafka_admin_ConsumerGroupDescription_groupEpoch_err(void* description, void** err)
{
    (void)description_of(description, err);
    return -1;
}

KAFKA_EXPORT int32_t kafka_admin_ConsumerGroupDescription_targetAssignmentEpoch_err(void* description, void** err)
{
    (void)description_of(description, err);
    return -1;
}

KAFKA_EXPORT const char* kafka_admin_ClassicGroupDescription_groupId_err(void* description, void** err)
{
    auto* d = description_of(description, err);
    return d ? d->group_id.c_str() : nullptr;
}

/// The assignor ("range").
KAFKA_EXPORT const char* kafka_admin_ClassicGroupDescription_protocol_err(void* description, void** err)
{
    auto* d = description_of(description, err);
    return d ? d->protocol.c_str() : nullptr;
}

/// The protocol *type* ("consumer"): GroupDescriptionMarshal reads the protocol type from this accessor.
KAFKA_EXPORT const char* kafka_admin_ClassicGroupDescription_protocolData_err(void* description, void** err)
{
    auto* d = description_of(description, err);
    return d ? d->protocol_type.c_str() : nullptr;
}

KAFKA_EXPORT void* kafka_admin_ClassicGroupDescription_members_err(void* description, void** err)
{
    auto* d = description_of(description, err);
    return d ? borrowed_list(d->members) : nullptr;
}

KAFKA_EXPORT void* kafka_admin_ClassicGroupDescription_state_err(void* description, void** err)
{
    auto* d = description_of(description, err);
    return d ? const_cast<GroupStateToken*>(d->state) : nullptr;
}

KAFKA_EXPORT void* kafka_admin_ClassicGroupDescription_coordinator_err(void* description, void** err)
{
    auto* d = description_of(description, err);
    return d ? &d->coordinator : nullptr;
}

KAFKA_EXPORT void* kafka_admin_ClassicGroupDescription_authorizedOperations_err(void* description, void** err)
{
    auto* d = description_of(description, err);
    return d ? operation_list(*d) : nullptr;
}

KAFKA_EXPORT const char* kafka_admin_MemberDescription_consumerId_err(void* member, void** err)
{
    auto* m = need<MemberDescription>(member, err, "member description");
    return m ? m->member_id.c_str() : nullptr;
}

KAFKA_EXPORT const char* kafka_admin_MemberDescription_groupInstanceId_err(void* member, void** err)
{
    auto* m = need<MemberDescription>(member, err, "member description");
    return m ? c_str_or_null(m->group_instance_id) : nullptr;
}

/// NULL: members have no rack here.
KAFKA_EXPORT const char* kafka_admin_MemberDescription_rackId_err(void* member, void** err)
{
    (void)need<MemberDescription>(member, err, "member description");
    return nullptr;
}

KAFKA_EXPORT const char* kafka_admin_MemberDescription_clientId_err(void* member, void** err)
{
    auto* m = need<MemberDescription>(member, err, "member description");
    return m ? m->client_id.c_str() : nullptr;
}

KAFKA_EXPORT const char* kafka_admin_MemberDescription_host_err(void* member, void** err)
{
    auto* m = need<MemberDescription>(member, err, "member description");
    return m ? m->host.c_str() : nullptr;
}

KAFKA_EXPORT void* kafka_admin_MemberDescription_assignment_err(void* member, void** err)
{
    auto* m = need<MemberDescription>(member, err, "member description");
    return m ? &m->assignment : nullptr;
}

/// NULL, -1, -1 (none): target assignments, member epochs and upgrades belong to the consumer protocol.
KAFKA_EXPORT void* kafka_admin_MemberDescription_targetAssignment_err(void* member, void** err)
{
    (void)need<MemberDescription>(member, err, "member description");
    return nullptr;
}

KAFKA_EXPORT int32_t kafka_admin_MemberDescription_memberEpoch_err(void* member, void** err)
{
    (void)need<MemberDescription>(member, err, "member description");
    return -1;
}

KAFKA_EXPORT int8_t kafka_admin_MemberDescription_upgraded_err(void* member, void** err)
{
    (void)need<MemberDescription>(member, err, "member description");
    return -1;
}

/// An owned list of TopicPartition copies.
KAFKA_EXPORT void* kafka_admin_MemberAssignment_topicPartitions_err(void* assignment, void** err)
{
    auto* a = need<MemberAssignment>(assignment, err, "member assignment");
    return a ? new_topic_partition_list(a->partitions) : nullptr;
}

KAFKA_EXPORT void* kafka_admin_MemberToRemove_new_err(const char* groupInstanceId, void**)
{
    return new MemberToRemove{to_string(groupInstanceId)};
}

KAFKA_EXPORT void kafka_admin_MemberToRemove_destroy_err(void* member, void**)
{
    delete static_cast<MemberToRemove*>(member);
}

KAFKA_EXPORT void* kafka_admin_ListConsumerGroupOffsetsSpec_new_err(void**) { return new ListConsumerGroupOffsetsSpec(); }

KAFKA_EXPORT void kafka_admin_ListConsumerGroupOffsetsSpec_setTopicPartitions_err(void* spec, void* topicPartitions,
                                                                                 void** err)
{
    if (auto* s = need<ListConsumerGroupOffsetsSpec>(spec, err, "group offsets spec"))
        s->partitions = copy_topic_partitions(topicPartitions);
}

KAFKA_EXPORT void kafka_admin_ListConsumerGroupOffsetsSpec_destroy_err(void* spec, void**)
{
    delete static_cast<ListConsumerGroupOffsetsSpec*>(spec);
}

// ---------------------------------------------------------------------------------------------- ListGroups

KC_ADMIN_OPTIONS(ListGroups)
KC_ADMIN_RESULT_DESTROY(ListGroups)
KC_ADMIN_OWNED_ACCESSOR(ListGroups, all, "all")
KC_ADMIN_OWNED_ACCESSOR(ListGroups, valid, "valid")
KC_ADMIN_OWNED_ACCESSOR(ListGroups, errors, "errors")

KAFKA_EXPORT void kafka_admin_ListGroupsOptions_inGroupStates_err(void* options, void* list, void** err)
{
    auto* o = need<AdminOptions>(options, err, "options");
    if (!o) return;
    o->set("states", codes_of<GroupStateToken>(list));
}

KAFKA_EXPORT void kafka_admin_ListGroupsOptions_withTypes_err(void* options, void* list, void** err)
{
    auto* o = need<AdminOptions>(options, err, "options");
    if (!o) return;
    o->set("types", codes_of<GroupTypeToken>(list));
}

KAFKA_EXPORT void kafka_admin_ListGroupsOptions_withProtocolTypes_err(void* options, void* protocolTypes, void** err)
{
    if (auto* o = need<AdminOptions>(options, err, "options")) o->set("protocolTypes", copy_strings(protocolTypes));
}

/// Futures "all" and "valid": a List of GroupListing* (every group, filtered by state, type and protocol type; an
/// empty filter lets everything through); "errors": an empty List of errors.
KAFKA_EXPORT void* kafka_admin_Admin_listGroups_err(void* admin, void* options, void** err)
{
    return run_admin_op(admin, options, err, [&](AdminOp& op) {
        auto states = op.options.get<std::vector<int32_t>>("states", {});
        auto types = op.options.get<std::vector<int32_t>>("types", {});
        auto protocol_types = op.options.get<std::vector<std::string>>("protocolTypes", {});
        std::vector<GroupListing> listings;
        std::vector<std::string> ids;
        for (const auto& entry : op.cluster.groups) ids.push_back(entry.first);
        for (const auto& id : ids)
        {
            const Group* g = find_group(op.cluster, id);
            int32_t state = group_state_code(g->state);
            if (!states.empty() && std::find(states.begin(), states.end(), state) == states.end()) continue;
            if (!types.empty() && std::find(types.begin(), types.end(), g->type) == types.end()) continue;
            if (!protocol_types.empty() &&
                std::find(protocol_types.begin(), protocol_types.end(), g->protocol_type) == protocol_types.end())
                continue;
            listings.push_back(GroupListing{g->id, group_type_token(g->type), g->protocol_type,
                                            group_state_token(state)});
        }
        for (const char* family : {"all", "valid"})
        {
            List* list = new List(delete_as<GroupListing>);
            for (const auto& l : listings) list->items.push_back(new GroupListing(l));
            op.ok(family, ResultKey::none(), list, delete_as<List>);
        }
        op.ok("errors", ResultKey::none(), new List(delete_as<Error>), delete_as<List>);
    });
}

// ---------------------------------------------------------------------------------------------- Describe*Groups

KC_ADMIN_OPTIONS(DescribeConsumerGroups)
KC_ADMIN_FLAG_SETTER(DescribeConsumerGroups, setIncludeAuthorizedOperations, "includeAuthorizedOperations")
KC_ADMIN_RESULT_DESTROY(DescribeConsumerGroups)
KC_ADMIN_MAP_ACCESSOR(DescribeConsumerGroups, describedGroups, "describedGroups")

KC_ADMIN_OPTIONS(DescribeClassicGroups)
KC_ADMIN_FLAG_SETTER(DescribeClassicGroups, setIncludeAuthorizedOperations, "includeAuthorizedOperations")
KC_ADMIN_RESULT_DESTROY(DescribeClassicGroups)
KC_ADMIN_MAP_ACCESSOR(DescribeClassicGroups, describedGroups, "describedGroups")

namespace {

/// Futures "describedGroups" by group id: a GroupDescription* (members with their assignments, state, coordinator,
/// protocol); an unknown group fails with GROUP_ID_NOT_FOUND.
void* describe_groups(void* admin, void* groupIds, void* options, void** err)
{
    std::vector<std::string> ids = copy_strings(groupIds);
    return run_admin_op(admin, options, err, [&](AdminOp& op) {
        bool authorized = op.options.get<bool>("includeAuthorizedOperations", false);
        for (const auto& id : ids)
        {
            ResultKey key = ResultKey::of_string(id);
            if (const Group* g = find_group(op.cluster, id))
                op.ok("describedGroups", key, new GroupDescription(describe_group(op.cluster, *g, authorized)),
                      delete_as<GroupDescription>);
            else
                op.fail("describedGroups", key, groups_code::GROUP_ID_NOT_FOUND, no_group(id));
        }
    });
}

}  // namespace

KAFKA_EXPORT void* kafka_admin_Admin_describeConsumerGroupsWithOptions_err(void* admin, void* groupIds, void* options,
                                                                           void** err)
{
    return describe_groups(admin, groupIds, options, err);
}

KAFKA_EXPORT void* kafka_admin_Admin_describeClassicGroupsWithOptions_err(void* admin, void* groupIds, void* options,
                                                                          void** err)
{
    return describe_groups(admin, groupIds, options, err);
}

// ---------------------------------------------------------------------------------------------- ListConsumerGroupOffsets

KC_ADMIN_OPTIONS(ListConsumerGroupOffsets)
KC_ADMIN_FLAG_SETTER(ListConsumerGroupOffsets, setRequireStable, "requireStable")
KC_ADMIN_RESULT_DESTROY(ListConsumerGroupOffsets)

KAFKA_EXPORT void* kafka_admin_ListConsumerGroupOffsetsResult_partitionsToOffsetAndMetadataWithGroupId_err(
    void* result, void* key, void** err)
{
    return result_future(result, "partitionsToOffsetAndMetadata",
                         ResultKey::of_string(to_string(static_cast<const char*>(key))), err);
}

namespace {

/// Futures "partitionsToOffsetAndMetadata" by group id: a Map TopicPartition* -> OffsetAndMetadata*, the group's
/// committed offsets (group_offsets: on a mock's cluster also those its UpdateConsumerGroupOffsets set): all of
/// them, or those of the spec's partitions (NULL for a partition without one). A group the cluster does not know
/// has none of its own.
void* list_group_offsets(void* admin, const std::vector<std::pair<std::string, ListConsumerGroupOffsetsSpec>>& groups,
                         void* options, void** err)
{
    return run_admin_op(admin, options, err, [&](AdminOp& op) {
        for (const auto& request : groups)
        {
            std::map<TopicPartition, OffsetAndMetadata> committed = group_offsets(op.cluster, request.first);
            Map* offsets = new Map(delete_as<TopicPartition>, delete_as<OffsetAndMetadata>);
            if (request.second.partitions)
            {
                for (const auto& tp : *request.second.partitions)
                {
                    auto it = committed.find(tp);
                    offsets->entries.emplace_back(new TopicPartition(tp),
                                                  it != committed.end() ? new OffsetAndMetadata(it->second) : nullptr);
                }
            }
            else
            {
                for (const auto& entry : committed)
                    offsets->entries.emplace_back(new TopicPartition(entry.first), new OffsetAndMetadata(entry.second));
            }
            op.ok("partitionsToOffsetAndMetadata", ResultKey::of_string(request.first), offsets, delete_as<Map>);
        }
    });
}

}  // namespace

KAFKA_EXPORT void* kafka_admin_Admin_listConsumerGroupOffsets_err(void* admin, const char* groupId, void* options,
                                                                  void** err)
{
    return list_group_offsets(admin, {{to_string(groupId), ListConsumerGroupOffsetsSpec{}}}, options, err);
}

KAFKA_EXPORT void* kafka_admin_Admin_listConsumerGroupOffsetsMany_err(void* admin, void* groupSpecs, void* options,
                                                                      void** err)
{
    std::vector<std::pair<std::string, ListConsumerGroupOffsetsSpec>> groups;
    for (const auto& entry : entries_of(groupSpecs))
    {
        if (!entry.first) continue;
        auto* spec = static_cast<ListConsumerGroupOffsetsSpec*>(entry.second);
        groups.emplace_back(static_cast<const char*>(entry.first), spec ? *spec : ListConsumerGroupOffsetsSpec{});
    }
    return list_group_offsets(admin, groups, options, err);
}

// ---------------------------------------------------------------------------------------------- AlterConsumerGroupOffsets

KC_ADMIN_OPTIONS(AlterConsumerGroupOffsets)
KC_ADMIN_RESULT_DESTROY(AlterConsumerGroupOffsets)
KC_ADMIN_OWNED_ACCESSOR(AlterConsumerGroupOffsets, all, "all")

KAFKA_EXPORT void* kafka_admin_AlterConsumerGroupOffsetsResult_partitionResult_err(void* result, void* key, void** err)
{
    auto* tp = need<TopicPartition>(key, err, "topic partition");
    return tp ? result_future(result, "partitionResult", ResultKey::of_topic_partition(*tp), err) : nullptr;
}

/// Futures "partitionResult" by TopicPartition and "all" (the first partition's failure, if any): commits the
/// offsets for the group (made when new). A group with members refuses every partition with UNKNOWN_MEMBER_ID (its
/// offsets belong to its consumers); a partition the cluster does not have fails with UNKNOWN_TOPIC_OR_PARTITION.
KAFKA_EXPORT void* kafka_admin_Admin_alterConsumerGroupOffsets_err(void* admin, const char* groupId, void* offsets,
                                                                   void* options, void** err)
{
    std::string id = to_string(groupId);
    auto requested = copy_offset_map(offsets);
    return run_admin_op(admin, options, err, [&](AdminOp& op) {
        Group* existing = find_group(op.cluster, id);
        bool active = existing && !existing->members.empty();
        Error* first = nullptr;
        for (const auto& entry : requested)
        {
            ResultKey key = ResultKey::of_topic_partition(entry.first);
            Error* e = nullptr;
            if (active)
                e = make_error(groups_code::UNKNOWN_MEMBER_ID,
                               "The group " + id + " has active members: only they commit its offsets");
            else if (!op.cluster.find_partition(entry.first))
                e = make_error(code::UNKNOWN_TOPIC_OR_PARTITION,
                               "This server does not host this topic-partition: " + partition_name(entry.first));
            if (e)
            {
                if (!first) first = copy_error(e);
                op.fail("partitionResult", key, e);
                continue;
            }
            op.cluster.group(id).committed[entry.first] = entry.second;
            op.ok("partitionResult", key);
        }
        if (first) op.fail("all", ResultKey::none(), first);
        else op.ok("all", ResultKey::none());
        op.cluster.changed.notify_all();
    });
}

// ---------------------------------------------------------------------------------------------- DeleteConsumerGroupOffsets

KC_ADMIN_OPTIONS(DeleteConsumerGroupOffsets)
KC_ADMIN_RESULT_DESTROY(DeleteConsumerGroupOffsets)
KC_ADMIN_OWNED_ACCESSOR(DeleteConsumerGroupOffsets, all, "all")

KAFKA_EXPORT void* kafka_admin_DeleteConsumerGroupOffsetsResult_partitionResult_err(void* result, void* key, void** err)
{
    auto* tp = need<TopicPartition>(key, err, "topic partition");
    return tp ? result_future(result, "partitionResult", ResultKey::of_topic_partition(*tp), err) : nullptr;
}

/// Futures "partitionResult" by TopicPartition and "all" (the first failure, if any): drops the group's committed
/// offsets of the partitions. An unknown group fails everything with GROUP_ID_NOT_FOUND; a partition of a topic a
/// member subscribes to fails with GROUP_SUBSCRIBED_TO_TOPIC; one the cluster does not have with
/// UNKNOWN_TOPIC_OR_PARTITION.
KAFKA_EXPORT void* kafka_admin_Admin_deleteConsumerGroupOffsets_err(void* admin, const char* groupId, void* partitions,
                                                                    void* options, void** err)
{
    std::string id = to_string(groupId);
    auto requested = copy_topic_partitions(partitions);
    return run_admin_op(admin, options, err, [&](AdminOp& op) {
        Group* g = find_group(op.cluster, id);
        Error* first = nullptr;
        for (const auto& tp : requested)
        {
            ResultKey key = ResultKey::of_topic_partition(tp);
            Error* e = nullptr;
            if (!g)
                e = make_error(groups_code::GROUP_ID_NOT_FOUND, no_group(id));
            else if (subscribed(*g, tp.topic))
                e = make_error(groups_code::GROUP_SUBSCRIBED_TO_TOPIC,
                               "The group " + id + " is subscribed to the topic " + tp.topic);
            else if (!op.cluster.find_partition(tp))
                e = make_error(code::UNKNOWN_TOPIC_OR_PARTITION,
                               "This server does not host this topic-partition: " + partition_name(tp));
            if (e)
            {
                if (!first) first = copy_error(e);
                op.fail("partitionResult", key, e);
                continue;
            }
            g->committed.erase(tp);
            op.ok("partitionResult", key);
        }
        if (!g && !first) first = make_error(groups_code::GROUP_ID_NOT_FOUND, no_group(id));
        if (first) op.fail("all", ResultKey::none(), first);
        else op.ok("all", ResultKey::none());
        op.cluster.changed.notify_all();
    });
}

// ---------------------------------------------------------------------------------------------- DeleteConsumerGroups

KC_ADMIN_OPTIONS(DeleteConsumerGroups)
KC_ADMIN_RESULT_DESTROY(DeleteConsumerGroups)
KC_ADMIN_MAP_ACCESSOR(DeleteConsumerGroups, deletedGroups, "deletedGroups")

/// Futures "deletedGroups" by group id: the group and its committed offsets are gone. A group with members fails
/// with GROUP_NOT_EMPTY, an unknown one with GROUP_ID_NOT_FOUND.
KAFKA_EXPORT void* kafka_admin_Admin_deleteConsumerGroupsWithOptions_err(void* admin, void* groupIds, void* options,
                                                                         void** err)
{
    std::vector<std::string> ids = copy_strings(groupIds);
    return run_admin_op(admin, options, err, [&](AdminOp& op) {
        for (const auto& id : ids)
        {
            ResultKey key = ResultKey::of_string(id);
            const Group* g = find_group(op.cluster, id);
            if (!g)
                op.fail("deletedGroups", key, groups_code::GROUP_ID_NOT_FOUND, no_group(id));
            else if (!g->members.empty())
                op.fail("deletedGroups", key, groups_code::GROUP_NOT_EMPTY, "The group " + id + " is not empty.");
            else
            {
                op.cluster.groups.erase(id);
                op.ok("deletedGroups", key);
            }
        }
        op.cluster.changed.notify_all();
    });
}

// ---------------------------------------------------------------------------------------------- RemoveMembersFromConsumerGroup

KC_ADMIN_OPTIONS(RemoveMembersFromConsumerGroup)
KC_ADMIN_RESULT_DESTROY(RemoveMembersFromConsumerGroup)
KC_ADMIN_OWNED_ACCESSOR(RemoveMembersFromConsumerGroup, all, "all")

/// Options naming the members to remove by group instance id (RemoveMembersFromConsumerGroupOptionsNew: all).
KAFKA_EXPORT void* kafka_admin_RemoveMembersFromConsumerGroupOptions_withMembers_err(void* members, void**)
{
    std::vector<std::string> ids;
    for (void* item : items_of(members))
        if (item) ids.push_back(static_cast<MemberToRemove*>(item)->group_instance_id);
    auto* options = new AdminOptions();
    options->set("members", ids);
    return options;
}

KAFKA_EXPORT void kafka_admin_RemoveMembersFromConsumerGroupOptions_setReason_err(void* options, const char* reason,
                                                                                 void** err)
{
    if (auto* o = need<AdminOptions>(options, err, "options")) o->set("reason", to_string(reason));
}

KAFKA_EXPORT void* kafka_admin_RemoveMembersFromConsumerGroupResult_memberResult_err(void* result, void* key, void** err)
{
    auto* m = need<MemberToRemove>(key, err, "member to remove");
    return m ? result_future(result, "memberResult", ResultKey::of_string(m->group_instance_id), err) : nullptr;
}

/// Futures "memberResult" by group instance id and "all" (the first failure, if any): the members leave the group,
/// which rebalances (their consumers find out at their next poll). Without members named, every member leaves. An
/// unknown group fails everything with GROUP_ID_NOT_FOUND; a named member the group does not have fails with
/// UNKNOWN_MEMBER_ID.
KAFKA_EXPORT void* kafka_admin_Admin_removeMembersFromConsumerGroupWithOptions_err(void* admin, const char* groupId,
                                                                                   void* options, void** err)
{
    std::string id = to_string(groupId);
    return run_admin_op(admin, options, err, [&](AdminOp& op) {
        bool remove_all = !op.options.has("members");
        auto members = op.options.get<std::vector<std::string>>("members", {});
        Group* g = find_group(op.cluster, id);
        if (!g)
        {
            for (const auto& member : members)
                op.fail("memberResult", ResultKey::of_string(member), groups_code::GROUP_ID_NOT_FOUND, no_group(id));
            op.fail("all", ResultKey::none(), groups_code::GROUP_ID_NOT_FOUND, no_group(id));
            return;
        }
        size_t before = g->members.size();
        Error* first = nullptr;
        if (remove_all)
        {
            g->members.clear();
        }
        else
        {
            for (const auto& member : members)
            {
                ResultKey key = ResultKey::of_string(member);
                auto it = std::find_if(g->members.begin(), g->members.end(),
                                       [&](const GroupMember& m) { return m.group_instance_id == member; });
                if (it == g->members.end())
                {
                    Error* e = make_error(groups_code::UNKNOWN_MEMBER_ID,
                                          "The group " + id + " has no member with group instance id " + member);
                    if (!first) first = copy_error(e);
                    op.fail("memberResult", key, e);
                    continue;
                }
                g->members.erase(it);
                op.ok("memberResult", key);
            }
        }
        if (g->members.size() != before) rebalance_group(op.cluster, *g);
        if (first) op.fail("all", ResultKey::none(), first);
        else op.ok("all", ResultKey::none());
    });
}
