/*
 * Covers topic administration on a dedicated three-broker cluster: creating topics by count or by
 * explicit replica assignment, listing with and without internal topics, describing and deleting
 * by name and by id, growing partitions, describing the cluster, and closing clients. Most tests
 * use the blocking KafkaAdminClient; the last two repeat the topic jobs and the close sequence on
 * AsyncKafkaAdminClient. Each test uses its own topic names in the shared cluster, and one test
 * checks that a topic made by the admin client can be written by a KafkaProducer on the same
 * servers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Confluent.Kafka.Admin;
using Confluent.Kafka.Common;
using Confluent.Kafka.Common.Errors;
using Confluent.Kafka.Common.Serialization;
using Confluent.Kafka.Producer;
using Xunit;
using static Confluent.Kafka.Tests.FutureAssert;

namespace Confluent.Kafka.Tests
{
    public class AdminTopicsTests
    {
        // Three brokers (ids 0, 1, 2) in a cluster of this class's own.
        private const string Servers = "admin-topics-tests-0:9092,admin-topics-tests-1:9092,admin-topics-tests-2:9092";

        /// <summary>
        /// Returns a new dictionary on every call; the same settings serve the admin clients and
        /// the producer.
        /// </summary>
        private static Dictionary<string, object> Configs() => new() { ["bootstrap.servers"] = Servers };

        [Fact]
        public void CreateTopicsReportsTheTopicAndRejectsBadRequests()
        {
            using var admin = KafkaAdminClient.Create(Configs());
            // One topic is given a partition count and replication factor plus a config override;
            // the other a map from partition to replica broker ids, from which both counts follow:
            // two partitions of two replicas.
            var created = admin.CreateTopics(new[]
            {
                new NewTopic("create-counts", 3, 2).Configs(new Dictionary<string, string> { ["retention.ms"] = "1000" }),
                new NewTopic("create-assigned", new Dictionary<int, IReadOnlyList<int>>
                {
                    [0] = new[] { 2, 0 },
                    [1] = new[] { 1, 2 },
                }),
            });
            created.All().Get();
            Assert.Equal(3, created.NumPartitions("create-counts").Get());
            Assert.Equal(2, created.ReplicationFactor("create-counts").Get());
            // A created topic is expected to get a nonzero id.
            Assert.NotEqual(Uuid.ZERO_UUID, created.TopicId("create-counts").Get());
            // Config yields the topic's config entries; the retention override comes back as the
            // string "1000".
            Assert.Equal("1000", created.Config("create-counts").Get().Entries().Single(e => e.Name() == "retention.ms").Value());
            Assert.Equal(2, created.NumPartitions("create-assigned").Get());

            // The replica order of the assignment is kept, and the first replica listed, broker 2,
            // is expected as leader of partition 0.
            var assigned = admin.DescribeTopics(new[] { "create-assigned" }).TopicNameValues()["create-assigned"].Get();
            Assert.Equal(new[] { 2, 0 }, assigned.Partitions()[0].Replicas().Select(n => n.Id()));
            Assert.Equal(2, assigned.Partitions()[0].Leader().Id());

            // Recreating an existing name fails even with different partition and replica counts.
            var again = admin.CreateTopics(new[] { new NewTopic("create-counts", 1, 1) });
            FailsWith<TopicExistsException>(again.Values()["create-counts"]);

            // ValidateOnly still reports the partition count that would be created, yet the topic
            // never shows up in the listing.
            var validated = admin.CreateTopics(new[] { new NewTopic("create-validated", 5, 1) },
                new CreateTopicsOptions().ValidateOnly(true));
            Assert.Equal(5, validated.NumPartitions("create-validated").Get());
            Assert.DoesNotContain("create-validated", admin.ListTopics().Names().Get());
        }

        [Fact]
        public void ListTopicsShowsInternalTopicsOnlyWhenAsked()
        {
            using var admin = KafkaAdminClient.Create(Configs());
            // A topic named __consumer_offsets is created so there is an internal topic to list
            // next to a plain one.
            admin.CreateTopics(new[] { new NewTopic("__consumer_offsets", 1, 1), new NewTopic("list-plain", 1, 1) }).All().Get();

            // The default listing leaves internal topics out of both Names and NamesToListings.
            var plain = admin.ListTopics();
            Assert.Contains("list-plain", plain.Names().Get());
            Assert.DoesNotContain("__consumer_offsets", plain.NamesToListings().Get().Keys);

            // ListInternal(true) includes them, and IsInternal is true for the internal topic
            // only.
            var all = admin.ListTopics(new ListTopicsOptions().ListInternal(true));
            var listing = all.Listings().Get().Single(l => l.Name() == "__consumer_offsets");
            Assert.True(listing.IsInternal());
            Assert.False(all.NamesToListings().Get()["list-plain"].IsInternal());
        }

        [Fact]
        public void DescribeTopicsByNameAndByIdWithTheirPartitions()
        {
            using var admin = KafkaAdminClient.Create(Configs());
            // Replication factor 3 uses all three brokers, so each partition below has three
            // replicas.
            var created = admin.CreateTopics(new[] { new NewTopic("describe-me", 2, 3) });
            var id = created.TopicId("describe-me").Get();

            // AllTopicNames maps name to description; partitions come back numbered 0 and 1.
            var byName = admin.DescribeTopics(new[] { "describe-me" }).AllTopicNames().Get()["describe-me"];
            Assert.Equal(id, byName.TopicId());
            Assert.Equal(new[] { 0, 1 }, byName.Partitions().Select(p => p.Partition()));
            Assert.All(byName.Partitions(), p => Assert.Equal(3, p.Replicas().Count));

            // Describing by id gives a map keyed by the Uuid, from which the name is recovered.
            var byId = admin.DescribeTopics(TopicCollection.OfTopicIds(new[] { id })).AllTopicIds().Get()[id];
            Assert.Equal("describe-me", byId.Name());
            Assert.Equal(2, byId.Partitions().Count);

            // An unknown name fails the aggregated future with UnknownTopicOrPartitionException.
            FailsWith<UnknownTopicOrPartitionException>(admin.DescribeTopics(new[] { "describe-missing" }).AllTopicNames());
        }

        [Fact]
        public void DeleteTopicsByNameAndById()
        {
            using var admin = KafkaAdminClient.Create(Configs());
            var created = admin.CreateTopics(new[] { new NewTopic("delete-by-name", 1, 1), new NewTopic("delete-by-id", 1, 1) });
            var id = created.TopicId("delete-by-id").Get();

            admin.DeleteTopics(new[] { "delete-by-name" }).All().Get();
            // Deletion by id is looked up per id through TopicIdValues.
            admin.DeleteTopics(TopicCollection.OfTopicIds(new[] { id })).TopicIdValues()[id].Get();
            var names = admin.ListTopics().Names().Get();
            Assert.DoesNotContain("delete-by-name", names);
            Assert.DoesNotContain("delete-by-id", names);

            // A second delete of the same name fails because the topic is already gone.
            FailsWith<UnknownTopicOrPartitionException>(admin.DeleteTopics(new[] { "delete-by-name" }).All());
        }

        [Fact]
        public void CreatePartitionsIncreasesButNeverDecreases()
        {
            using var admin = KafkaAdminClient.Create(Configs());
            admin.CreateTopics(new[] { new NewTopic("grow", 1, 1) }).All().Get();

            // IncreaseTo sets the new total, not the number to add: 1 becomes 2, then 2 becomes 4.
            admin.CreatePartitions(new Dictionary<string, NewPartitions> { ["grow"] = NewPartitions.IncreaseTo(2) }).All().Get();
            // Assignments cover only the new partitions, in order: partition 2 gets replicas [1,
            // 2] and partition 3 gets [2].
            admin.CreatePartitions(new Dictionary<string, NewPartitions>
            {
                ["grow"] = NewPartitions.IncreaseTo(4, new[] { new[] { 1, 2 }, new[] { 2 } }),
            }).All().Get();
            var grown = admin.DescribeTopics(new[] { "grow" }).TopicNameValues()["grow"].Get();
            Assert.Equal(4, grown.Partitions().Count);
            Assert.Equal(new[] { 1, 2 }, grown.Partitions()[2].Replicas().Select(n => n.Id()));

            // Asking for 3 when 4 already exist fails with InvalidPartitionsException; the count
            // can't shrink.
            FailsWith<InvalidPartitionsException>(admin.CreatePartitions(
                new Dictionary<string, NewPartitions> { ["grow"] = NewPartitions.IncreaseTo(3) }).Values()["grow"]);
        }

        [Fact]
        public void DescribeClusterNamesItsBrokersAndController()
        {
            using var admin = KafkaAdminClient.Create(Configs());
            var cluster = admin.DescribeCluster();
            // Node ids are sorted first since order is not asserted; node 1's host matches its
            // bootstrap entry, and broker 0 is expected as controller.
            Assert.Equal(new[] { 0, 1, 2 }, cluster.Nodes().Get().Select(n => n.Id()).OrderBy(i => i));
            Assert.Equal("admin-topics-tests-1", cluster.Nodes().Get().Single(n => n.Id() == 1).Host());
            Assert.Equal(0, cluster.Controller().Get().Id());
            Assert.False(string.IsNullOrEmpty(cluster.ClusterId().Get()));
        }

        [Fact]
        public void ATopicCreatedByTheAdminIsWrittenByTheProducer()
        {
            using var admin = KafkaAdminClient.Create(Configs());
            // Four partitions so the producer can target partition 3 directly.
            admin.CreateTopics(new[] { new NewTopic("produced", 4, 1) }).All().Get();

            using (var producer = KafkaProducer<string, string>.Create(Configs(), new StringSerializer(), new StringSerializer()))
            {
                // Get blocks until the send is acknowledged; the first record in partition 3 of a
                // new topic lands at offset 0.
                var metadata = producer.Send(new ProducerRecord<string, string>("produced", 3, "k", "v")).Get();
                Assert.Equal(3, metadata.Partition());
                Assert.Equal(0, metadata.Offset());
            }

            var described = admin.DescribeTopics(new[] { "produced" }).TopicNameValues()["produced"].Get();
            Assert.Equal(4, described.Partitions().Count);
        }

        [Fact]
        public void SyncClientClosesOnceWithOrWithoutTimeout()
        {
            // Close with and without a timeout and Dispose can follow each other without throwing;
            // any later call throws IllegalStateException.
            var admin = KafkaAdminClient.Create(Configs());
            admin.Close(TimeSpan.FromSeconds(5));
            admin.Close();
            admin.Dispose();
            Assert.Throws<IllegalStateException>(() => admin.ListTopics());
        }

        [Fact]
        public async Task AsyncClientDoesTheTopicJobs()
        {
            // Same flow as the blocking tests with awaits: a second create fails, partitions grow
            // from 2 to 3, the cluster has three nodes, and the deleted topic leaves the listing.
            await using var admin = AsyncKafkaAdminClient.Create(Configs());
            var created = admin.CreateTopics(new[] { new NewTopic("async-topic", 2, 2) });
            await created.All().Get();
            Assert.Equal(2, await created.ReplicationFactor("async-topic").Get());
            await FailsWithAsync<TopicExistsException>(admin.CreateTopics(new[] { new NewTopic("async-topic", 2, 2) }).All());

            Assert.Contains("async-topic", await admin.ListTopics().Names().Get());
            var described = await admin.DescribeTopics(new[] { "async-topic" }).TopicNameValues()["async-topic"].Get();
            Assert.Equal(2, described.Partitions().Count);

            await admin.CreatePartitions(new Dictionary<string, NewPartitions> { ["async-topic"] = NewPartitions.IncreaseTo(3) }).All().Get();

            Assert.Equal(3, (await admin.DescribeCluster().Nodes().Get()).Count);
            await admin.DeleteTopics(new[] { "async-topic" }).All().Get();
            Assert.DoesNotContain("async-topic", await admin.ListTopics().Names().Get());
        }

        [Fact]
        public async Task AsyncClientClosesWithOrWithoutTimeout()
        {
            var admin = AsyncKafkaAdminClient.Create(Configs());
            await admin.Close(TimeSpan.FromSeconds(5));
            await admin.Close();
            // After Close, ListTopics throws at the call itself rather than returning a failed
            // future, which is why the synchronous Assert.Throws is used.
            Assert.Throws<IllegalStateException>(() => admin.ListTopics());
            await admin.DisposeAsync();

            // A synchronous Dispose is accepted on an async client that was never closed.
            AsyncKafkaAdminClient.Create(Configs()).Dispose();
        }
    }
}
