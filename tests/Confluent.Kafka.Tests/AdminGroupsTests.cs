/*
 * Exercises the admin client's group and transaction operations against a three-broker cluster,
 * using both the blocking KafkaAdminClient and the awaitable AsyncKafkaAdminClient. Every client
 * is built from Configs, so admin clients, producers and consumers all reach the same brokers.
 * Each test first drives real producers and consumers into a known state: an open transaction, a
 * stable group or committed offsets. It then checks what the admin calls report and how they
 * change that state. Group and transactional ids are unique per test, and listings are filtered by
 * them, because the cluster is shared and other tests' groups and transactions appear in the same
 * listings. Expected failures are checked with FailsWith and FailsWithAsync on the per-key or
 * combined futures.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Confluent.Kafka.Admin;
using Confluent.Kafka.Common;
using Confluent.Kafka.Common.Acl;
using Confluent.Kafka.Common.Errors;
using Confluent.Kafka.Common.Serialization;
using Confluent.Kafka.Consumer;
using Confluent.Kafka.Producer;
using Xunit;
using static Confluent.Kafka.Tests.FutureAssert;

namespace Confluent.Kafka.Tests
{
    public class AdminGroupsTests
    {
        // Three brokers (ids 0, 1, 2) in a cluster of this class's own; admin clients, producers and consumers
        // share it through this bootstrap.servers value.
        private const string Servers = "admin-groups-tests-0:9092,admin-groups-tests-1:9092,admin-groups-tests-2:9092";

        /// <summary>
        /// Starts from bootstrap.servers and copies each extra pair in order through the indexer. A
        /// later pair therefore replaces an earlier one, or the servers entry itself, when they
        /// share a key. With no extras the dictionary holds only the servers entry.
        /// </summary>
        private static Dictionary<string, object> Configs(params (string Key, object Value)[] extra)
        {
            var configs = new Dictionary<string, object> { ["bootstrap.servers"] = Servers };
            foreach (var (key, value) in extra)
            {
                configs[key] = value;
            }
            return configs;
        }

        /// <summary>
        /// Returns a producer with the given transactional.id and string serializers for key and
        /// value. Callers run InitTransactions before BeginTransaction, and each test passes an id
        /// of its own.
        /// </summary>
        private static KafkaProducer<string, string> NewTransactionalProducer(string transactionalId) =>
            KafkaProducer<string, string>.Create(Configs(("transactional.id", transactionalId)),
                new StringSerializer(), new StringSerializer());

        /// <summary>
        /// The three group settings are written after the extras, so an extra can't override them.
        /// Auto-commit is off, so a group's committed offsets are only those a test commits itself,
        /// which the offset test depends on. Earliest makes a new group start reading from the log
        /// start.
        /// </summary>
        private static KafkaConsumer<string, string> NewConsumer(string groupId, params (string Key, object Value)[] extra)
        {
            var configs = Configs(extra);
            configs["group.id"] = groupId;
            configs["auto.offset.reset"] = "earliest";
            configs["enable.auto.commit"] = "false";
            return KafkaConsumer<string, string>.Create(configs, new StringDeserializer(), new StringDeserializer());
        }

        [Fact]
        public void AnOpenTransactionIsDescribedListedAndAborted()
        {
            using var admin = KafkaAdminClient.Create(Configs());
            using var producer = NewTransactionalProducer("groups-txn-open");
            // The Send is awaited with Get, so the record is in the log at offset 0 and the
            // partition has joined the transaction before anything is described.
            producer.InitTransactions();
            producer.BeginTransaction();
            producer.Send(new ProducerRecord<string, string>("txn-open", 0, "k", "v")).Get();
            var tp = new TopicPartition("txn-open", 0);

            // Description picks the future of one id; the open transaction is expected to be
            // ONGOING with exactly the one partition written to.
            var description = admin.DescribeTransactions(new[] { "groups-txn-open" }).Description("groups-txn-open").Get();
            Assert.Equal(TransactionState.ONGOING, description.State());
            Assert.Equal(new[] { tp }, description.TopicPartitions());
            // An id that no producer has used fails All with TransactionalIdNotFoundException.
            FailsWith<TransactionalIdNotFoundException>(admin.DescribeTransactions(new[] { "groups-txn-missing" }).All());

            // All three filters must match at once: state ONGOING, an id matching the pattern, and
            // the producer id just described. So exactly this transaction is expected.
            var ongoing = admin.ListTransactions(new ListTransactionsOptions()
                .FilterStates(new[] { TransactionState.ONGOING })
                .FilterOnTransactionalIdPattern("groups-txn-o.*")
                .FilterProducerIds(new[] { description.ProducerId() })).All().Get();
            Assert.Equal("groups-txn-open", ongoing.Single().TransactionalId());
            // AllByBrokerId groups the listings by the broker that answered, and this transaction
            // is expected under its coordinator's id.
            var byBroker = admin.ListTransactions().AllByBrokerId().Get();
            Assert.Contains(byBroker[description.CoordinatorId()], l => l.TransactionalId() == "groups-txn-open");
            // No transaction is in PREPARE_COMMIT, so that filter gives an empty list rather than
            // a failure.
            Assert.Empty(admin.ListTransactions(new ListTransactionsOptions().FilterStates(new[] { TransactionState.PREPARE_COMMIT }))
                .All().Get());

            // The predicate picks this transaction's producer among the partition's active
            // producers. Its transaction starts at offset 0 because its record is the first in the
            // partition.
            var active = admin.DescribeProducers(new[] { tp }).PartitionResult(tp).Get().ActiveProducers()
                .Single(p => p.ProducerId() == description.ProducerId());
            Assert.Equal(0, active.CurrentTransactionStartOffset());

            // The abort is built from the producer id and epoch of the open transaction, with the
            // epoch cast to short for the spec.
            admin.AbortTransaction(new AbortTransactionSpec(tp, active.ProducerId(), (short)active.ProducerEpoch(), 0)).All().Get();
            // After the abort the producer is still listed as active on the partition, but with no
            // open transaction its start offset is null.
            var after = admin.DescribeProducers(new[] { tp }).All().Get()[tp].ActiveProducers().Single();
            Assert.Null(after.CurrentTransactionStartOffset());
        }

        [Fact]
        public async Task FencingAndTerminatingEndTheProducersTransactions()
        {
            await using var admin = AsyncKafkaAdminClient.Create(Configs());
            using var fenced = NewTransactionalProducer("groups-txn-fenced");
            fenced.InitTransactions();
            fenced.BeginTransaction();
            fenced.Send(new ProducerRecord<string, string>("txn-fenced", 0, "k", "v")).Get();
            // The description taken before fencing supplies the producer id that the fence result
            // is expected to keep.
            var before = await admin.DescribeTransactions(new[] { "groups-txn-fenced" }).Description("groups-txn-fenced").Get();

            // The fence result is expected to keep the producer id and report epoch 1. The open
            // transaction ends as COMPLETE_ABORT, and the fenced producer's commit throws
            // ProducerFencedException.
            var fence = admin.FenceProducers(new[] { "groups-txn-fenced" });
            await fence.All().Get();
            Assert.Equal(before.ProducerId(), await fence.ProducerId("groups-txn-fenced").Get());
            Assert.Equal((short)1, await fence.EpochId("groups-txn-fenced").Get());
            var after = await admin.DescribeTransactions(new[] { "groups-txn-fenced" }).All().Get();
            Assert.Equal(TransactionState.COMPLETE_ABORT, after["groups-txn-fenced"].State());
            Assert.Throws<ProducerFencedException>(() => fenced.CommitTransaction());

            using var terminated = NewTransactionalProducer("groups-txn-terminated");
            terminated.InitTransactions();
            terminated.BeginTransaction();
            terminated.Send(new ProducerRecord<string, string>("txn-fenced", 0, "k", "v")).Get();
            // FilterOnDuration(0) matches open transactions of any age. The fenced transaction has
            // already ended, so groups-txn-terminated is the only one expected. ByBrokerId yields
            // one future per broker; these are awaited together with Task.WhenAll and flattened.
            var listed = await admin.ListTransactions(new ListTransactionsOptions().FilterOnDuration(0)).ByBrokerId().Get();
            var open = await Task.WhenAll(listed.Values.Select(f => f.Get()));
            Assert.Equal("groups-txn-terminated", open.SelectMany(l => l).Single().TransactionalId());

            // ForceTerminateTransaction ends the transaction from the admin side, after which its
            // producer cannot commit and no ONGOING transaction is listed at all.
            await admin.ForceTerminateTransaction("groups-txn-terminated").Result().Get();
            Assert.Throws<ProducerFencedException>(() => terminated.CommitTransaction());
            Assert.Empty(await admin.ListTransactions(new ListTransactionsOptions().FilterStates(new[] { TransactionState.ONGOING }))
                .All().Get());
        }

        [Fact]
        public void AGroupIsListedAndDescribedWithItsMembersAndAssignments()
        {
            using var admin = KafkaAdminClient.Create(Configs());
            // Two partitions, so the range assignor can give each of the two members one
            // partition.
            admin.CreateTopics(new[] { new NewTopic("group-described", 2, 1) }).All().Get();
            // member-one is static through group.instance.id and member-two is dynamic. The client
            // ids let the described members be told apart.
            using var one = NewConsumer("groups-described", ("client.id", "member-one"), ("group.instance.id", "static-one"));
            using var two = NewConsumer("groups-described", ("client.id", "member-two"));
            one.Subscribe(new[] { "group-described" });
            // one polls once more after two has joined, so both consumers hold an assignment
            // before the group is described and the assignments are compared.
            one.Poll(TimeSpan.Zero);
            two.Subscribe(new[] { "group-described" });
            two.Poll(TimeSpan.Zero);
            one.Poll(TimeSpan.Zero);

            // ListGroups returns every group in the cluster, so this group's listing is picked out
            // by id.
            var listing = admin.ListGroups().All().Get().Single(l => l.GroupId() == "groups-described");
            Assert.Equal(GroupType.CLASSIC, listing.Type());
            Assert.Equal("consumer", listing.Protocol());
            Assert.Equal(GroupState.STABLE, listing.GroupState());
            // A group must match all three filters. The result splits into Valid listings and
            // Errors, and no errors are expected.
            var filtered = admin.ListGroups(new ListGroupsOptions()
                .InGroupStates(new[] { GroupState.STABLE })
                .WithTypes(new[] { GroupType.CLASSIC })
                .WithProtocolTypes(new[] { "consumer" }));
            Assert.Contains(filtered.Valid().Get(), l => l.GroupId() == "groups-described");
            Assert.Empty(filtered.Errors().Get());
            // A STABLE group does not match a filter on EMPTY.
            Assert.DoesNotContain(admin.ListGroups(new ListGroupsOptions().InGroupStates(new[] { GroupState.EMPTY })).All().Get(),
                l => l.GroupId() == "groups-described");

            // IncludeAuthorizedOperations(true) asks for the operations the client may perform on
            // the group, and DESCRIBE is expected among them.
            var described = admin.DescribeConsumerGroups(new[] { "groups-described" },
                new DescribeConsumerGroupsOptions().IncludeAuthorizedOperations(true)).DescribedGroups()["groups-described"].Get();
            Assert.Equal(GroupState.STABLE, described.GroupState());
            Assert.Equal("range", described.PartitionAssignor());
            Assert.Contains(described.Coordinator().Id(), new[] { 0, 1, 2 });
            Assert.Contains(AclOperation.DESCRIBE, described.AuthorizedOperations());
            var first = described.Members().Single(m => m.ClientId() == "member-one");
            var second = described.Members().Single(m => m.ClientId() == "member-two");
            Assert.Equal("static-one", first.GroupInstanceId());
            // Each consumer's own Assignment is sorted by partition so it compares in order with
            // the partitions of the described member.
            Assert.Equal(one.Assignment().OrderBy(p => p.Partition()), first.Assignment().TopicPartitions());
            Assert.Equal(two.Assignment().OrderBy(p => p.Partition()), second.Assignment().TopicPartitions());

            // DescribeClassicGroups gives the classic view of the same group: protocol range,
            // protocol type consumer, state STABLE and both members.
            var classic = admin.DescribeClassicGroups(new[] { "groups-described" }).All().Get()["groups-described"];
            Assert.Equal("range", classic.Protocol());
            Assert.Equal("consumer", classic.ProtocolType());
            Assert.Equal(ClassicGroupState.STABLE, classic.State());
            Assert.Equal(2, classic.Members().Count);
            FailsWith<GroupIdNotFoundException>(admin.DescribeConsumerGroups(new[] { "groups-missing" }).All());

            // Without members named, every member is removed.
            admin.RemoveMembersFromConsumerGroup("groups-described", new RemoveMembersFromConsumerGroupOptions()).All().Get();
            // Removing every member leaves the group EMPTY with no members; it is not deleted.
            var emptied = admin.DescribeClassicGroups(new[] { "groups-described" }).All().Get()["groups-described"];
            Assert.Equal(ClassicGroupState.EMPTY, emptied.State());
            Assert.Empty(emptied.Members());
        }

        [Fact]
        public void AGroupHasTheTypeOfItsMembersGroupProtocol()
        {
            using var admin = KafkaAdminClient.Create(Configs());
            admin.CreateTopics(new[] { new NewTopic("group-typed", 1, 1) }).All().Get();
            // The two groups differ only in group.protocol, so their listed and described types
            // show what that setting decides.
            using var consumerProtocol = NewConsumer("groups-typed-consumer", ("group.protocol", "consumer"));
            using var classicProtocol = NewConsumer("groups-typed-classic", ("group.protocol", "classic"));
            foreach (var consumer in new[] { consumerProtocol, classicProtocol })
            {
                consumer.Subscribe(new[] { "group-typed" });
                consumer.Poll(TimeSpan.Zero);
            }

            // The prefix filter drops other tests' groups from the shared listing, leaving at most
            // the two groups made here.
            IEnumerable<string> Listed(GroupType type) => admin.ListGroups(new ListGroupsOptions().WithTypes(new[] { type }))
                .All().Get().Select(l => l.GroupId()).Where(id => id.StartsWith("groups-typed-"));
            Assert.Equal(new[] { "groups-typed-consumer" }, Listed(GroupType.CONSUMER));
            Assert.Equal(new[] { "groups-typed-classic" }, Listed(GroupType.CLASSIC));
            // DescribeConsumerGroups describes groups of both types and reports each one's type.
            var described = admin.DescribeConsumerGroups(new[] { "groups-typed-consumer", "groups-typed-classic" }).All().Get();
            Assert.Equal(GroupType.CONSUMER, described["groups-typed-consumer"].Type());
            Assert.Equal(GroupType.CLASSIC, described["groups-typed-classic"].Type());
        }

        [Fact]
        public async Task GroupOffsetsAreListedAlteredAndDeleted()
        {
            await using var admin = AsyncKafkaAdminClient.Create(Configs());
            // group-offsets has two partitions. group-offsets-other is a topic the group is not
            // subscribed to, used to show that offset deletion is judged per topic.
            await admin.CreateTopics(new[] { new NewTopic("group-offsets", 2, 1), new NewTopic("group-offsets-other", 1, 1) }).All().Get();
            var tp0 = new TopicPartition("group-offsets", 0);
            var tp1 = new TopicPartition("group-offsets", 1);
            var other = new TopicPartition("group-offsets-other", 0);
            using var consumer = NewConsumer("groups-offsets");
            consumer.Subscribe(new[] { "group-offsets" });
            consumer.Poll(TimeSpan.Zero);
            // Only tp0 is committed, at offset 3 with metadata three; tp1 never gets a committed
            // offset.
            consumer.Commit(new Dictionary<TopicPartition, OffsetAndMetadata> { [tp0] = new OffsetAndMetadata(3, "three") });

            // Without a spec, only partitions that have a committed offset are listed, so tp0
            // alone appears.
            var listed = await admin.ListConsumerGroupOffsets("groups-offsets").PartitionsToOffsetAndMetadata().Get();
            Assert.Equal(tp0, listed.Single().Key);
            Assert.Equal(3, listed[tp0].Offset());
            Assert.Equal("three", listed[tp0].Metadata());
            // A spec naming partitions lists each of them, with null for tp1, which has nothing
            // committed. An empty spec for a group that never committed gives an empty map rather
            // than an error.
            var bySpec = await admin.ListConsumerGroupOffsets(new Dictionary<string, ListConsumerGroupOffsetsSpec>
            {
                ["groups-offsets"] = new ListConsumerGroupOffsetsSpec().TopicPartitions(new[] { tp0, tp1 }),
                ["groups-never-committed"] = new ListConsumerGroupOffsetsSpec(),
            }).All().Get();
            Assert.Equal(3, bySpec["groups-offsets"][tp0].Offset());
            Assert.Null(bySpec["groups-offsets"][tp1]);
            Assert.Empty(bySpec["groups-never-committed"]);

            // While the consumer is a member, the group's offsets are its own.
            var refused = admin.AlterConsumerGroupOffsets("groups-offsets",
                new Dictionary<TopicPartition, OffsetAndMetadata> { [tp1] = new OffsetAndMetadata(1) });
            // While the group has a live member, the alteration is refused for tp1 with
            // UnknownMemberIdException.
            await FailsWithAsync<UnknownMemberIdException>(refused.PartitionResult(tp1));
            // The group is subscribed to tp0's topic, so deleting tp0's offset fails, while other
            // succeeds in the same call. All fails because one partition failed.
            var subscribedTo = admin.DeleteConsumerGroupOffsets("groups-offsets", new[] { tp0, other });
            await FailsWithAsync<GroupSubscribedToTopicException>(subscribedTo.PartitionResult(tp0));
            await subscribedTo.PartitionResult(other).Get();
            await FailsWithAsync<GroupSubscribedToTopicException>(subscribedTo.All());

            // Closing the only member leaves the group empty, after which altering and deleting
            // offsets are accepted.
            consumer.Close();
            var altered = admin.AlterConsumerGroupOffsets("groups-offsets", new Dictionary<TopicPartition, OffsetAndMetadata>
            {
                [tp0] = new OffsetAndMetadata(4),
                [tp1] = new OffsetAndMetadata(5, "five"),
            });
            await altered.All().Get();
            // Deleting tp0 after it was set to 4 leaves only tp1, at 5 with metadata five.
            await admin.DeleteConsumerGroupOffsets("groups-offsets", new[] { tp0 }).All().Get();
            var after = await admin.ListConsumerGroupOffsets("groups-offsets").PartitionsToOffsetAndMetadata().Get();
            Assert.Equal(tp1, after.Single().Key);
            Assert.Equal(5, after[tp1].Offset());
            Assert.Equal("five", after[tp1].Metadata());
        }

        [Fact]
        public void AGroupIsDeletedOnceItsConsumersClosedAndItsStaticMemberWasRemoved()
        {
            using var admin = KafkaAdminClient.Create(Configs());
            admin.CreateTopics(new[] { new NewTopic("group-deleted", 1, 1) }).All().Get();
            // Neither member is in a using declaration: both are closed mid-test so the remaining
            // membership can be checked, and they are disposed at the end.
            var staticMember = NewConsumer("groups-deleted", ("group.instance.id", "static-deleted"));
            var dynamicMember = NewConsumer("groups-deleted");
            staticMember.Subscribe(new[] { "group-deleted" });
            staticMember.Poll(TimeSpan.Zero);
            dynamicMember.Subscribe(new[] { "group-deleted" });
            dynamicMember.Poll(TimeSpan.Zero);

            // The dynamic member leaves at close; the static one stays until its session times out.
            dynamicMember.Close();
            staticMember.Close();
            // The static member is still listed after its close, so the group is not empty and
            // deleting it fails with GroupNotEmptyException.
            var remaining = admin.DescribeConsumerGroups(new[] { "groups-deleted" }).All().Get()["groups-deleted"].Members();
            Assert.Equal("static-deleted", remaining.Single().GroupInstanceId());
            FailsWith<GroupNotEmptyException>(admin.DeleteConsumerGroups(new[] { "groups-deleted" }).All());

            var missing = new MemberToRemove("static-missing");
            // Each named member gets its own result. static-deleted is removed, while
            // static-missing, never in the group, fails with UnknownMemberIdException. Results are
            // looked up with a fresh MemberToRemove of the same instance id, so the lookup goes by
            // id and not by the object.
            var removal = admin.RemoveMembersFromConsumerGroup("groups-deleted",
                new RemoveMembersFromConsumerGroupOptions(new[] { new MemberToRemove("static-deleted"), missing }).Reason("test"));
            removal.MemberResult(new MemberToRemove("static-deleted")).Get();
            FailsWith<UnknownMemberIdException>(removal.MemberResult(missing));

            // With its static member removed, the group has no members left, so deletion succeeds
            // and the group drops out of the listing.
            admin.DeleteConsumerGroups(new[] { "groups-deleted" }).All().Get();
            Assert.DoesNotContain(admin.ListGroups().All().Get(), l => l.GroupId() == "groups-deleted");
            staticMember.Dispose();
            dynamicMember.Dispose();
        }
    }
}
