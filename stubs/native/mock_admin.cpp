// Stand-in for the native client core `confluent_kafka`, written for this project: the mock admin client
// (MockAdminClient / AsyncMockAdminClient) and its builder. A mock owns a private in-memory cluster (not shared
// with any bootstrap.servers cluster) built from the builder's settings; its admin view is a kc::Admin over that
// cluster, so every kafka_admin_Admin_* operation works on it unchanged. All of its state is in the process.
#include "admin.h"

#include <algorithm>

namespace kc {

namespace {

// The managed defaults (MockAdminClient.DEFAULT_CLUSTER_ID and DEFAULT_LOG_DIRS), taken as given.
const char* const DEFAULT_CLUSTER_ID = "I4ZmrWqfT2e-upky_4fdPA";
const char* const DEFAULT_LOG_DIR = "/tmp/kafka-logs";

const char* const CONTROLLER_NOT_A_BROKER = "The controller node must be in the list of brokers";

/// The settings a builder collects; Build makes a mock from a snapshot of them (the builder stays usable).
struct MockBuilder {
    std::string cluster_id = DEFAULT_CLUSTER_ID;
    std::optional<std::vector<Node>> brokers;   // explicit brokers; unset = num_brokers generated ones
    int32_t num_brokers = 1;
    int32_t controller = 0;                     // index into the brokers
    std::optional<std::vector<std::vector<std::string>>> broker_log_dirs;   // unset = DEFAULT_LOG_DIR each
    int32_t default_replication_factor = 1;
    int16_t default_partitions = 1;
    std::optional<std::map<std::string, int16_t>> feature_levels, min_supported, max_supported;
};

/// Brokers 0..n-1 on localhost, ports 9092 up.
std::vector<Node> generated_brokers(int32_t n)
{
    std::vector<Node> nodes;
    for (int32_t i = 0; i < n; ++i) nodes.push_back(Node{i, "localhost", 9092 + i, std::nullopt, false});
    return nodes;
}

bool same_node(const Node& a, const Node& b)
{
    return a.id == b.id && a.host == b.host && a.port == b.port && a.rack == b.rack;
}

/// A copy of a borrowed map char* -> int16_t* (NULL keys/values skipped).
std::map<std::string, int16_t> copy_short_map(void* map)
{
    std::map<std::string, int16_t> out;
    for (const auto& entry : entries_of(map))
        if (entry.first && entry.second)
            out[static_cast<const char*>(entry.first)] = *static_cast<int16_t*>(entry.second);
    return out;
}

}  // namespace

/// A mock admin client: the admin view over its own cluster (MockAdminClientAsAdmin returns this same object as
/// an Admin*), plus what the mock-only controls keep.
class MockAdmin : public Admin {
public:
    explicit MockAdmin(std::shared_ptr<Cluster> c) : Admin(std::move(c)) {}

    int32_t timeouts_left = 0;   // TimeoutNextRequest; guarded by cluster->mutex

    /// The next timeouts_left requests fail with a request timeout.
    Error* intercept() override
    {
        if (timeouts_left <= 0) return nullptr;
        --timeouts_left;
        return make_error(code::REQUEST_TIMEOUT, "Timed out waiting for a node assignment. Call: mock admin "
                                                 "request (TimeoutNextRequest)");
    }
};

namespace {

/// Checks the settings and makes the mock, or fails with ILLEGAL_ARGUMENT (NULL returned).
MockAdmin* build_mock(const MockBuilder& b, void** err)
{
    std::vector<Node> nodes = b.brokers ? *b.brokers : generated_brokers(b.num_brokers);
    if (nodes.empty())
    {
        fail(err, code::ILLEGAL_ARGUMENT, "A mock cluster needs at least one broker");
        return nullptr;
    }
    if (b.controller < 0 || b.controller >= static_cast<int32_t>(nodes.size()))
    {
        fail(err, code::ILLEGAL_ARGUMENT, "The controller index " + std::to_string(b.controller) +
                                              " is not the index of a broker (there are " +
                                              std::to_string(nodes.size()) + " brokers)");
        return nullptr;
    }
    if (b.broker_log_dirs && b.broker_log_dirs->size() != nodes.size())
    {
        fail(err, code::ILLEGAL_ARGUMENT, "There are log dirs for " + std::to_string(b.broker_log_dirs->size()) +
                                              " brokers, but " + std::to_string(nodes.size()) + " brokers");
        return nullptr;
    }
    for (size_t i = 0; b.broker_log_dirs && i < nodes.size(); ++i)
    {
        if ((*b.broker_log_dirs)[i].empty())
        {
            fail(err, code::ILLEGAL_ARGUMENT, "Broker " + std::to_string(nodes[i].id) + " has no log dirs");
            return nullptr;
        }
    }
    std::string bootstrap;
    for (const auto& n : nodes) bootstrap += (bootstrap.empty() ? "" : ",") + n.host + ":" + std::to_string(n.port);
    auto* mock = new MockAdmin(new_private_cluster(bootstrap));
    Cluster& c = *mock->cluster;
    std::lock_guard<std::mutex> lock(c.mutex);
    c.brokers.clear();
    for (size_t i = 0; i < nodes.size(); ++i)
    {
        Broker broker;
        broker.id = nodes[i].id;
        broker.host = nodes[i].host;
        broker.port = nodes[i].port;
        broker.rack = nodes[i].rack;
        std::vector<std::string> dirs = b.broker_log_dirs ? (*b.broker_log_dirs)[i]
                                                          : std::vector<std::string>{DEFAULT_LOG_DIR};
        broker.log_dir = dirs.front();
        broker.more_log_dirs.assign(dirs.begin() + 1, dirs.end());
        c.brokers.push_back(std::move(broker));
    }
    c.cluster_id = b.cluster_id;
    c.controller_id = nodes[b.controller].id;
    c.broker_defaults["num.partitions"] = std::to_string(b.default_partitions);
    c.broker_defaults["default.replication.factor"] = std::to_string(b.default_replication_factor);
    if (b.feature_levels || b.min_supported || b.max_supported)
    {
        static const std::map<std::string, int16_t> none;
        const auto& levels = b.feature_levels ? *b.feature_levels : none;
        const auto& mins = b.min_supported ? *b.min_supported : none;
        const auto& maxes = b.max_supported ? *b.max_supported : none;
        c.features.clear();
        for (const auto* m : {&levels, &mins, &maxes})
            for (const auto& entry : *m) c.features[entry.first];
        for (auto& entry : c.features)
        {
            FeatureLevel& f = entry.second;
            auto level = levels.find(entry.first), min = mins.find(entry.first), max = maxes.find(entry.first);
            f.level = level != levels.end() ? level->second : 0;
            f.min_supported = min != mins.end() ? min->second : 0;
            f.max_supported = max != maxes.end() ? max->second : f.level;
        }
    }
    return mock;
}

MockAdmin* mock_of(void* mock, void** err) { return need<MockAdmin>(mock, err, "mock admin client"); }

/// The topic of a mock control, or NULL after failing with UNKNOWN_TOPIC_OR_PARTITION. Cluster lock held.
Topic* control_topic(Cluster& c, const char* name, void** err)
{
    Topic* t = c.find_topic(to_string(name));
    if (!t) fail(err, code::UNKNOWN_TOPIC_OR_PARTITION, "Topic '" + to_string(name) + "' does not exist in the mock cluster");
    return t;
}

/// Checks that every partition of the map exists (else fails with UNKNOWN_TOPIC_OR_PARTITION, nothing applied),
/// then applies set to each. Cluster lock taken here.
template <class Set>
void seed_offsets(void* mock, void* newOffsets, void** err, Set set)
{
    MockAdmin* m = mock_of(mock, err);
    if (!m) return;
    auto offsets = copy_long_map(newOffsets);
    Cluster& c = *m->cluster;
    std::lock_guard<std::mutex> lock(c.mutex);
    for (const auto& entry : offsets)
    {
        if (!c.find_partition(entry.first))
        {
            fail(err, code::UNKNOWN_TOPIC_OR_PARTITION,
                 "Partition " + partition_name(entry.first) + " does not exist in the mock cluster");
            return;
        }
    }
    for (const auto& entry : offsets) set(c, entry.first, entry.second);
    c.changed.notify_all();
}

}  // namespace

std::map<TopicPartition, OffsetAndMetadata> group_offsets(const Cluster& cluster, const std::string& id)
{
    auto group = cluster.groups.find(id);
    return group != cluster.groups.end() ? group->second.committed : cluster.mock_group_offsets;
}

}  // namespace kc

using namespace kc;

// ---------------------------------------------------------------------------------------------- builder

KAFKA_EXPORT void* kafka_admin_MockAdminClient_create_err(void**) { return new MockBuilder(); }

KAFKA_EXPORT void* kafka_admin_MockAdminClientBuilder_new_err(void**) { return new MockBuilder(); }

KAFKA_EXPORT void kafka_admin_MockAdminClientBuilder_destroy_err(void* builder, void**)
{
    delete static_cast<MockBuilder*>(builder);
}

KAFKA_EXPORT void kafka_admin_MockAdminClientBuilder_setClusterId_err(void* builder, const char* clusterId, void** err)
{
    if (auto* b = need<MockBuilder>(builder, err, "builder")) b->cluster_id = to_string(clusterId);
}

KAFKA_EXPORT void kafka_admin_MockAdminClientBuilder_setBrokers_err(void* builder, void* brokers, void** err)
{
    if (auto* b = need<MockBuilder>(builder, err, "builder")) b->brokers = copy_nodes(brokers);
}

/// The last of Brokers / NumBrokers wins.
KAFKA_EXPORT void kafka_admin_MockAdminClientBuilder_setNumBrokers_err(void* builder, int32_t numBrokers, void** err)
{
    auto* b = need<MockBuilder>(builder, err, "builder");
    if (!b) return;
    if (numBrokers < 1)
    {
        fail(err, code::ILLEGAL_ARGUMENT, "The number of brokers must be at least 1, but was " + std::to_string(numBrokers));
        return;
    }
    b->num_brokers = numBrokers;
    b->brokers.reset();
}

/// The index is checked against the brokers at Build.
KAFKA_EXPORT void kafka_admin_MockAdminClientBuilder_setController_err(void* builder, int32_t index, void** err)
{
    auto* b = need<MockBuilder>(builder, err, "builder");
    if (!b) return;
    if (index < 0)
    {
        fail(err, code::ILLEGAL_ARGUMENT, "The controller index must not be negative, but was " + std::to_string(index));
        return;
    }
    b->controller = index;
}

KAFKA_EXPORT void kafka_admin_MockAdminClientBuilder_setBrokerLogDirs_err(void* builder, void* brokerLogDirs, void** err)
{
    auto* b = need<MockBuilder>(builder, err, "builder");
    if (!b) return;
    std::vector<std::vector<std::string>> dirs;
    for (void* inner : items_of(brokerLogDirs)) dirs.push_back(copy_strings(inner));
    b->broker_log_dirs = std::move(dirs);
}

KAFKA_EXPORT void kafka_admin_MockAdminClientBuilder_setDefaultReplicationFactor_err(void* builder, int32_t factor,
                                                                                     void** err)
{
    if (auto* b = need<MockBuilder>(builder, err, "builder")) b->default_replication_factor = factor;
}

KAFKA_EXPORT void kafka_admin_MockAdminClientBuilder_setDefaultPartitions_err(void* builder, int16_t numPartitions,
                                                                              void** err)
{
    if (auto* b = need<MockBuilder>(builder, err, "builder")) b->default_partitions = numPartitions;
}

KAFKA_EXPORT void kafka_admin_MockAdminClientBuilder_setUsingRaftController_err(void* builder, int8_t using_raft,
                                                                                void** err)
{
    // Nothing in the stand-in depends on the controller kind: only the handle is checked.
    (void)using_raft;
    need<MockBuilder>(builder, err, "builder");
}

KAFKA_EXPORT void kafka_admin_MockAdminClientBuilder_setFeatureLevels_err(void* builder, void* levels, void** err)
{
    if (auto* b = need<MockBuilder>(builder, err, "builder")) b->feature_levels = copy_short_map(levels);
}

KAFKA_EXPORT void kafka_admin_MockAdminClientBuilder_setMinSupportedFeatureLevels_err(void* builder, void* levels,
                                                                                      void** err)
{
    if (auto* b = need<MockBuilder>(builder, err, "builder")) b->min_supported = copy_short_map(levels);
}

KAFKA_EXPORT void kafka_admin_MockAdminClientBuilder_setMaxSupportedFeatureLevels_err(void* builder, void* levels,
                                                                                      void** err)
{
    if (auto* b = need<MockBuilder>(builder, err, "builder")) b->max_supported = copy_short_map(levels);
}

KAFKA_EXPORT void kafka_admin_MockAdminClientBuilder_setDefaultGroupConfigs_err(void* builder, void* configs,
                                                                                void** err)
{
    // Nothing in the stand-in reads group configs: only the handle is checked.
    (void)configs;
    need<MockBuilder>(builder, err, "builder");
}

/// A new, independent mock from the builder's current settings.
KAFKA_EXPORT void* kafka_admin_MockAdminClientBuilder_build_err(void* builder, void** err)
{
    auto* b = need<MockBuilder>(builder, err, "builder");
    return b ? static_cast<void*>(build_mock(*b, err)) : nullptr;
}

// ---------------------------------------------------------------------------------------------- mock

/// A mock with the default settings.
KAFKA_EXPORT void* kafka_admin_MockAdminClient_new_err(void** err)
{
    return build_mock(MockBuilder(), err);
}

/// A mock with these brokers, the controller one of them.
KAFKA_EXPORT void* kafka_admin_MockAdminClient_withBrokersController_err(void* brokers, void* controller, void** err)
{
    MockBuilder b;
    b.brokers = copy_nodes(brokers);
    b.controller = -1;
    if (controller)
    {
        const Node& wanted = *static_cast<Node*>(controller);
        for (size_t i = 0; i < b.brokers->size(); ++i)
            if (same_node((*b.brokers)[i], wanted)) b.controller = static_cast<int32_t>(i);
    }
    if (b.controller < 0)
    {
        fail(err, code::ILLEGAL_ARGUMENT, CONTROLLER_NOT_A_BROKER);
        return nullptr;
    }
    return build_mock(b, err);
}

/// The admin view: the mock itself, as the Admin every kafka_admin_Admin_* export takes. It lives as long as the
/// mock.
KAFKA_EXPORT void* kafka_admin_MockAdminClient_asAdmin_err(void* mock, void** err)
{
    MockAdmin* m = mock_of(mock, err);
    return m ? static_cast<Admin*>(m) : nullptr;
}

/// Frees the mock and its view (queued callbacks are dropped, notify is never called again). Results and futures
/// still held keep their own data.
KAFKA_EXPORT void kafka_admin_MockAdminClient_destroy_err(void* mock, void**)
{
    delete static_cast<MockAdmin*>(mock);
}

/// DescribeCluster reports the node as the controller; it must be one of the brokers.
KAFKA_EXPORT void kafka_admin_MockAdminClient_setController_err(void* mock, void* controller, void** err)
{
    MockAdmin* m = mock_of(mock, err);
    Node* node = m ? need<Node>(controller, err, "controller") : nullptr;
    if (!node) return;
    Cluster& c = *m->cluster;
    std::lock_guard<std::mutex> lock(c.mutex);
    for (const auto& b : c.brokers)
    {
        if (same_node(c.node(b.id), *node))
        {
            c.controller_id = b.id;
            return;
        }
    }
    fail(err, code::ILLEGAL_ARGUMENT, CONTROLLER_NOT_A_BROKER);
}

/// Creates or updates a topic: partitions are TopicPartitionInfo* numbered 0..n-1 (in any order; leader NULL =
/// none, NULL node lists = empty), configs a char* -> char* map or NULL (none). A new topic gets a new id; an
/// updated one keeps its id, and the offsets of the partitions it keeps.
KAFKA_EXPORT void kafka_admin_MockAdminClient_addTopic_err(void* mock, int8_t isInternal, const char* name,
                                                           void* partitions, void* configs, void** err)
{
    MockAdmin* m = mock_of(mock, err);
    if (!m) return;
    auto infos = copy_items<TopicPartitionInfo>(partitions);
    std::sort(infos.begin(), infos.end(), [](const auto& a, const auto& b) { return a.partition < b.partition; });
    for (size_t i = 0; i < infos.size(); ++i)
    {
        if (infos[i].partition != static_cast<int32_t>(i))
        {
            fail(err, code::ILLEGAL_ARGUMENT, "The partitions of topic '" + to_string(name) +
                                                  "' must be numbered 0.." + std::to_string(infos.size() - 1) +
                                                  " once each, but partition " + std::to_string(i) +
                                                  " is missing or given twice");
            return;
        }
    }
    std::map<std::string, std::string> topic_configs;
    for (auto& entry : copy_string_map(configs)) topic_configs[entry.first] = entry.second;

    Cluster& c = *m->cluster;
    std::lock_guard<std::mutex> lock(c.mutex);
    Topic& t = c.topics[to_string(name)];
    if (t.name.empty())
    {
        t.name = to_string(name);
        t.id = c.new_uuid();
    }
    t.internal = isInternal != 0;
    t.configs = std::move(topic_configs);
    std::vector<Partition> old = std::move(t.partitions);
    t.partitions.clear();
    for (const auto& info : infos)
    {
        Partition p;
        if (static_cast<size_t>(info.partition) < old.size()) p = std::move(old[info.partition]);
        p.id = info.partition;
        p.leader = info.leader ? info.leader->id : -1;
        p.replicas.clear();
        p.isr.clear();
        for (const auto& n : info.replicas) p.replicas.push_back(n.id);
        for (const auto& n : info.isr) p.isr.push_back(n.id);
        t.partitions.push_back(std::move(p));
    }
    c.changed.notify_all();
}

/// The topic stays, but is no longer listed or described (CreateTopics still finds it taken).
KAFKA_EXPORT void kafka_admin_MockAdminClient_markTopicForDeletion_err(void* mock, const char* name, void** err)
{
    MockAdmin* m = mock_of(mock, err);
    if (!m) return;
    std::lock_guard<std::mutex> lock(m->cluster->mutex);
    if (Topic* t = control_topic(*m->cluster, name, err)) t->marked_for_deletion = true;
}

/// The topic is hidden from the next n fetches: each listing, and each description of it, uses one up.
KAFKA_EXPORT void kafka_admin_MockAdminClient_setFetchesRemainingUntilVisible_err(void* mock, const char* topicName,
                                                                                  int32_t fetches, void** err)
{
    MockAdmin* m = mock_of(mock, err);
    if (!m) return;
    std::lock_guard<std::mutex> lock(m->cluster->mutex);
    if (Topic* t = control_topic(*m->cluster, topicName, err)) t->fetches_until_visible = fetches;
}

/// The next n admin requests (any operation) fail with a request timeout and change nothing; replaces an
/// earlier count.
KAFKA_EXPORT void kafka_admin_MockAdminClient_timeoutNextRequest_err(void* mock, int32_t numberOfRequest, void** err)
{
    MockAdmin* m = mock_of(mock, err);
    if (!m) return;
    std::lock_guard<std::mutex> lock(m->cluster->mutex);
    m->timeouts_left = numberOfRequest;
}

/// The log start offset of each partition (ListOffsets earliest); the end offset is raised to it when below.
KAFKA_EXPORT void kafka_admin_MockAdminClient_updateBeginningOffsets_err(void* mock, void* newOffsets, void** err)
{
    seed_offsets(mock, newOffsets, err, [](Cluster& c, const TopicPartition& tp, int64_t offset) {
        Partition& p = *c.find_partition(tp);
        p.truncate_before(offset);
        if (p.high_watermark < offset) p.high_watermark = offset;
    });
}

/// The end offset (high watermark) of each partition (ListOffsets latest); the start offset is lowered to it
/// when above.
KAFKA_EXPORT void kafka_admin_MockAdminClient_updateEndOffsets_err(void* mock, void* newOffsets, void** err)
{
    seed_offsets(mock, newOffsets, err, [](Cluster& c, const TopicPartition& tp, int64_t offset) {
        Partition& p = *c.find_partition(tp);
        while (!p.log.empty() && p.log.back().offset >= offset) p.log.pop_back();
        p.high_watermark = offset;
        if (p.log_start_offset > offset) p.log_start_offset = offset;
    });
}

/// The call names no group: the offsets become committed offsets of every group id: of the groups the cluster
/// has, of those it adds later (Cluster::group), and of the ids it has no group for (group_offsets).
KAFKA_EXPORT void kafka_admin_MockAdminClient_updateConsumerGroupOffsets_err(void* mock, void* newOffsets, void** err)
{
    seed_offsets(mock, newOffsets, err, [](Cluster& c, const TopicPartition& tp, int64_t offset) {
        c.mock_group_offsets[tp] = OffsetAndMetadata{offset, -1, ""};
        for (auto& group : c.groups) group.second.committed[tp] = c.mock_group_offsets[tp];
    });
}
