/*
 * Drives the blocking MockAdminClient and the awaited AsyncMockAdminClient against in-memory
 * clusters, with no broker anywhere. Each test builds a cluster from the shared broker nodes,
 * seeds it through mock-only controls such as AddTopic, UpdateEndOffsets, TimeoutNextRequest or
 * MarkTopicForDeletion, and then reads it back through ordinary admin requests. Most tests then
 * repeat a shorter check on the async client, awaiting the same calls, to show both clients share
 * the behaviour. Failures that surface through a future's Get are checked with FailsWith and
 * FailsWithAsync, imported from FutureAssert.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Confluent.Kafka.Admin;
using Confluent.Kafka.Common;
using Confluent.Kafka.Common.Config;
using Confluent.Kafka.Common.Errors;
using Confluent.Kafka.Consumer;
using Xunit;
using static Confluent.Kafka.Tests.FutureAssert;

namespace Confluent.Kafka.Tests
{
    // Every mock has its own in-memory cluster, so these tests share nothing with each other or with the
    // bootstrap.servers clusters of the other test classes.
    public class MockAdminClientTests
    {
        /// <summary>
        /// Brokers 0 and 1 carry racks, and broker 2 has a null rack, so AssertNode also covers a
        /// rack that is missing.
        /// </summary>
        private static readonly Node Broker0 = new Node(0, "mock-admin-0", 9092, "rack-a", false);
        private static readonly Node Broker1 = new Node(1, "mock-admin-1", 9093, "rack-b", false);
        private static readonly Node Broker2 = new Node(2, "mock-admin-2", 9094, null, false);
        /// <summary>
        /// The order matches broker ids 0, 1, 2, which the builder test relies on when it compares
        /// nodes by index after sorting them by id.
        /// </summary>
        private static readonly IReadOnlyList<Node> Brokers = new[] { Broker0, Broker1, Broker2 };

        // Partition 0 led by broker 0 on brokers 0 and 1 (only 0 in sync); partition 1 led by broker 2 on 2 and 0.
        private static IReadOnlyList<TopicPartitionInfo> TwoPartitions() => new[]
        {
            new TopicPartitionInfo(0, Broker0, new[] { Broker0, Broker1 }, new[] { Broker0 }),
            new TopicPartitionInfo(1, Broker2, new[] { Broker2, Broker0 }, new[] { Broker2, Broker0 }),
        };

        /// <summary>
        /// Compares id, host, port and rack one at a time; the last Node constructor argument is
        /// not compared.
        /// </summary>
        private static void AssertNode(Node expected, Node actual)
        {
            Assert.Equal(expected.Id(), actual.Id());
            Assert.Equal(expected.Host(), actual.Host());
            Assert.Equal(expected.Port(), actual.Port());
            Assert.Equal(expected.Rack(), actual.Rack());
        }

        [Fact]
        public async Task BuilderSettingsShowInTheMockCluster()
        {
            // Controller(1) has to name one of the brokers. The log-dir lists are given one per
            // broker in the order of Brokers, so broker 0 gets two dirs and the others get one
            // each.
            using var mock = MockAdminClient.Create()
                .ClusterId("mock-admin-cluster")
                .Brokers(Brokers)
                .Controller(1)
                .BrokerLogDirs(new IReadOnlyList<string>[] { new[] { "/data/a", "/data/b" }, new[] { "/data/c" }, new[] { "/data/d" } })
                .DefaultPartitions(3)
                .DefaultReplicationFactor(2)
                .FeatureLevels(new Dictionary<string, short> { ["group.version"] = 1 })
                .MinSupportedFeatureLevels(new Dictionary<string, short> { ["group.version"] = 0 })
                .MaxSupportedFeatureLevels(new Dictionary<string, short> { ["group.version"] = 2 })
                .Build();

            var cluster = mock.DescribeCluster();
            Assert.Equal("mock-admin-cluster", cluster.ClusterId().Get());
            // The nodes are sorted by id before the index comparison, so the assert does not
            // depend on the order in which they are returned.
            var nodes = cluster.Nodes().Get().OrderBy(n => n.Id()).ToList();
            Assert.Equal(3, nodes.Count);
            for (int i = 0; i < 3; i++) AssertNode(Brokers[i], nodes[i]);
            AssertNode(Broker1, cluster.Controller().Get());

            // Broker 0's two dir keys are sorted before comparing; brokers 1 and 2 each report
            // their single dir.
            var logDirs = mock.DescribeLogDirs(new[] { 0, 1, 2 }).All().Get();
            Assert.Equal(new[] { "/data/a", "/data/b" }, logDirs[0].Keys.OrderBy(d => d));
            Assert.Equal(new[] { "/data/c" }, logDirs[1].Keys);
            Assert.Equal(new[] { "/data/d" }, logDirs[2].Keys);

            // Partitions -1 and replication factor -1 make the topic take the builder's defaults,
            // 3 and 2, as the next two asserts read back.
            var created = mock.CreateTopics(new[] { new NewTopic("defaults", -1, -1) });
            Assert.Equal(3, created.NumPartitions("defaults").Get());
            Assert.Equal(2, created.ReplicationFactor("defaults").Get());

            // FeatureLevels sets the finalized max level of 1, and the Min and Max supported
            // levels give the range 0..2.
            var features = mock.DescribeFeatures().FeatureMetadata().Get();
            Assert.Equal(1, features.FinalizedFeatures()["group.version"].MaxVersionLevel());
            Assert.Equal(0, features.SupportedFeatures()["group.version"].MinVersion());
            Assert.Equal(2, features.SupportedFeatures()["group.version"].MaxVersion());

            // The Controller control moves the controller to another broker; a node that is none is refused.
            mock.Controller(Broker2);
            AssertNode(Broker2, mock.DescribeCluster().Controller().Get());
            // Node 7 is not among brokers 0..2, so Controller throws IllegalArgumentException.
            Assert.Throws<IllegalArgumentException>(() => mock.Controller(new Node(7, "elsewhere", 9092, null, false)));

            // Generated brokers, the default cluster id and log dirs; the async client takes the same native path.
            await using var generated = AsyncMockAdminClient.Create().NumBrokers(2).Controller(1).Build();
            var asyncCluster = generated.DescribeCluster();
            Assert.Equal(AsyncMockAdminClient.DEFAULT_CLUSTER_ID, await asyncCluster.ClusterId().Get());
            // NumBrokers(2) generates brokers with ids 0 and 1, so Controller(1) names an existing
            // broker.
            Assert.Equal(new[] { 0, 1 }, (await asyncCluster.Nodes().Get()).Select(n => n.Id()).OrderBy(i => i));
            Assert.Equal(1, (await asyncCluster.Controller().Get()).Id());
            var generatedDirs = await generated.DescribeLogDirs(new[] { 0, 1 }).All().Get();
            // A generated broker reports DEFAULT_LOG_DIRS; the comparison is done on arrays, so
            // key order matters here.
            Assert.Equal(AsyncMockAdminClient.DEFAULT_LOG_DIRS.ToArray(), generatedDirs[1].Keys.ToArray());

            // Each Build makes an independent cluster.
            var builder = MockAdminClient.Create().ClusterId("built-twice");
            using (var first = builder.Build())
            using (var second = builder.Build())
            {
                // All().Get() waits for the create to finish before the two listings are compared.
                first.CreateTopics(new[] { new NewTopic("only-in-first", 1, 1) }).All().Get();
                Assert.Contains("only-in-first", first.ListTopics().Names().Get());
                Assert.DoesNotContain("only-in-first", second.ListTopics().Names().Get());
            }

            // Settings that make no cluster.
            Assert.Throws<IllegalArgumentException>(() => MockAdminClient.Create().NumBrokers(2).Controller(2).Build());
        }

        [Fact]
        public async Task AddTopicIsDescribedAndListed()
        {
            // This constructor takes the broker list and the controller node directly, without the
            // builder.
            using var mock = new MockAdminClient(Brokers, Broker0);
            // The first argument is the internal flag. It is false here and true for
            // __internal-added below, which shows only in listings that ask for internal topics.
            mock.AddTopic(false, "added", TwoPartitions(), new Dictionary<string, string> { ["retention.ms"] = "5000" });
            // A null leader and null node lists are allowed.
            mock.AddTopic(false, "leaderless", new[] { new TopicPartitionInfo(0, null, null, null) }, null);

            var described = mock.DescribeTopics(new[] { "added", "leaderless" }).AllTopicNames().Get();
            var added = described["added"];
            // AddTopic gives the topic an id other than Uuid.ZERO_UUID, which the update below
            // must keep.
            Assert.NotEqual(Uuid.ZERO_UUID, added.TopicId());
            Assert.Equal(new[] { 0, 1 }, added.Partitions().Select(p => p.Partition()));
            AssertNode(Broker0, added.Partitions()[0].Leader());
            Assert.Equal(new[] { 0, 1 }, added.Partitions()[0].Replicas().Select(n => n.Id()));
            // From TwoPartitions, partition 0 has replicas 0 and 1 but only broker 0 in the ISR.
            Assert.Equal(new[] { 0 }, added.Partitions()[0].Isr().Select(n => n.Id()));
            var leaderless = described["leaderless"].Partitions().Single();
            Assert.Null(leaderless.Leader());
            // The null replica list reads back as empty, not null.
            Assert.Empty(leaderless.Replicas());

            var topicConfig = new ConfigResource(ConfigResourceType.TOPIC, "added");
            var config = mock.DescribeConfigs(new[] { topicConfig }).All().Get()[topicConfig];
            // The config map passed to AddTopic is served by DescribeConfigs for a TOPIC resource
            // of that name.
            Assert.Equal("5000", config.Entries().Single(e => e.Name() == "retention.ms").Value());

            // AddTopic on a known name updates the topic and keeps its id.
            mock.AddTopic(false, "added", TwoPartitions().Take(1).ToList(), null);
            // TopicNameValues gives one future per topic; the re-added topic now has one partition
            // under its old id.
            var updated = mock.DescribeTopics(new[] { "added" }).TopicNameValues()["added"].Get();
            Assert.Equal(added.TopicId(), updated.TopicId());
            Assert.Single(updated.Partitions());

            await using var asyncMock = new AsyncMockAdminClient(Brokers, Broker0);
            asyncMock.AddTopic(true, "__internal-added", TwoPartitions(), null);
            Assert.DoesNotContain("__internal-added", await asyncMock.ListTopics().Names().Get());
            // ListInternal(true) brings the internal topic into the listing; Single holds because
            // this async mock has no other topic.
            var listing = (await asyncMock.ListTopics(new ListTopicsOptions().ListInternal(true)).Listings().Get()).Single();
            Assert.Equal("__internal-added", listing.Name());
            Assert.True(listing.IsInternal());

            // Partitions must be numbered 0..n-1.
            Assert.Throws<IllegalArgumentException>(() => mock.AddTopic(false, "gap", new[] { new TopicPartitionInfo(1, null, null, null) }, null));
        }

        [Fact]
        public async Task ListOffsetsReadTheUpdatedBeginningAndEndOffsets()
        {
            var p0 = new TopicPartition("offsets", 0);
            var p1 = new TopicPartition("offsets", 1);
            using var mock = new MockAdminClient(Brokers, Broker0);
            mock.AddTopic(false, "offsets", TwoPartitions(), null);
            // Beginning offsets 5 and 7 and end offsets 42 and 9 are set per partition.
            // OffsetSpec.Earliest reads the first map and Latest reads the second.
            mock.UpdateBeginningOffsets(new Dictionary<TopicPartition, long> { [p0] = 5, [p1] = 7 });
            mock.UpdateEndOffsets(new Dictionary<TopicPartition, long> { [p0] = 42, [p1] = 9 });

            var earliest = mock.ListOffsets(new Dictionary<TopicPartition, OffsetSpec> { [p0] = OffsetSpec.Earliest(), [p1] = OffsetSpec.Earliest() });
            Assert.Equal(5, earliest.PartitionResult(p0).Get().Offset());
            // All().Get() returns the whole result map, while PartitionResult returns one
            // partition's future.
            var latest = mock.ListOffsets(new Dictionary<TopicPartition, OffsetSpec> { [p0] = OffsetSpec.Latest() }).All().Get();
            Assert.Equal(42, latest[p0].Offset());

            // A partition the mock cluster doesn't have is refused, and nothing of that update applies.
            Assert.Throws<UnknownTopicOrPartitionException>(() => mock.UpdateEndOffsets(
                new Dictionary<TopicPartition, long> { [p0] = 50, [new TopicPartition("offsets", 2)] = 1 }));
            // The offset still reads 42, not 50: partition 2 does not exist, so the whole update
            // was refused, even though p0 itself is valid.
            Assert.Equal(42, mock.ListOffsets(new Dictionary<TopicPartition, OffsetSpec> { [p0] = OffsetSpec.Latest() }).PartitionResult(p0).Get().Offset());

            await using var asyncMock = new AsyncMockAdminClient(Brokers, Broker0);
            asyncMock.AddTopic(false, "offsets", TwoPartitions(), null);
            // The async mock has its own cluster, so only the 11 set here is visible, not the
            // blocking mock's offsets.
            asyncMock.UpdateEndOffsets(new Dictionary<TopicPartition, long> { [p1] = 11 });
            var asyncLatest = asyncMock.ListOffsets(new Dictionary<TopicPartition, OffsetSpec> { [p1] = OffsetSpec.Latest() });
            Assert.Equal(11, (await asyncLatest.PartitionResult(p1).Get()).Offset());
        }

        [Fact]
        public async Task ListConsumerGroupOffsetsReadTheUpdatedGroupOffsets()
        {
            var p0 = new TopicPartition("group-offsets", 0);
            var p1 = new TopicPartition("group-offsets", 1);
            using var mock = new MockAdminClient(Brokers, Broker0);
            mock.AddTopic(false, "group-offsets", TwoPartitions(), null);
            mock.UpdateConsumerGroupOffsets(new Dictionary<TopicPartition, long> { [p0] = 12, [p1] = 34 });

            // The update names no group: every group id reports the offsets.
            var offsets = mock.ListConsumerGroupOffsets("any-group").PartitionsToOffsetAndMetadata().Get();
            // Offsets 12 and 34 came from the update, because any-group never committed.
            Assert.Equal(12, offsets[p0].Offset());
            Assert.Equal(34, offsets[p1].Offset());

            // A group's own later commit takes precedence for its partition; a later update overrides it again.
            mock.AlterConsumerGroupOffsets("committing", new Dictionary<TopicPartition, OffsetAndMetadata> { [p0] = new OffsetAndMetadata(20) }).All().Get();
            // After the commit of 20, group committing reads 20 for p0 instead of the updated 12.
            Assert.Equal(20, mock.ListConsumerGroupOffsets("committing").PartitionsToOffsetAndMetadata().Get()[p0].Offset());
            mock.UpdateConsumerGroupOffsets(new Dictionary<TopicPartition, long> { [p0] = 25 });
            // The update to 25 comes after the commit, so it overrides the 20 for this group.
            Assert.Equal(25, mock.ListConsumerGroupOffsets("committing").PartitionsToOffsetAndMetadata().Get()[p0].Offset());
            // A delete removes the group's offsets, the updated ones included; other group ids still report them.
            mock.DeleteConsumerGroupOffsets("committing", new[] { p0, p1 }).All().Get();
            // The group's list is empty, so even p1's updated 34 is gone for it.
            Assert.Empty(mock.ListConsumerGroupOffsets("committing").PartitionsToOffsetAndMetadata().Get());
            // any-group still sees the updated 25 for p0 after the other group's delete.
            Assert.Equal(25, mock.ListConsumerGroupOffsets("any-group").PartitionsToOffsetAndMetadata().Get()[p0].Offset());

            await using var asyncMock = new AsyncMockAdminClient(Brokers, Broker0);
            asyncMock.AddTopic(false, "group-offsets", TwoPartitions(), null);
            asyncMock.UpdateConsumerGroupOffsets(new Dictionary<TopicPartition, long> { [p1] = 8 });
            // another-group never committed, so it reports the update value 8 for p1.
            var asyncOffsets = await asyncMock.ListConsumerGroupOffsets("another-group").PartitionsToOffsetAndMetadata().Get();
            Assert.Equal(8, asyncOffsets[p1].Offset());
        }

        [Fact]
        public async Task TimeoutNextRequestFailsExactlyTheNextRequests()
        {
            using var mock = new MockAdminClient(Brokers, Broker0);
            // The count is in requests, not topics, so with 2 the create and the following listing
            // both fail.
            mock.TimeoutNextRequest(2);
            var timedOutCreate = mock.CreateTopics(new[] { new NewTopic("after-timeouts", 1, 1) });
            // The exception type is qualified with Common.Errors because System.TimeoutException
            // is also in scope through using System.
            FailsWith<Common.Errors.TimeoutException>(() => timedOutCreate.All().Get());
            FailsWith<Common.Errors.TimeoutException>(() => mock.ListTopics().Names().Get());
            // The timed-out create changed nothing; the third request runs.
            Assert.DoesNotContain("after-timeouts", mock.ListTopics().Names().Get());
            // Creating the same name now succeeds, which shows the timed-out create left no topic
            // behind.
            mock.CreateTopics(new[] { new NewTopic("after-timeouts", 1, 1) }).All().Get();

            await using var asyncMock = new AsyncMockAdminClient(Brokers, Broker0);
            asyncMock.TimeoutNextRequest(1);
            // With one scripted timeout, only this first DescribeCluster fails; the next one
            // returns DEFAULT_CLUSTER_ID.
            await FailsWithAsync<Common.Errors.TimeoutException>(() => asyncMock.DescribeCluster().ClusterId().Get());
            Assert.Equal(AsyncMockAdminClient.DEFAULT_CLUSTER_ID, await asyncMock.DescribeCluster().ClusterId().Get());
        }

        [Fact]
        public async Task MarkTopicForDeletionAndFetchesUntilVisibleHideTheTopic()
        {
            using var mock = new MockAdminClient(Brokers, Broker0);
            mock.AddTopic(false, "deleting", TwoPartitions(), null);
            mock.AddTopic(false, "appearing", TwoPartitions(), null);

            // Once marked, the topic is missing from listings and descriptions, yet it still
            // blocks a create of the same name with TopicExistsException.
            mock.MarkTopicForDeletion("deleting");
            Assert.DoesNotContain("deleting", mock.ListTopics().Names().Get());
            FailsWith<UnknownTopicOrPartitionException>(() => mock.DescribeTopics(new[] { "deleting" }).TopicNameValues()["deleting"].Get());
            FailsWith<TopicExistsException>(() => mock.CreateTopics(new[] { new NewTopic("deleting", 1, 1) }).All().Get());

            // Two fetches go by before the topic shows: a listing, then a description of it.
            mock.SetFetchesRemainingUntilVisible("appearing", 2);
            // First fetch: the listing still leaves the topic out.
            Assert.DoesNotContain("appearing", mock.ListTopics().Names().Get());
            // Second fetch: the description fails, and this uses up the count of 2.
            FailsWith<UnknownTopicOrPartitionException>(() => mock.DescribeTopics(new[] { "appearing" }).TopicNameValues()["appearing"].Get());
            // Third fetch: the topic is now listed.
            Assert.Contains("appearing", mock.ListTopics().Names().Get());
            // The visible topic has both partitions that it was added with.
            Assert.Equal(2, mock.DescribeTopics(new[] { "appearing" }).TopicNameValues()["appearing"].Get().Partitions().Count);

            // Both controls refuse a topic that was never added, and they throw directly rather
            // than through a future.
            Assert.Throws<UnknownTopicOrPartitionException>(() => mock.MarkTopicForDeletion("never-added"));
            Assert.Throws<UnknownTopicOrPartitionException>(() => mock.SetFetchesRemainingUntilVisible("never-added", 1));

            await using var asyncMock = new AsyncMockAdminClient(Brokers, Broker0);
            asyncMock.AddTopic(false, "appearing", TwoPartitions(), null);
            asyncMock.SetFetchesRemainingUntilVisible("appearing", 1);
            // With a count of 1, only this description fails, and the listing that follows already
            // shows the topic.
            await FailsWithAsync<UnknownTopicOrPartitionException>(() => asyncMock.DescribeTopics(new[] { "appearing" }).TopicNameValues()["appearing"].Get());
            Assert.Contains("appearing", await asyncMock.ListTopics().Names().Get());
        }

        [Fact]
        public async Task CloseKeepsTheMockUsableAndDisposeEndsIt()
        {
            // The parameterless constructor gives a default cluster, whose id is
            // DEFAULT_CLUSTER_ID.
            var mock = new MockAdminClient();
            // Close can be called repeatedly, with or without a timeout, and requests keep working
            // afterwards.
            mock.Close();
            mock.Close(TimeSpan.FromSeconds(1));
            Assert.Equal(MockAdminClient.DEFAULT_CLUSTER_ID, mock.DescribeCluster().ClusterId().Get());
            // Dispose ends the mock: both admin requests and mock controls then throw
            // IllegalStateException.
            mock.Dispose();
            Assert.Throws<IllegalStateException>(() => mock.DescribeCluster());
            Assert.Throws<IllegalStateException>(() => mock.TimeoutNextRequest(1));

            var asyncMock = new AsyncMockAdminClient();
            // On the async mock, Close and DisposeAsync are awaited. Afterwards requests throw,
            // while a further synchronous Dispose does not.
            await asyncMock.Close();
            await asyncMock.DisposeAsync();
            Assert.Throws<IllegalStateException>(() => asyncMock.ListTopics());
            asyncMock.Dispose();
        }
    }
}
