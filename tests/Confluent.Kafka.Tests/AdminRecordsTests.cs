/*
 * Exercises the admin client's record, offset, config, leader election, reassignment and log
 * directory operations against a three-broker cluster of its own. Each test creates a topic with a
 * fixed layout and, where needed, writes records to partition 0 with Produce. It then checks that
 * the admin calls report and change that state as expected. Most steps use the blocking
 * KafkaAdminClient; an AsyncKafkaAdminClient serves the awaited ones. Topics created from a
 * replica map pin partition 0 to known brokers, so leaders, replica lists and log directories can
 * be checked by broker id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Confluent.Kafka.Admin;
using Confluent.Kafka.Common;
using Confluent.Kafka.Common.Config;
using Confluent.Kafka.Common.Errors;
using Confluent.Kafka.Common.Serialization;
using Confluent.Kafka.Consumer;
using Confluent.Kafka.Producer;
using Xunit;
using static Confluent.Kafka.Tests.FutureAssert;

namespace Confluent.Kafka.Tests
{
    public class AdminRecordsTests
    {
        // Three brokers (ids 0, 1, 2) in a cluster of this class's own.
        private const string Servers = "admin-records-tests-0:9092,admin-records-tests-1:9092,admin-records-tests-2:9092";

        private static Dictionary<string, object> Configs() => new() { ["bootstrap.servers"] = Servers };

        /// <summary>
        /// Blocks until creation completes, so the topic exists before a test writes to it or
        /// describes it.
        /// </summary>
        private static void CreateTopic(KafkaAdminClient admin, NewTopic topic) => admin.CreateTopics(new[] { topic }).All().Get();

        // Writes values to partition 0 of the topic, with the given timestamps when there are any.
        private static void Produce(string topic, int count, long[] timestamps = null)
        {
            // A new producer is made for each call, and each Send is awaited with Get, so records
            // land in order. Record i has key "k"+i and value "value-"+i. When given, timestamps
            // needs at least count entries; with no array every record gets a null timestamp.
            using var producer = KafkaProducer<string, string>.Create(Configs(), new StringSerializer(), new StringSerializer());
            for (int i = 0; i < count; i++)
            {
                producer.Send(new ProducerRecord<string, string>(topic, 0, timestamps?[i], "k" + i, "value-" + i)).Get();
            }
        }

        /// <summary>
        /// Builds the one-entry map ListOffsets takes, for the tests that ask about a single
        /// partition.
        /// </summary>
        private static Dictionary<TopicPartition, OffsetSpec> Spec(TopicPartition tp, OffsetSpec spec) => new() { [tp] = spec };

        [Fact]
        public async Task DeleteRecordsMovesTheLogStartThatAConsumerThenReadsFrom()
        {
            using var admin = KafkaAdminClient.Create(Configs());
            CreateTopic(admin, new NewTopic("records-delete", 1, 1));
            // Five records, at offsets 0 to 4.
            Produce("records-delete", 5);
            var tp = new TopicPartition("records-delete", 0);

            // Deleting before offset 3 removes offsets 0 to 2, so the returned low watermark and
            // the earliest listed offset are both 3.
            var deleted = admin.DeleteRecords(new Dictionary<TopicPartition, RecordsToDelete> { [tp] = RecordsToDelete.BeforeOffset(3) });
            Assert.Equal(3, deleted.LowWatermarks()[tp].Get().LowWatermark());
            Assert.Equal(3, admin.ListOffsets(Spec(tp, OffsetSpec.Earliest())).PartitionResult(tp).Get().Offset());

            // A consumer with no group.id, assigned the partition directly. Earliest makes it
            // start at the new log start, so its first two records are offsets 3 and 4, the first
            // holding value-3.
            using (var consumer = KafkaConsumer<string, string>.Create(
                       new Dictionary<string, object> { ["bootstrap.servers"] = Servers, ["auto.offset.reset"] = "earliest" },
                       new StringDeserializer(), new StringDeserializer()))
            {
                consumer.Assign(new[] { tp });
                var records = ConsumerTests.PollAtLeast(consumer, 2);
                Assert.Equal(new long[] { 3, 4 }, records.Select(r => r.Offset()));
                Assert.Equal("value-3", records[0].Value());
            }

            await using var asyncAdmin = AsyncKafkaAdminClient.Create(Configs());
            // The log ends at offset 5, so deleting before offset 6 reaches past its end and fails
            // with OffsetOutOfRangeException.
            var pastTheEnd = asyncAdmin.DeleteRecords(new Dictionary<TopicPartition, RecordsToDelete> { [tp] = RecordsToDelete.BeforeOffset(6) });
            await FailsWithAsync<Common.Errors.OffsetOutOfRangeException>(pastTheEnd.All());
        }

        [Fact]
        public async Task ListOffsetsBySpecAndIsolationLevel()
        {
            using var admin = KafkaAdminClient.Create(Configs());
            CreateTopic(admin, new NewTopic("records-offsets", 1, 1));
            // Timestamps 1000, 3000 and 2000 go to offsets 0, 1 and 2, so the largest timestamp is
            // not at the last offset.
            Produce("records-offsets", 3, new long[] { 1000, 3000, 2000 });
            var tp = new TopicPartition("records-offsets", 0);

            var earliest = admin.ListOffsets(Spec(tp, OffsetSpec.Earliest())).PartitionResult(tp).Get();
            Assert.Equal(0, earliest.Offset());
            // Latest is the offset after the last record, 3 here.
            Assert.Equal(3, admin.ListOffsets(Spec(tp, OffsetSpec.Latest())).PartitionResult(tp).Get().Offset());
            // MaxTimestamp points at offset 1, which carries 3000.
            var max = admin.ListOffsets(Spec(tp, OffsetSpec.MaxTimestamp())).All().Get()[tp];
            Assert.Equal((1, 3000), (max.Offset(), max.Timestamp()));
            // ForTimestamp(1500) gives the earliest offset whose timestamp is at least 1500.
            // Offset 0 has 1000 and offset 1 has 3000, so the answer is offset 1 with 3000, even
            // though offset 2's 2000 is closer.
            var atOrAfter = admin.ListOffsets(Spec(tp, OffsetSpec.ForTimestamp(1500))).PartitionResult(tp).Get();
            Assert.Equal((1, 3000), (atOrAfter.Offset(), atOrAfter.Timestamp()));
            // No record has a timestamp at or after 5000, so the offset is -1.
            Assert.Equal(-1, admin.ListOffsets(Spec(tp, OffsetSpec.ForTimestamp(5000))).PartitionResult(tp).Get().Offset());
            FailsWith<UnknownTopicOrPartitionException>(
                admin.ListOffsets(Spec(new TopicPartition("records-offsets-missing", 0), OffsetSpec.Latest())).All());

            // An open transaction holds the last stable offset at its first record.
            using var producer = KafkaProducer<string, string>.Create(
                new Dictionary<string, object> { ["bootstrap.servers"] = Servers, ["transactional.id"] = "records-offsets-txn" },
                new StringSerializer(), new StringSerializer());
            producer.InitTransactions();
            producer.BeginTransaction();
            // These two sends are not awaited; Flush waits for both, so they are in the log before
            // offsets are listed.
            producer.Send(new ProducerRecord<string, string>("records-offsets", 0, "k", "open-1"));
            producer.Send(new ProducerRecord<string, string>("records-offsets", 0, "k", "open-2"));
            producer.Flush();

            await using var asyncAdmin = AsyncKafkaAdminClient.Create(Configs());
            // Under the default isolation, Latest counts the two open records: 3 + 2 = 5. Under
            // READ_COMMITTED it stops at 3, where the open transaction begins.
            var uncommitted = await asyncAdmin.ListOffsets(Spec(tp, OffsetSpec.Latest())).PartitionResult(tp).Get();
            Assert.Equal(5, uncommitted.Offset());
            var committed = await asyncAdmin.ListOffsets(Spec(tp, OffsetSpec.Latest()),
                new ListOffsetsOptions().IsolationLevel(IsolationLevel.READ_COMMITTED)).PartitionResult(tp).Get();
            Assert.Equal(3, committed.Offset());
            producer.AbortTransaction();
        }

        [Fact]
        public async Task ConfigsAreDescribedAlteredAndListed()
        {
            using var admin = KafkaAdminClient.Create(Configs());
            // retention.ms is set on the topic itself, so it is later described with
            // DYNAMIC_TOPIC_CONFIG as its source.
            CreateTopic(admin, new NewTopic("records-configs", 1, 1)
                .Configs(new Dictionary<string, string> { ["retention.ms"] = "1000" }));
            var topic = new ConfigResource(ConfigResourceType.TOPIC, "records-configs");
            // A broker resource is named by its id as a string.
            var broker = new ConfigResource(ConfigResourceType.BROKER, "1");

            // Both resources are described in one call. IncludeSynonyms and IncludeDocumentation
            // fill in the synonyms, listed from the topic name to the broker name, and the
            // documentation text. The describe without options below gets no synonyms and null
            // documentation.
            var described = admin.DescribeConfigs(new[] { topic, broker },
                new DescribeConfigsOptions().IncludeSynonyms(true).IncludeDocumentation(true)).All().Get();
            var retention = described[topic].Entries().Single(e => e.Name() == "retention.ms");
            Assert.Equal(("1000", ConfigEntry.ConfigSource.DYNAMIC_TOPIC_CONFIG, ConfigEntry.ConfigType.LONG),
                (retention.Value(), retention.Source(), retention.Type()));
            Assert.Equal(new[] { "retention.ms", "log.retention.ms" }, retention.Synonyms().Select(s => s.Name()));
            Assert.False(string.IsNullOrEmpty(retention.Documentation()));
            Assert.Equal("1", described[broker].Entries().Single(e => e.Name() == "broker.id").Value());
            var plain = admin.DescribeConfigs(new[] { topic }).Values()[topic].Get().Entries().Single(e => e.Name() == "retention.ms");
            Assert.Empty(plain.Synonyms());
            Assert.Null(plain.Documentation());

            // The three ops go in one call: DELETE returns retention.ms to its default, SET sets
            // segment.bytes, and APPEND adds compact to the cleanup.policy list. The SUBTRACT of
            // delete is a separate call, and the test expects the list to end as compact alone.
            admin.IncrementalAlterConfigs(new Dictionary<ConfigResource, IReadOnlyCollection<AlterConfigOp>>
            {
                [topic] = new[]
                {
                    new AlterConfigOp(new ConfigEntry("retention.ms", null), OpType.DELETE),
                    new AlterConfigOp(new ConfigEntry("segment.bytes", "1048576"), OpType.SET),
                    new AlterConfigOp(new ConfigEntry("cleanup.policy", "compact"), OpType.APPEND),
                },
            }).All().Get();
            admin.IncrementalAlterConfigs(new Dictionary<ConfigResource, IReadOnlyCollection<AlterConfigOp>>
            {
                [topic] = new[] { new AlterConfigOp(new ConfigEntry("cleanup.policy", "delete"), OpType.SUBTRACT) },
            }).All().Get();
            // ValidateOnly checks the change without applying it, so min.insync.replicas still
            // reads 1 when described.
            admin.IncrementalAlterConfigs(new Dictionary<ConfigResource, IReadOnlyCollection<AlterConfigOp>>
            {
                [topic] = new[] { new AlterConfigOp(new ConfigEntry("min.insync.replicas", "2"), OpType.SET) },
            }, new AlterConfigsOptions().ValidateOnly(true)).All().Get();
            var altered = admin.DescribeConfigs(new[] { topic }).All().Get()[topic].Entries().ToDictionary(e => e.Name());
            // The deleted retention.ms now reads as the default value, with DEFAULT_CONFIG as its
            // source.
            Assert.Equal(("604800000", ConfigEntry.ConfigSource.DEFAULT_CONFIG), (altered["retention.ms"].Value(), altered["retention.ms"].Source()));
            Assert.Equal("1048576", altered["segment.bytes"].Value());
            Assert.Equal("compact", altered["cleanup.policy"].Value());
            Assert.Equal("1", altered["min.insync.replicas"].Value());

            await using var asyncAdmin = AsyncKafkaAdminClient.Create(Configs());
            // An unknown config name fails that resource's future with
            // InvalidConfigurationException.
            var unknownName = asyncAdmin.IncrementalAlterConfigs(new Dictionary<ConfigResource, IReadOnlyCollection<AlterConfigOp>>
            {
                [topic] = new[] { new AlterConfigOp(new ConfigEntry("no.such.config", "1"), OpType.SET) },
            });
            await FailsWithAsync<InvalidConfigurationException>(unknownName.Values()[topic]);
            // The broker config is set on broker 1 alone and reads back with DYNAMIC_BROKER_CONFIG
            // as its source.
            await asyncAdmin.IncrementalAlterConfigs(new Dictionary<ConfigResource, IReadOnlyCollection<AlterConfigOp>>
            {
                [broker] = new[] { new AlterConfigOp(new ConfigEntry("log.retention.ms", "5000"), OpType.SET) },
            }).All().Get();
            var brokerRetention = (await asyncAdmin.DescribeConfigs(new[] { broker }).Values()[broker].Get())
                .Entries().Single(e => e.Name() == "log.retention.ms");
            Assert.Equal(("5000", ConfigEntry.ConfigSource.DYNAMIC_BROKER_CONFIG), (brokerRetention.Value(), brokerRetention.Source()));
            await FailsWithAsync<UnknownTopicOrPartitionException>(asyncAdmin.DescribeConfigs(
                new[] { new ConfigResource(ConfigResourceType.TOPIC, "records-configs-missing") }).All());

            // Listing with no types gives resources of every type, topics and brokers alike.
            // Restricted to BROKER, the listing gives the three broker ids in order.
            var every = await asyncAdmin.ListConfigResources().All().Get();
            Assert.Contains(topic, every);
            Assert.Contains(broker, every);
            var brokers = admin.ListConfigResources(new[] { ConfigResourceType.BROKER }, new ListConfigResourcesOptions()).All().Get();
            Assert.Equal(new[] { "0", "1", "2" }, brokers.Select(r => r.Name()));
            Assert.Contains(topic, admin.ListConfigResources().All().Get());
        }

        [Fact]
        public async Task ElectLeadersPreferredAndUnclean()
        {
            using var admin = KafkaAdminClient.Create(Configs());
            // Partition 0 is placed on brokers 0 and 1 with 0 first, so broker 0 is both the
            // preferred replica and the first leader.
            CreateTopic(admin, new NewTopic("records-elect", new Dictionary<int, IReadOnlyList<int>> { [0] = new[] { 0, 1 } }));
            var tp = new TopicPartition("records-elect", 0);
            // Reordering the replicas takes effect at once and keeps the leader, which is no longer the preferred one.
            admin.AlterPartitionReassignments(new Dictionary<TopicPartition, NewPartitionReassignment>
            {
                [tp] = new NewPartitionReassignment(new[] { 1, 0 }),
            }).All().Get();
            // Broker 0 still leads although broker 1 is now first in the list.
            Assert.Equal(0, admin.DescribeTopics(new[] { "records-elect" }).AllTopicNames().Get()["records-elect"].Partitions()[0].Leader().Id());

            // The PREFERRED election moves leadership to broker 1. In the Partitions map, a null
            // value marks a partition whose election succeeded.
            var elected = admin.ElectLeaders(ElectionType.PREFERRED, new[] { tp });
            Assert.Null(elected.Partitions().Get()[tp]);
            elected.All().Get();
            var partition = admin.DescribeTopics(new[] { "records-elect" }).AllTopicNames().Get()["records-elect"].Partitions()[0];
            Assert.Equal(new[] { 1, 0 }, partition.Replicas().Select(n => n.Id()));
            Assert.Equal(1, partition.Leader().Id());

            await using var asyncAdmin = AsyncKafkaAdminClient.Create(Configs());
            // Asked again, the map holds an ElectionNotNeededException for tp in place of null,
            // and Partitions itself does not fail. All does fail, here for an UNCLEAN election on
            // a partition that already has a leader.
            var again = await asyncAdmin.ElectLeaders(ElectionType.PREFERRED, new[] { tp }).Partitions().Get();
            Assert.IsType<ElectionNotNeededException>(again[tp]);
            await FailsWithAsync<ElectionNotNeededException>(asyncAdmin.ElectLeaders(ElectionType.UNCLEAN, new[] { tp }).All());
            // Asked for every partition, the ones already led by their preferred replica are left out.
            Assert.DoesNotContain(tp, admin.ElectLeaders(ElectionType.PREFERRED, null).Partitions().Get().Keys);
        }

        [Fact]
        public async Task ReassignmentsStayPendingUntilTheAddedReplicasCatchUpOrTheyAreCancelled()
        {
            using var admin = KafkaAdminClient.Create(Configs());
            // Partition 0 starts on brokers 0 and 1.
            CreateTopic(admin, new NewTopic("records-reassign", new Dictionary<int, IReadOnlyList<int>> { [0] = new[] { 0, 1 } }));
            var tp = new TopicPartition("records-reassign", 0);

            // Moving to 1 and 2 adds broker 2 and drops broker 0. Until broker 2 catches up the
            // reassignment stays pending, and its replica list is the target 1, 2 followed by the
            // removing replica 0.
            admin.AlterPartitionReassignments(new Dictionary<TopicPartition, NewPartitionReassignment>
            {
                [tp] = new NewPartitionReassignment(new[] { 1, 2 }),
            }).Values()[tp].Get();
            var pending = admin.ListPartitionReassignments(new[] { tp }).Reassignments().Get()[tp];
            Assert.Equal(new[] { 1, 2, 0 }, pending.Replicas());
            Assert.Equal(new[] { 2 }, pending.AddingReplicas());
            Assert.Equal(new[] { 0 }, pending.RemovingReplicas());
            Assert.Contains(tp, admin.ListPartitionReassignments().Reassignments().Get().Keys);

            await using var asyncAdmin = AsyncKafkaAdminClient.Create(Configs());
            // A null reassignment for a partition cancels the one in progress. Afterwards none is
            // listed, and the replicas are back to 0 and 1.
            var cancel = new Dictionary<TopicPartition, NewPartitionReassignment> { [tp] = null };
            await asyncAdmin.AlterPartitionReassignments(cancel).All().Get();
            Assert.Empty(await asyncAdmin.ListPartitionReassignments(new[] { tp }).Reassignments().Get());
            var replicas = admin.DescribeTopics(new[] { "records-reassign" }).AllTopicNames().Get()["records-reassign"].Partitions()[0].Replicas();
            Assert.Equal(new[] { 0, 1 }, replicas.Select(n => n.Id()));

            // Cancelling again finds nothing in progress, so tp's future fails.
            await FailsWithAsync<NoReassignmentInProgressException>(asyncAdmin.AlterPartitionReassignments(cancel).Values()[tp]);
            // The topic has a single partition, so partition 3 is unknown and the Reassignments
            // future fails.
            await FailsWithAsync<UnknownTopicOrPartitionException>(
                asyncAdmin.ListPartitionReassignments(new[] { new TopicPartition("records-reassign", 3) }).Reassignments());
        }

        [Fact]
        public async Task LogDirsReportTheReplicasOfEachBroker()
        {
            using var admin = KafkaAdminClient.Create(Configs());
            // Replicas go on brokers 2 and 0, so broker 1 holds none, which the log dir checks
            // below rely on.
            CreateTopic(admin, new NewTopic("records-logdirs", new Dictionary<int, IReadOnlyList<int>> { [0] = new[] { 2, 0 } }));
            Produce("records-logdirs", 2);
            var tp = new TopicPartition("records-logdirs", 0);

            // Broker 0 is expected to have a single log dir holding the replica, while broker 1's
            // dir does not list the partition.
            var dirs = admin.DescribeLogDirs(new[] { 0, 1 }).All().Get();
            var dir0 = Assert.Single(dirs[0]);
            Assert.Equal("/var/lib/kafka/data-0", dir0.Key);
            var replica = dir0.Value.ReplicaInfos()[tp];
            // The expected size adds up the key and value lengths of both records. Records 0 and 1
            // have equal lengths, so 2 × (2 + 7) = 18.
            Assert.Equal(2 * ("k0".Length + "value-0".Length), replica.Size());
            Assert.DoesNotContain(tp, dirs[1]["/var/lib/kafka/data-1"].ReplicaInfos().Keys);

            var onBroker2 = new TopicPartitionReplica("records-logdirs", 0, 2);
            var onBroker1 = new TopicPartitionReplica("records-logdirs", 0, 1);
            // Broker 2's replica is moved to data-2, the dir the partition is later found in on
            // broker 2. It reads back there with lag 0 and no future dir. Broker 1 has no replica
            // of the partition, so its current dir is null.
            admin.AlterReplicaLogDirs(new Dictionary<TopicPartitionReplica, string> { [onBroker2] = "/var/lib/kafka/data-2" }).All().Get();
            var infos = admin.DescribeReplicaLogDirs(new[] { onBroker2, onBroker1 }).All().Get();
            Assert.Equal(("/var/lib/kafka/data-2", 0L, (string)null), (infos[onBroker2].CurrentReplicaLogDir(),
                infos[onBroker2].CurrentReplicaOffsetLag(), infos[onBroker2].FutureReplicaLogDir()));
            Assert.Null(infos[onBroker1].CurrentReplicaLogDir());

            await using var asyncAdmin = AsyncKafkaAdminClient.Create(Configs());
            // A path that is not one of broker 2's log dirs fails that replica's future with
            // LogDirNotFoundException.
            var elsewhere = asyncAdmin.AlterReplicaLogDirs(new Dictionary<TopicPartitionReplica, string> { [onBroker2] = "/mnt/elsewhere" });
            await FailsWithAsync<LogDirNotFoundException>(elsewhere.Values()[onBroker2]);
            // Descriptions gives one future per broker; broker 2's data-2 dir is expected to hold
            // the partition.
            var described = await asyncAdmin.DescribeLogDirs(new[] { 2 }).Descriptions()[2].Get();
            Assert.Contains(tp, described["/var/lib/kafka/data-2"].ReplicaInfos().Keys);
        }
    }
}
