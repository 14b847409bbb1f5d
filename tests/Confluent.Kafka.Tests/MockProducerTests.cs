/*
 * Exercises the in-memory mock producers, sync and async, through their whole surface. With
 * auto-complete on, every send finishes at once. With it off, sends queue until CompleteNext or
 * ErrorNext settles the oldest one. Each case scripts an exception on one call and checks that the
 * same instance reaches the caller. The transaction tests walk a mock through init, begin,
 * offsets, commit, abort and fencing, reading back its flags, counters and offset history. A
 * lock-guarded recorder collects callback results in arrival order so the order can be compared
 * with the futures.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Confluent.Kafka.Common;
using Confluent.Kafka.Common.Errors;
using Confluent.Kafka.Common.Serialization;
using Confluent.Kafka.Consumer;
using Confluent.Kafka.Producer;
using Xunit;

namespace Confluent.Kafka.Tests
{
    public class MockProducerTests
    {
        /// <summary>
        /// Every offsets map uses this one partition, and the tests read offsets back under the
        /// group id "group" and then this partition.
        /// </summary>
        private static readonly TopicPartition Tp = new TopicPartition("in", 0);

        /// <summary>
        /// With autoComplete true, each send gets its metadata at once; false holds sends pending
        /// until CompleteNext, ErrorNext, Flush or a transaction commit settles them.
        /// </summary>
        private static MockProducer<string, string> NewMock(bool autoComplete = true) =>
            new MockProducer<string, string>(autoComplete, new StringSerializer(), new StringSerializer());

        /// <summary>
        /// Borrows the async UTF-8 serializer that ProducerTests exposes as internal.
        /// </summary>
        private static AsyncMockProducer<string, string> NewAsyncMock(bool autoComplete = true) =>
            new AsyncMockProducer<string, string>(autoComplete, new ProducerTests.AsyncUtf8(), new ProducerTests.AsyncUtf8());

        /// <summary>
        /// All records go to topic "out" with key "k", so one mock's offsets count up from 0 in a
        /// single sequence.
        /// </summary>
        private static ProducerRecord<string, string> Record(string value) => new ProducerRecord<string, string>("out", "k", value);

        private static Dictionary<TopicPartition, OffsetAndMetadata> Offsets(long offset) =>
            new Dictionary<TopicPartition, OffsetAndMetadata> { [Tp] = new OffsetAndMetadata(offset) };

        [Fact]
        public void SendsCompleteAtOnceOrOnRequestInOrder()
        {
            using (var auto = NewMock())
            {
                // Two auto-completed sends get offsets 0 and 1, and Get returns without waiting;
                // with nothing pending, Flushed reports true.
                Assert.Equal(new long[] { 0, 1 }, new[] { auto.Send(Record("a")), auto.Send(Record("b")) }.Select(f => f.Get().Offset()));
                Assert.True(auto.Flushed());
            }

            using var mock = NewMock(autoComplete: false);
            var callback = new RecordingCallback();
            // ToList makes the three sends happen now and only once; the lazy Select alone would
            // send again on every enumeration.
            var futures = Enumerable.Range(0, 3).Select(i => mock.Send(Record("v" + i), callback)).ToList();
            Assert.DoesNotContain(futures, f => f.IsDone());
            Assert.False(mock.Flushed());
            var failure = new ApiException("scripted");
            // Settling goes oldest first: v0 completes at offset 0, v1 fails and takes no offset,
            // v2 completes at offset 1, and a fourth settle returns false because nothing is left.
            Assert.True(mock.CompleteNext());
            Assert.True(mock.ErrorNext(failure));
            Assert.True(mock.CompleteNext());
            Assert.False(mock.CompleteNext());

            Assert.Equal(0, futures[0].Get().Offset());
            // Get wraps the scripted failure in an ExecutionException and keeps the identical
            // instance as its inner exception.
            Assert.Same(failure, Assert.Throws<ExecutionException>(() => futures[1].Get()).InnerException);
            Assert.Equal(1, futures[2].Get().Offset());
            // The callback sees results in send order, with the failure between offsets 0L and 1L;
            // WaitFor blocks until all three have arrived.
            Assert.Equal(new object[] { 0L, failure, 1L }, callback.WaitFor(3));
            Assert.True(mock.Flushed());
            // History counts the failed send as well; Clear empties it.
            Assert.Equal(3, mock.HistoryCount());
            mock.Clear();
            Assert.Equal(0, mock.HistoryCount());
        }

        [Fact]
        public void ScriptedErrorsReachTheCallerUnchanged()
        {
            // Each pair scripts a failure and then makes the one call that should throw it.
            var kinds = new (Action<MockProducer<string, string>, Exception> Script, Action<MockProducer<string, string>> Call)[]
            {
                ((m, e) => m.SendException(e), m => m.Send(Record("v"))),
                ((m, e) => m.FlushException(e), m => m.Flush()),
                ((m, e) => m.PartitionsForException(e), m => m.PartitionsFor("out")),
                ((m, e) => m.InitTransactionException(e), m => m.InitTransactions()),
                ((m, e) => m.BeginTransactionException(e), m => m.BeginTransaction()),
                ((m, e) => m.SendOffsetsToTransactionException(e), m => m.SendOffsetsToTransaction(Offsets(1), new GroupMetadata())),
                ((m, e) => m.CommitTransactionException(e), m => m.CommitTransaction()),
                ((m, e) => m.AbortTransactionException(e), m => m.AbortTransaction()),
                ((m, e) => m.CloseException(e), m => m.Close()),
            };
            // A fresh mock per case keeps a scripted exception from carrying over into the next
            // call.
            foreach (var (script, call) in kinds)
            {
                using var mock = NewMock();
                var failure = new ApiException("scripted");
                script(mock, failure);
                // Assert.Same proves the mock throws the exact scripted object, not a wrapper or a
                // copy.
                Assert.Same(failure, Assert.ThrowsAny<Exception>(() => call(mock)));
            }
        }

        [Fact]
        public void TransactionsCommitAndAbortWithTheirOffsets()
        {
            // Auto-complete is off so the send stays pending until the commit settles it.
            using var mock = NewMock(autoComplete: false);
            mock.InitTransactions();
            mock.BeginTransaction();
            var sent = mock.Send(Record("in-txn"));
            mock.SendOffsetsToTransaction(Offsets(5), new GroupMetadata());
            Assert.True(mock.TransactionInFlight());
            Assert.True(mock.SentOffsets());
            // Pending offsets are keyed first by the group id that GroupMetadata returns, then by
            // partition.
            Assert.Equal(5, mock.UncommittedOffsets()["group"][Tp].Offset());
            mock.CommitTransaction();
            // The commit completed the pending send.
            Assert.Equal(0, sent.Get().Offset());
            Assert.True(mock.TransactionCommitted());
            Assert.False(mock.TransactionAborted() || mock.TransactionInFlight());
            // One commit so far; the abort below must leave this count at 1.
            Assert.Equal(1, mock.CommitCount());
            Assert.Empty(mock.UncommittedOffsets());

            mock.BeginTransaction();
            mock.SendOffsetsToTransaction(Offsets(9), new GroupMetadata());
            mock.AbortTransaction();
            Assert.True(mock.TransactionAborted());
            Assert.False(mock.TransactionCommitted() || mock.TransactionInFlight());
            Assert.Equal(1, mock.CommitCount());
            Assert.Empty(mock.UncommittedOffsets());
            // Only the committed offsets (5) enter history; the aborted 9 is dropped, so history
            // holds a single entry.
            var committed = Assert.Single(mock.ConsumerGroupOffsetsHistory());
            Assert.Equal(5, committed["group"][Tp].Offset());
        }

        [Fact]
        public void AFencedProducerFailsTheNextTransactionalCall()
        {
            using var mock = NewMock();
            mock.InitTransactions();
            // After fencing, BeginTransaction throws ProducerFencedException directly, while Send
            // wraps it in a KafkaException.
            mock.FenceProducer();
            Assert.Throws<ProducerFencedException>(() => mock.BeginTransaction());
            Assert.IsType<ProducerFencedException>(Assert.Throws<KafkaException>(() => mock.Send(Record("v"))).InnerException);
        }

        [Fact]
        public async Task AsyncSendsCompleteAtOnceOrOnRequestInOrder()
        {
            // An auto-completing async mock: awaiting Send yields a future that is already done.
            await using (var auto = NewAsyncMock())
            {
                var sent = await auto.Send(Record("a"));
                Assert.Equal(0, (await sent.Get()).Offset());
            }

            await using var mock = NewAsyncMock(autoComplete: false);
            var callback = new RecordingCallback();
            var futures = new List<AsyncKafkaFuture<RecordMetadata>>();
            for (int i = 0; i < 3; i++)
            {
                // Awaiting Send returns the future, not the metadata, so all three records stay
                // pending here.
                futures.Add(await mock.Send(Record("v" + i), callback));
            }
            Assert.DoesNotContain(futures, f => f.IsDone());
            var failure = new ApiException("scripted");
            // Here the error comes first: v0 fails, v1 gets offset 0, and the Flush below
            // completes v2 at offset 1.
            Assert.True(mock.ErrorNext(failure));
            Assert.True(mock.CompleteNext());
            await mock.Flush();

            Assert.Same(failure, (await Assert.ThrowsAsync<ExecutionException>(() => futures[0].Get())).InnerException);
            Assert.Equal(0, (await futures[1].Get()).Offset());
            Assert.Equal(1, (await futures[2].Get()).Offset());
            // Callback order matches send order: the failure, then 0L and 1L.
            Assert.Equal(new object[] { failure, 0L, 1L }, callback.WaitFor(3));
            Assert.Equal(3, mock.HistoryCount());
            mock.Clear();
            Assert.Equal(0, mock.HistoryCount());
        }

        [Fact]
        public async Task AsyncScriptedErrorsReachTheCallerUnchanged()
        {
            // Call returns a Task, so Send's ValueTask is converted with AsTask for
            // ThrowsAnyAsync.
            var kinds = new (Action<AsyncMockProducer<string, string>, Exception> Script, Func<AsyncMockProducer<string, string>, Task> Call)[]
            {
                ((m, e) => m.SendException(e), m => m.Send(Record("v")).AsTask()),
                ((m, e) => m.FlushException(e), m => m.Flush()),
                ((m, e) => m.PartitionsForException(e), m => m.PartitionsFor("out")),
                ((m, e) => m.InitTransactionException(e), m => m.InitTransactions()),
                ((m, e) => m.BeginTransactionException(e), m => m.BeginTransaction()),
                ((m, e) => m.SendOffsetsToTransactionException(e), m => m.SendOffsetsToTransaction(Offsets(1), new GroupMetadata())),
                ((m, e) => m.CommitTransactionException(e), m => m.CommitTransaction()),
                ((m, e) => m.AbortTransactionException(e), m => m.AbortTransaction()),
                ((m, e) => m.CloseException(e), m => m.Close()),
            };
            foreach (var (script, call) in kinds)
            {
                await using var mock = NewAsyncMock();
                var failure = new ApiException("scripted");
                script(mock, failure);
                // The scripted instance must surface unchanged through the awaited task.
                Assert.Same(failure, await Assert.ThrowsAnyAsync<Exception>(() => call(mock)));
            }
        }

        [Fact]
        public async Task AsyncTransactionsCommitAbortAndFence()
        {
            await using var mock = NewAsyncMock();
            await mock.InitTransactions();
            await mock.BeginTransaction();
            await mock.SendOffsetsToTransaction(Offsets(5), new GroupMetadata());
            await mock.CommitTransaction();
            Assert.True(mock.TransactionCommitted());
            Assert.Equal(1, mock.CommitCount());
            // The committed offset 5 is the only entry in history.
            Assert.Equal(5, Assert.Single(mock.ConsumerGroupOffsetsHistory())["group"][Tp].Offset());

            await mock.BeginTransaction();
            await mock.AbortTransaction();
            Assert.True(mock.TransactionAborted());

            // Fencing happens after the abort, so only the next BeginTransaction sees it.
            mock.FenceProducer();
            await Assert.ThrowsAsync<ProducerFencedException>(() => mock.BeginTransaction());
        }

        /// <summary>Records each completion's offset or exception, in the order they came.</summary>
        private sealed class RecordingCallback : ICallback
        {
            /// <summary>
            /// Holds either the exception or the boxed long offset of each completion, and also
            /// serves as the monitor that WaitFor waits on.
            /// </summary>
            private readonly List<object> _seen = new List<object>();

            public void OnCompletion(RecordMetadata metadata, Exception exception)
            {
                lock (_seen)
                {
                    // On failure only the exception is stored and metadata is not read; on success
                    // the offset is boxed as a long, so it compares equal to 0L and 1L.
                    _seen.Add(exception ?? (object)metadata.Offset());
                    Monitor.PulseAll(_seen);
                }
            }

            /// <summary>
            /// Loops because a pulse can come before the wanted count is reached; each wait gives
            /// up after 10 s and fails the test, and the result is a snapshot copy.
            /// </summary>
            internal object[] WaitFor(int count)
            {
                lock (_seen)
                {
                    while (_seen.Count < count)
                    {
                        Assert.True(Monitor.Wait(_seen, TimeSpan.FromSeconds(10)), "callbacks did not arrive");
                    }
                    return _seen.ToArray();
                }
            }
        }

        /// <summary>
        /// Fixed identity; GroupId "group" is the key the tests read from UncommittedOffsets and
        /// ConsumerGroupOffsetsHistory.
        /// </summary>
        private sealed class GroupMetadata : IConsumerGroupMetadata
        {
            public string GroupId() => "group";
            public int GenerationId() => 1;
            public string MemberId() => "member";
            public string? GroupInstanceId() => null;
        }
    }
}
