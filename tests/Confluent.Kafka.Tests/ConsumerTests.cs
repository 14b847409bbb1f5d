/*
 * Drives KafkaConsumer against a single broker: round trips of produced records, commits and
 * positions, pause and resume, offset lookups, group rebalancing, commit on dispose, wakeup, and
 * the typed errors of misuse. NewConsumer builds every consumer with earliest reset and
 * auto-commit off, so each committed offset a test asserts comes from its own calls; Produce
 * writes numbered records one acknowledged send at a time. PollAtLeast loops short polls until a
 * count or a deadline is reached, the two listener classes record or act on rebalance callbacks,
 * and CommitCallback turns the async commit callback into a task the test can await.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Confluent.Kafka.Admin;
using Confluent.Kafka.Common;
using Confluent.Kafka.Common.Errors;
using Confluent.Kafka.Common.Header.Internals;
using Confluent.Kafka.Common.Record;
using Confluent.Kafka.Common.Serialization;
using Confluent.Kafka.Consumer;
using Confluent.Kafka.Producer;
using Xunit;

namespace Confluent.Kafka.Tests
{
    public class ConsumerTests
    {
        /// <summary>
        /// One broker for every test here; each test uses its own topic and group names.
        /// </summary>
        private const string Bootstrap = "consumer-tests:9092";

        /// <summary>
        /// Bounds PollAtLeast's loop and single polls that must return a record.
        /// </summary>
        private static readonly TimeSpan Wait = TimeSpan.FromSeconds(5);

        [Fact]
        public void ProducedRecordsReadBackBySubscribeAndAssign()
        {
            // Three records with keys k0..k2, values v0..v2 and header h set to hv0..hv2; the
            // partition is null, leaving the choice to the producer.
            const string topic = "roundtrip";
            using (var producer = KafkaProducer<string, string>.Create(
                       new Dictionary<string, object> { ["bootstrap.servers"] = Bootstrap },
                       new StringSerializer(), new StringSerializer()))
            {
                for (int i = 0; i < 3; i++)
                {
                    var headers = new RecordHeaders().Add("h", Encoding.UTF8.GetBytes("hv" + i));
                    // Get waits for each acknowledgement, so the records land in send order at
                    // offsets 0, 1 and 2.
                    producer.Send(new ProducerRecord<string, string>(topic, null, "k" + i, "v" + i, headers)).Get();
                }
            }

            // Read twice, once through a group subscription and once by assigning partition 0 with
            // no group; both must see the same three records.
            using (var subscribed = NewConsumer("roundtrip-group"))
            {
                subscribed.Subscribe(new[] { topic });
                AssertRoundTrip(PollAtLeast(subscribed, 3));
            }

            using (var assigned = NewConsumer(null))
            {
                assigned.Assign(new[] { new TopicPartition(topic, 0) });
                AssertRoundTrip(PollAtLeast(assigned, 3));
            }
        }

        [Fact]
        public async Task CommitCommittedSeekAndPosition()
        {
            // Five records, at offsets 0 to 4.
            var tp = new TopicPartition("positions", 0);
            Produce(tp.Topic(), 5);
            using var consumer = NewConsumer("positions-group");
            consumer.Assign(new[] { tp });

            // Before polling the position is 0 because auto.offset.reset is earliest; after all
            // five records it is 5, the next offset to read.
            Assert.Equal(0, consumer.Position(tp));
            Assert.Equal(5, PollAtLeast(consumer, 5).Count);
            Assert.Equal(5, consumer.Position(tp));

            // The argument-free Commit stores the current position 5; the explicit form then
            // overwrites it with 2 and attaches metadata.
            consumer.Commit();
            Assert.Equal(5, consumer.Committed(new[] { tp })[tp].Offset());
            consumer.Commit(new Dictionary<TopicPartition, OffsetAndMetadata> { [tp] = new OffsetAndMetadata(2, "two") });
            OffsetAndMetadata committed = consumer.Committed(new[] { tp })[tp];
            Assert.Equal(2, committed.Offset());
            Assert.Equal("two", committed.Metadata());

            var completed = new TaskCompletionSource<IReadOnlyDictionary<TopicPartition, OffsetAndMetadata>>();
            // The async commit reports through the callback; the zero-length Poll gives the
            // consumer a chance to deliver that callback before the await.
            consumer.CommitAsync(new Dictionary<TopicPartition, OffsetAndMetadata> { [tp] = new OffsetAndMetadata(3) },
                new CommitCallback(completed));
            consumer.Poll(TimeSpan.Zero);
            Assert.Equal(3, (await completed.Task)[tp].Offset());
            Assert.Equal(3, consumer.Committed(new[] { tp })[tp].Offset());

            // Seek sets the next offset to read, so the next poll's first record has offset 1;
            // SeekToEnd and SeekToBeginning then move to 5 and 0.
            consumer.Seek(tp, 1);
            Assert.Equal(1, consumer.Position(tp));
            Assert.Equal(1, consumer.Poll(Wait).First().Offset());
            consumer.SeekToEnd(new[] { tp });
            Assert.Equal(5, consumer.Position(tp));
            consumer.SeekToBeginning(new[] { tp });
            Assert.Equal(0, consumer.Position(tp));

            // A new consumer of the group starts at the committed offset.
            using var next = NewConsumer("positions-group");
            next.Assign(new[] { tp });
            // 3 is the last committed offset, independent of where the first consumer's position
            // was left (0).
            Assert.Equal(3, next.Position(tp));
        }

        [Fact]
        public void PauseAndResume()
        {
            var tp = new TopicPartition("paused", 0);
            Produce(tp.Topic(), 2);
            using var consumer = NewConsumer(null);
            consumer.Assign(new[] { tp });

            // While paused, a 50 ms poll returns nothing even though two records are waiting.
            consumer.Pause(new[] { tp });
            Assert.Equal(new[] { tp }, consumer.Paused());
            Assert.True(consumer.Poll(TimeSpan.FromMilliseconds(50)).IsEmpty());

            // Resume empties the paused set and the waiting records arrive.
            consumer.Resume(new[] { tp });
            Assert.Empty(consumer.Paused());
            Assert.Equal(2, PollAtLeast(consumer, 2).Count);
        }

        [Fact]
        public void OffsetLookups()
        {
            var tp = new TopicPartition("lookups", 0);
            // Taken before producing, so every record's timestamp is at or after it.
            long before = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            Produce(tp.Topic(), 4);
            using var consumer = NewConsumer(null);

            Assert.Equal(0, consumer.BeginningOffsets(new[] { tp })[tp]);
            Assert.Equal(4, consumer.EndOffsets(new[] { tp })[tp]);
            // The earliest offset with a timestamp at or after before is 0; a long.MaxValue target
            // has no such record and maps to null.
            OffsetAndTimestamp found = consumer.OffsetsForTimes(new Dictionary<TopicPartition, long> { [tp] = before })[tp];
            Assert.Equal(0, found.Offset());
            Assert.True(found.Timestamp() >= before);
            Assert.Null(consumer.OffsetsForTimes(new Dictionary<TopicPartition, long> { [tp] = long.MaxValue })[tp]);

            Assert.Single(consumer.PartitionsFor(tp.Topic()));
            Assert.Contains(tp.Topic(), consumer.ListTopics().Keys);

            // Position 1 with end offset 4 gives a lag of 3.
            consumer.Assign(new[] { tp });
            consumer.Seek(tp, 1);
            Assert.Equal(3, consumer.CurrentLag(tp));
        }

        [Fact]
        public void RebalanceBetweenTwoConsumersOfOneGroup()
        {
            const string topic = "rebalanced";
            using (var admin = KafkaAdminClient.Create(new Dictionary<string, object> { ["bootstrap.servers"] = Bootstrap }))
            {
                // Two partitions so a rebalance can split them one per member.
                admin.CreateTopics(new[] { new NewTopic(topic, 2, 1) }).All().Get();
            }

            var first = new Listener();
            var second = new Listener();
            using var one = NewConsumer("rebalanced-group");
            using var two = NewConsumer("rebalanced-group");
            one.Subscribe(new[] { topic }, first);
            // A zero-timeout poll lets the lone member receive both partitions, recorded as a
            // single "assigned 0,1" event.
            one.Poll(TimeSpan.Zero);
            Assert.Equal(new[] { "assigned 0,1" }, first.TakeEvents());

            // When the second member joins, the first loses both partitions and gets one back
            // while the second gets the other; both end in the same generation.
            two.Subscribe(new[] { topic }, second);
            two.Poll(TimeSpan.Zero);
            one.Poll(TimeSpan.Zero);
            var bothAssignments = one.Assignment().Concat(two.Assignment()).Select(p => p.Partition()).OrderBy(p => p);
            Assert.Equal(new[] { 0, 1 }, bothAssignments);
            Assert.Single(one.Assignment());
            Assert.Equal(new[] { "revoked 0,1", "assigned " + one.Assignment().Single().Partition() }, first.TakeEvents());
            Assert.Equal(new[] { "assigned " + two.Assignment().Single().Partition() }, second.TakeEvents());
            Assert.Equal(one.GroupMetadata().GenerationId(), two.GroupMetadata().GenerationId());

            // Closing the second consumer revokes its one partition, and Last still holds that
            // partition from its earlier assignment event; the first consumer then regains both.
            two.Close();
            Assert.Equal(new[] { "revoked " + second.Last }, second.TakeEvents());
            one.Poll(TimeSpan.Zero);
            Assert.Equal(2, one.Assignment().Count);
            Assert.Equal("assigned 0,1", first.TakeEvents().Last());
        }

        [Fact]
        public void DisposeRunsARevokedListenerThatCommits()
        {
            var tp = new TopicPartition("dispose-commit", 0);
            Produce(tp.Topic(), 2);
            // CommitOnRevoke commits when partitions are revoked; leaving the using block disposes
            // the consumer, whose revocation commits position 2.
            var listener = new CommitOnRevoke();
            using (var consumer = NewConsumer("dispose-commit-group"))
            {
                listener.Consumer = consumer;
                consumer.Subscribe(new[] { tp.Topic() }, listener);
                Assert.Equal(2, PollAtLeast(consumer, 2).Count);
            }

            using var next = NewConsumer("dispose-commit-group");
            // A fresh member of the group, with no assignment, reads back the offset 2 committed
            // on dispose.
            Assert.Equal(2, next.Committed(new[] { tp })[tp].Offset());
        }

        [Fact]
        public async Task WakeupInterruptsABlockingPoll()
        {
            using var consumer = NewConsumer("wakeup-group");
            consumer.Subscribe(new[] { "wakeup" });
            // Poll blocks on another thread for up to 30 s; Wakeup from this thread makes it throw
            // WakeupException.
            Task poll = Task.Run(() => consumer.Poll(TimeSpan.FromSeconds(30)));
            await Task.Delay(100);
            consumer.Wakeup();
            await Assert.ThrowsAsync<WakeupException>(() => poll);
            // The next poll returns without throwing, so the wakeup affected only the poll it
            // interrupted.
            consumer.Poll(TimeSpan.Zero);
        }

        [Fact]
        public void ErrorPathsRaiseTheTypedExceptions()
        {
            var tp = new TopicPartition("errors", 0);
            Produce(tp.Topic(), 1);

            // Without a group.id, Subscribe and Commit throw InvalidGroupIdException, while Assign
            // is allowed.
            using (var groupless = NewConsumer(null))
            {
                Assert.Throws<InvalidGroupIdException>(() => groupless.Subscribe(new[] { tp.Topic() }));
                groupless.Assign(new[] { tp });
                Assert.Throws<InvalidGroupIdException>(() => groupless.Commit());

                // Partition 7 is not assigned, so Seek, Position and Pause on it throw
                // IllegalStateException.
                var other = new TopicPartition("errors", 7);
                Assert.Throws<IllegalStateException>(() => groupless.Seek(other, 0));
                Assert.Throws<IllegalStateException>(() => groupless.Position(other));
                Assert.Throws<IllegalStateException>(() => groupless.Pause(new[] { other }));
            }

            // With auto.offset.reset "none" and no committed offset, Poll throws
            // NoOffsetForPartitionException naming the partition.
            using (var strict = NewConsumer("errors-group", "none"))
            {
                strict.Assign(new[] { tp });
                var error = Assert.Throws<NoOffsetForPartitionException>(() => strict.Poll(TimeSpan.Zero));
                Assert.Equal(new[] { tp }, error.Partitions());
            }
        }

        /// <summary>
        /// A null groupId leaves group.id unset, which is how the groupless tests get a consumer
        /// without a group; auto-commit is always off.
        /// </summary>
        private static KafkaConsumer<string, string> NewConsumer(string groupId, string autoOffsetReset = "earliest")
        {
            var configs = new Dictionary<string, object>
            {
                ["bootstrap.servers"] = Bootstrap,
                ["auto.offset.reset"] = autoOffsetReset,
                ["enable.auto.commit"] = "false",
            };
            if (groupId != null)
            {
                configs["group.id"] = groupId;
            }

            return KafkaConsumer<string, string>.Create(configs, new StringDeserializer(), new StringDeserializer());
        }

        /// <summary>
        /// Sends count records with keys k0.. and values v0.., waiting for each, with no explicit
        /// partition.
        /// </summary>
        private static void Produce(string topic, int count)
        {
            using var producer = KafkaProducer<string, string>.Create(
                new Dictionary<string, object> { ["bootstrap.servers"] = Bootstrap },
                new StringSerializer(), new StringSerializer());
            for (int i = 0; i < count; i++)
            {
                producer.Send(new ProducerRecord<string, string>(topic, "k" + i, "v" + i)).Get();
            }
        }

        /// <summary>
        /// Polls in 200 ms steps until at least count records or the Wait deadline; it can return
        /// fewer on timeout, or more if one poll overshoots, which the callers' count assertions
        /// catch.
        /// </summary>
        internal static List<ConsumerRecord<string, string>> PollAtLeast(KafkaConsumer<string, string> consumer, int count)
        {
            var records = new List<ConsumerRecord<string, string>>();
            DateTime deadline = DateTime.UtcNow + Wait;
            while (records.Count < count && DateTime.UtcNow < deadline)
            {
                records.AddRange(consumer.Poll(TimeSpan.FromMilliseconds(200)));
            }

            return records;
        }

        /// <summary>
        /// Checks the three round-trip records in offset order; SerializedKeySize is 2 because each
        /// key such as "k0" is two UTF-8 bytes, and LastHeader takes the last value stored under
        /// "h".
        /// </summary>
        private static void AssertRoundTrip(List<ConsumerRecord<string, string>> records)
        {
            Assert.Equal(3, records.Count);
            for (int i = 0; i < 3; i++)
            {
                ConsumerRecord<string, string> record = records[i];
                Assert.Equal(i, record.Offset());
                Assert.Equal("k" + i, record.Key());
                Assert.Equal("v" + i, record.Value());
                Assert.Equal("hv" + i, Encoding.UTF8.GetString(record.Headers().LastHeader("h").Value()));
                Assert.Equal(TimestampType.CREATE_TIME, record.TimestampType());
                Assert.Equal(2, record.SerializedKeySize());
            }
        }

        /// <summary>
        /// Records each callback as a string like "revoked 0,1" with partitions sorted; TakeEvents
        /// returns and clears them so every assertion sees only the events since the previous call.
        /// </summary>
        private sealed class Listener : IConsumerRebalanceListener
        {
            private readonly List<string> _events = new List<string>();

            /// <summary>
            /// Keeps the partition list of the latest callback, which survives TakeEvents.
            /// </summary>
            internal string Last { get; private set; } = string.Empty;

            public void OnPartitionsRevoked(IReadOnlyCollection<TopicPartition> partitions) => Add("revoked", partitions);

            public void OnPartitionsAssigned(IReadOnlyCollection<TopicPartition> partitions) => Add("assigned", partitions);

            internal string[] TakeEvents()
            {
                string[] events = _events.ToArray();
                _events.Clear();
                return events;
            }

            private void Add(string kind, IReadOnlyCollection<TopicPartition> partitions)
            {
                Last = string.Join(",", partitions.Select(p => p.Partition()).OrderBy(p => p));
                _events.Add(kind + " " + Last);
            }
        }

        private sealed class CommitOnRevoke : IConsumerRebalanceListener
        {
            /// <summary>
            /// Set after construction because it needs the consumer the listener is handed to;
            /// calling OnPartitionsRevoked before that would dereference null.
            /// </summary>
            internal KafkaConsumer<string, string> Consumer { get; set; } = null!;

            public void OnPartitionsRevoked(IReadOnlyCollection<TopicPartition> partitions) => Consumer.Commit();

            public void OnPartitionsAssigned(IReadOnlyCollection<TopicPartition> partitions)
            {
            }
        }

        /// <summary>
        /// Bridges the commit callback to a TaskCompletionSource: an exception faults the task,
        /// otherwise it completes with the committed offsets. SetResult and SetException throw if
        /// the task has already completed, so each instance serves a single callback.
        /// </summary>
        internal sealed class CommitCallback : IOffsetCommitCallback
        {
            private readonly TaskCompletionSource<IReadOnlyDictionary<TopicPartition, OffsetAndMetadata>> _completed;

            internal CommitCallback(TaskCompletionSource<IReadOnlyDictionary<TopicPartition, OffsetAndMetadata>> completed)
            {
                _completed = completed;
            }

            public void OnComplete(IReadOnlyDictionary<TopicPartition, OffsetAndMetadata> offsets, Exception exception)
            {
                if (exception != null)
                {
                    _completed.SetException(exception);
                }
                else
                {
                    _completed.SetResult(offsets);
                }
            }
        }
    }
}
