/*
 * Exercises MockConsumer<string, string> without a broker: records are queued with AddRecord,
 * offsets are set with UpdateBeginningOffsets, UpdateEndOffsets and UpdateDurationOffsets, and
 * Poll hands the queued records back. A partition has to be assigned before records are added to
 * it, and it needs a starting offset, either from a reset strategy or from a commit, before it can
 * be positioned or polled. The offset reset strategy is the string passed to the constructor.
 * Rebalances and lost partitions are driven by the test and seen through a listener that records
 * each callback as text. Scripted poll and offset exceptions each fire once and then clear.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Confluent.Kafka.Common;
using Confluent.Kafka.Common.Errors;
using Confluent.Kafka.Common.Header.Internals;
using Confluent.Kafka.Common.Record;
using Confluent.Kafka.Consumer;
using Xunit;

namespace Confluent.Kafka.Tests
{
    public class MockConsumerTests
    {
        /// <summary>
        /// Both partitions belong to topic mock, the same name that the subscription tests use.
        /// </summary>
        private static readonly TopicPartition Tp0 = new TopicPartition("mock", 0);
        private static readonly TopicPartition Tp1 = new TopicPartition("mock", 1);

        [Fact]
        public void AddedRecordsArePolledBackInOrderWithKeysValuesAndHeaders()
        {
            using var consumer = new MockConsumer<string, string>("earliest");
            consumer.Assign(new[] { Tp0 });
            // Beginning offset 0 sets the starting position under earliest, so records at offsets
            // 0..2 are all polled.
            consumer.UpdateBeginningOffsets(new Dictionary<TopicPartition, long> { [Tp0] = 0 });
            for (int i = 0; i < 3; i++)
            {
                var headers = new RecordHeaders().Add("h", Encoding.UTF8.GetBytes("hv" + i));
                // Record 1 gets a null key. The timestamps are 100+i with CREATE_TIME, and 7 is
                // read back as the leader epoch.
                consumer.AddRecord(new ConsumerRecord<string, string>(Tp0.Topic(), 0, i, 100 + i,
                    TimestampType.CREATE_TIME, 2, 2, i == 1 ? null : "k" + i, "v" + i, headers, 7));
            }

            // With at most 2 records per Poll, the three records take two polls: two, then one.
            consumer.SetMaxPollRecords(2);
            consumer.ScheduleNopPollTask();
            var first = consumer.Poll(TimeSpan.FromMilliseconds(250)).ToList();
            // LastPollTimeout holds the timeout of the latest Poll, read here before the second
            // Poll replaces it.
            Assert.Equal(TimeSpan.FromMilliseconds(250), consumer.LastPollTimeout());
            var second = consumer.Poll(TimeSpan.Zero).ToList();

            Assert.Equal(2, first.Count);
            var all = first.Concat(second).ToList();
            Assert.Equal(new long[] { 0, 1, 2 }, all.Select(r => r.Offset()));
            Assert.Equal(new[] { "k0", null, "k2" }, all.Select(r => r.Key()));
            Assert.Equal(new[] { "v0", "v1", "v2" }, all.Select(r => r.Value()));
            Assert.Equal(new[] { "hv0", "hv1", "hv2" },
                all.Select(r => Encoding.UTF8.GetString(r.Headers().LastHeader("h").Value())));
            Assert.Equal(101, all[1].Timestamp());
            Assert.Equal(7, all[2].LeaderEpoch());
            // All three records have been returned, so a further Poll is empty.
            Assert.True(consumer.Poll(TimeSpan.Zero).IsEmpty());
        }

        [Fact]
        public void RecordsArePolledOnlyForAssignedUnpausedPartitions()
        {
            using var consumer = new MockConsumer<string, string>("earliest");
            // Adding a record for a partition that is not assigned throws IllegalStateException.
            Assert.Throws<IllegalStateException>(() => consumer.AddRecord(Record(Tp0, 0, "v")));

            consumer.Assign(new[] { Tp0 });
            consumer.UpdateBeginningOffsets(new Dictionary<TopicPartition, long> { [Tp0] = 0 });
            consumer.AddRecord(Record(Tp0, 0, "v"));
            // Pause holds the record back rather than dropping it: after Resume the same record is
            // polled.
            consumer.Pause(new[] { Tp0 });
            Assert.True(consumer.Poll(TimeSpan.Zero).IsEmpty());
            consumer.Resume(new[] { Tp0 });
            Assert.Equal("v", consumer.Poll(TimeSpan.Zero).Single().Value());
        }

        [Fact]
        public void PositionsCommitsAndOffsetLookups()
        {
            using var consumer = new MockConsumer<string, string>("earliest");
            consumer.Assign(new[] { Tp0 });
            consumer.UpdateBeginningOffsets(new Dictionary<TopicPartition, long> { [Tp0] = 0 });
            consumer.UpdateEndOffsets(new Dictionary<TopicPartition, long> { [Tp0] = 10 });
            for (int i = 0; i < 3; i++)
            {
                consumer.AddRecord(Record(Tp0, i, "v" + i));
            }

            // Before any poll, the position comes from beginning offset 0 under earliest.
            Assert.Equal(0, consumer.Position(Tp0));
            Assert.Equal(3, consumer.Poll(TimeSpan.Zero).Count());
            // Polling offsets 0..2 moves the position to 3, one past the last record.
            Assert.Equal(3, consumer.Position(Tp0));
            // Lag is end offset 10 minus position 3, which gives 7.
            Assert.Equal(7, consumer.CurrentLag(Tp0));

            // A Commit with no arguments stores the current position, 3.
            consumer.Commit();
            Assert.Equal(3, consumer.Committed(new[] { Tp0 })[Tp0].Offset());
            // An explicit commit replaces it with offset 1 and metadata "one".
            consumer.Commit(new Dictionary<TopicPartition, OffsetAndMetadata> { [Tp0] = new OffsetAndMetadata(1, "one") });
            Assert.Equal("one", consumer.Committed(new[] { Tp0 })[Tp0].Metadata());

            consumer.Seek(Tp0, 5);
            Assert.Equal(5, consumer.Position(Tp0));
            // SeekToEnd moves to end offset 10, and SeekToBeginning moves back to 0.
            consumer.SeekToEnd(new[] { Tp0 });
            Assert.Equal(10, consumer.Position(Tp0));
            consumer.SeekToBeginning(new[] { Tp0 });
            Assert.Equal(0, consumer.Position(Tp0));

            Assert.Equal(0, consumer.BeginningOffsets(new[] { Tp0 })[Tp0]);
            Assert.Equal(10, consumer.EndOffsets(new[] { Tp0 })[Tp0]);
            // No offsets were ever set for Tp1, so the lookup throws IllegalStateException.
            Assert.Throws<IllegalStateException>(() => consumer.EndOffsets(new[] { Tp1 }));
        }

        [Fact]
        public void PartitionMetadataAndPatternSubscription()
        {
            using var consumer = new MockConsumer<string, string>("earliest");
            var leader = new Node(1, "broker", 9092, null, false);
            consumer.UpdatePartitions("mock", new[]
            {
                new PartitionInfo("mock", 0, leader, new[] { leader }, new[] { leader }, new Node[0]),
                new PartitionInfo("mock", 1, leader, new[] { leader }, new[] { leader }, new Node[0]),
            });
            consumer.UpdatePartitions("other", new[] { new PartitionInfo("other", 0, leader, new Node[0], new Node[0], new Node[0]) });

            Assert.Equal(new[] { 0, 1 }, consumer.PartitionsFor("mock").Select(p => p.Partition()));
            // The topic names are sorted before comparing, so the assert does not depend on key
            // order.
            Assert.Equal(new[] { "mock", "other" }, consumer.ListTopics().Keys.OrderBy(t => t));

            // Pattern mo.* matches mock but not other, among the topics known through
            // UpdatePartitions.
            consumer.Subscribe(new SubscriptionPattern("mo.*"));
            Assert.Equal(new[] { "mock" }, consumer.Subscription());
        }

        /// <summary>
        /// Beginning 2, end 9 and duration offset 5: earliest gives 2, latest gives 9, and
        /// by_duration:PT1H gives the 5 set through UpdateDurationOffsets.
        /// </summary>
        [Theory]
        [InlineData("earliest", 2)]
        [InlineData("latest", 9)]
        [InlineData("by_duration:PT1H", 5)]
        public void EachOffsetResetStrategyPositionsAPartitionWithoutACommit(string strategy, long expected)
        {
            using var consumer = new MockConsumer<string, string>(strategy);
            consumer.Assign(new[] { Tp0 });
            consumer.UpdateBeginningOffsets(new Dictionary<TopicPartition, long> { [Tp0] = 2 });
            consumer.UpdateEndOffsets(new Dictionary<TopicPartition, long> { [Tp0] = 9 });
            consumer.UpdateDurationOffsets(new Dictionary<TopicPartition, long> { [Tp0] = 5 });

            // There is no commit, so Position falls back on the reset strategy.
            Assert.Equal(expected, consumer.Position(Tp0));
        }

        [Fact]
        public void NoneFailsWithoutAnOffsetAndUsesTheCommittedOne()
        {
            using var consumer = new MockConsumer<string, string>("none");
            consumer.Assign(new[] { Tp0 });
            consumer.AddRecord(Record(Tp0, 4, "v"));

            // With strategy none and no commit, both Position and Poll throw
            // NoOffsetForPartitionException naming Tp0.
            Assert.Equal(new[] { Tp0 }, Assert.Throws<NoOffsetForPartitionException>(() => consumer.Position(Tp0)).Partitions());
            Assert.Equal(new[] { Tp0 }, Assert.Throws<NoOffsetForPartitionException>(() => consumer.Poll(TimeSpan.Zero)).Partitions());

            // A commit of 4 supplies the position, so the record at offset 4 is polled, even
            // though no beginning offset was set.
            consumer.Commit(new Dictionary<TopicPartition, OffsetAndMetadata> { [Tp0] = new OffsetAndMetadata(4) });
            Assert.Equal(4, consumer.Position(Tp0));
            Assert.Equal(4, consumer.Poll(TimeSpan.Zero).Single().Offset());
        }

        [Fact]
        public void RebalanceCallsTheListenerAndDropsQueuedRecords()
        {
            var listener = new Listener();
            using var consumer = new MockConsumer<string, string>("earliest");
            // Rebalance below assigns partitions to this subscription and reports each change to
            // the listener.
            consumer.Subscribe(new[] { "mock" }, listener);
            consumer.UpdateBeginningOffsets(new Dictionary<TopicPartition, long> { [Tp0] = 0, [Tp1] = 0 });

            consumer.Rebalance(new[] { Tp0 });
            consumer.AddRecord(Record(Tp0, 0, "dropped"));
            // Tp0 is revoked and assigned again, so the record queued in between is dropped, even
            // though Tp0 remains assigned.
            consumer.Rebalance(new[] { Tp0, Tp1 });

            Assert.Equal(new[] { "assigned 0", "revoked 0", "assigned 0,1" }, listener.Events);
            Assert.Equal(new[] { Tp0, Tp1 }, consumer.Assignment().OrderBy(p => p.Partition()));
            Assert.True(consumer.Poll(TimeSpan.Zero).IsEmpty());

            // A record added after the rebalance is kept and polled.
            consumer.AddRecord(Record(Tp1, 0, "kept"));
            Assert.Equal("kept", consumer.Poll(TimeSpan.Zero).Single().Value());
        }

        [Fact]
        public void LosePartitionsCallsTheLostCallbackAndDropsOnlyTheirRecords()
        {
            var listener = new Listener();
            using var consumer = new MockConsumer<string, string>("earliest");
            consumer.Subscribe(new[] { "mock" }, listener);
            consumer.UpdateBeginningOffsets(new Dictionary<TopicPartition, long> { [Tp0] = 0, [Tp1] = 0 });
            consumer.Rebalance(new[] { Tp0, Tp1 });
            consumer.AddRecord(Record(Tp0, 0, "lost"));
            consumer.AddRecord(Record(Tp1, 0, "kept"));

            // LosePartitions calls OnPartitionsLost instead of revoked, removes Tp0 from the
            // assignment and drops only Tp0's queued record.
            consumer.LosePartitions(new[] { Tp0 });

            Assert.Equal("lost 0", listener.Events.Last());
            Assert.Equal(new[] { Tp1 }, consumer.Assignment());
            Assert.Equal(new[] { "kept" }, consumer.Poll(TimeSpan.Zero).Select(r => r.Value()));
            // Losing a partition that is no longer assigned throws IllegalStateException.
            Assert.Throws<IllegalStateException>(() => consumer.LosePartitions(new[] { Tp0 }));
        }

        [Fact]
        public void ScriptedPollAndOffsetsExceptionsReachTheCallerUnchanged()
        {
            using var consumer = new MockConsumer<string, string>("earliest");
            consumer.Assign(new[] { Tp0 });
            consumer.UpdateBeginningOffsets(new Dictionary<TopicPartition, long> { [Tp0] = 0 });

            var pollFailure = new KafkaException("poll failed");
            consumer.SetPollException(pollFailure);
            // The same instance is thrown once; the next Poll returns normally, here with no
            // records.
            Assert.Same(pollFailure, Assert.Throws<KafkaException>(() => consumer.Poll(TimeSpan.Zero)));
            Assert.True(consumer.Poll(TimeSpan.Zero).IsEmpty());

            var commitFailure = new CommitFailedException("commit failed");
            consumer.SetOffsetsException(commitFailure);
            Assert.Same(commitFailure, Assert.Throws<CommitFailedException>(() => consumer.Commit()));
            // With the scripted failure spent, this Commit stores the position, 0, since nothing
            // has been polled yet.
            consumer.Commit();

            // CommitAsync takes the scripted exception too: it commits nothing and hands it to the callback.
            consumer.AddRecord(Record(Tp0, 0, "v"));
            // Polling the record moves the position to 1, so there is something new to commit.
            consumer.Poll(TimeSpan.Zero);
            var asyncFailure = new KafkaException("boom");
            consumer.SetOffsetsException(asyncFailure);
            var completed = new System.Threading.Tasks.TaskCompletionSource<IReadOnlyDictionary<TopicPartition, OffsetAndMetadata>>();
            consumer.CommitAsync(new ConsumerTests.CommitCallback(completed));
            consumer.Poll(TimeSpan.Zero);
            // The test polls before reading the callback's task, which holds the scripted instance
            // as its inner exception.
            Assert.Same(asyncFailure, completed.Task.Exception!.InnerException);
            // The committed offset stays at the 0 from before, so the failed async commit stored
            // nothing; the plain Commit then stores position 1.
            Assert.Equal(0, consumer.Committed(new[] { Tp0 })[Tp0].Offset());
            consumer.Commit();
            Assert.Equal(1, consumer.Committed(new[] { Tp0 })[Tp0].Offset());

            var lookupFailure = new KafkaException("lookup failed");
            consumer.SetOffsetsException(lookupFailure);
            // Offset lookups also take the scripted exception, once; the repeated call returns
            // beginning offset 0.
            Assert.Same(lookupFailure, Assert.Throws<KafkaException>(() => consumer.BeginningOffsets(new[] { Tp0 })));
            Assert.Equal(0, consumer.BeginningOffsets(new[] { Tp0 })[Tp0]);
        }

        [Fact]
        public void CloseClosesTheMock()
        {
            var consumer = new MockConsumer<string, string>("earliest");
            consumer.Assign(new[] { Tp0 });
            Assert.False(consumer.Closed());

            consumer.Close();

            // After Close, Closed reports true and Poll throws IllegalStateException; a Dispose
            // afterwards is still allowed.
            Assert.True(consumer.Closed());
            Assert.Throws<IllegalStateException>(() => consumer.Poll(TimeSpan.Zero));
            consumer.Dispose();
        }

        /// <summary>
        /// Gives every record the key k; fields other than topic, partition, offset, key and value
        /// are left to the shorter constructor.
        /// </summary>
        private static ConsumerRecord<string, string> Record(TopicPartition tp, long offset, string value)
            => new ConsumerRecord<string, string>(tp.Topic(), tp.Partition(), offset, "k", value);

        /// <summary>
        /// Records each callback as its kind plus the sorted partition numbers, for example
        /// "assigned 0,1", so the asserts do not depend on collection order.
        /// </summary>
        private sealed class Listener : IConsumerRebalanceListenerWithPartitionsLost
        {
            internal List<string> Events { get; } = new List<string>();

            public void OnPartitionsRevoked(IReadOnlyCollection<TopicPartition> partitions) => Add("revoked", partitions);

            public void OnPartitionsAssigned(IReadOnlyCollection<TopicPartition> partitions) => Add("assigned", partitions);

            public void OnPartitionsLost(IReadOnlyCollection<TopicPartition> partitions) => Add("lost", partitions);

            private void Add(string kind, IReadOnlyCollection<TopicPartition> partitions)
                => Events.Add(kind + " " + string.Join(",", partitions.Select(p => p.Partition()).OrderBy(p => p)));
        }
    }
}
