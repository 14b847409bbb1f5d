/*
 * Drives the real KafkaProducer and AsyncKafkaProducer, plus an admin client and a consumer,
 * against the in-memory cluster picked by the bootstrap address. The tests cover per-partition
 * offsets and serialized sizes, and check that callbacks match their futures. They also cover
 * linger with flush and close, metrics, transaction commit and abort with group offsets, and
 * failures from serializers, closed producers and missing transactional ids. Each test writes to
 * its own topic, so offsets can be expected to start at 0. The nested callbacks and serializers
 * record completions, delay them, or throw on purpose.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Confluent.Kafka.Admin;
using Confluent.Kafka.Common;
using Confluent.Kafka.Common.Errors;
using Confluent.Kafka.Common.Serialization;
using Confluent.Kafka.Consumer;
using Confluent.Kafka.Producer;
using Xunit;

namespace Confluent.Kafka.Tests
{
    public class ProducerTests
    {
        // The in-memory cluster is shared by every client with this bootstrap.servers value.
        private const string Bootstrap = "producer-tests:9092";

        /// <summary>
        /// Starts from the bootstrap address and applies the extra pairs in order, so a later pair
        /// overwrites an earlier one with the same key, the bootstrap included.
        /// </summary>
        private static Dictionary<string, object> Config(params (string Key, object Value)[] extra)
        {
            var configs = new Dictionary<string, object> { ["bootstrap.servers"] = Bootstrap };
            foreach (var (key, value) in extra)
            {
                configs[key] = value;
            }
            return configs;
        }

        private static KafkaProducer<string, string> NewProducer(params (string Key, object Value)[] extra) =>
            KafkaProducer<string, string>.Create(Config(extra), new StringSerializer(), new StringSerializer());

        /// <summary>
        /// Single fails the test if no metric or more than one metric matches, so per-topic metrics
        /// need the topic filter to be told apart from the producer-wide total; MetricValue is
        /// converted because it is returned untyped.
        /// </summary>
        private static double MetricOf(IReadOnlyDictionary<MetricName, IMetric> metrics, string group, string name, string topic = null) =>
            Convert.ToDouble(metrics.Single(m => m.Key.Group() == group && m.Key.Name() == name
                && (topic == null || m.Key.Tags()["topic"] == topic)).Value.MetricValue());

        [Fact]
        public void SendsCountOffsetsUpPerPartition()
        {
            // Creates the topic with 2 partitions and replication factor 1, and blocks on
            // All().Get() until it exists before any send.
            using (var admin = KafkaAdminClient.Create(Config()))
                admin.CreateTopics(new[] { new NewTopic("send-two", 2, 1) }).All().Get();
            using var producer = NewProducer();
            // ToList issues all sends before any Get, so offsets are assigned in send order within
            // each partition.
            var first = Enumerable.Range(0, 3)
                .Select(i => producer.Send(new ProducerRecord<string, string>("send-two", 0, "key", "value-" + i)))
                .ToList();
            var second = Enumerable.Range(0, 2)
                .Select(i => producer.Send(new ProducerRecord<string, string>("send-two", 1, null, "v" + i)))
                .ToList();

            for (int i = 0; i < first.Count; i++)
            {
                RecordMetadata metadata = first[i].Get();
                Assert.Equal("send-two", metadata.Topic());
                Assert.Equal(0, metadata.Partition());
                Assert.Equal(i, metadata.Offset());
                // Key "key" serializes to 3 bytes and "value-0" through "value-2" to 7 bytes each.
                Assert.Equal(3, metadata.SerializedKeySize());
                Assert.Equal(7, metadata.SerializedValueSize());
                Assert.True(metadata.HasTimestamp());
            }
            for (int i = 0; i < second.Count; i++)
            {
                RecordMetadata metadata = second[i].Get();
                Assert.Equal("send-two", metadata.Topic());
                Assert.Equal(1, metadata.Partition());
                Assert.Equal(i, metadata.Offset());
                // A null key reports a serialized size of -1; "v0" and "v1" are 2 bytes each.
                Assert.Equal(-1, metadata.SerializedKeySize());
                Assert.Equal(2, metadata.SerializedValueSize());
            }
        }

        [Fact]
        public async Task CallbackSeesTheFutureMetadata()
        {
            using var producer = NewProducer();
            var callback = new RecordingCallback();
            KafkaFuture<RecordMetadata> future = producer.Send(new ProducerRecord<string, string>("callback", "k", "value"), callback);
            RecordMetadata fromFuture = future.Get();
            // The callback completes its TaskCompletionSource, so this await ends only after
            // OnCompletion has run.
            RecordMetadata fromCallback = await callback.Completed.Task;
            Assert.Null(callback.Exception);
            Assert.Equal(fromFuture.Topic(), fromCallback.Topic());
            Assert.Equal(fromFuture.Partition(), fromCallback.Partition());
            Assert.Equal(fromFuture.Offset(), fromCallback.Offset());
            Assert.Equal(fromFuture.Timestamp(), fromCallback.Timestamp());
            // "value" is 5 bytes.
            Assert.Equal(5, fromCallback.SerializedValueSize());
        }

        [Fact]
        public void FlushSendsLingeringRecords()
        {
            // A 600000 ms linger keeps the record batched, so only Flush can send it within the
            // test.
            using var producer = NewProducer(("linger.ms", 600000));
            KafkaFuture<RecordMetadata> future = producer.Send(new ProducerRecord<string, string>("flush", "k", "v"));
            Assert.False(future.IsDone());
            producer.Flush();
            Assert.True(future.IsDone());
            Assert.Equal(0, future.Get().Offset());
        }

        [Fact]
        public void PartitionsForAWrittenTopic()
        {
            using var producer = NewProducer();
            producer.Send(new ProducerRecord<string, string>("partitions-for", "k", "v")).Get();
            // The first write created the topic with a single partition 0, whose leader host
            // matches the host part of Bootstrap.
            IReadOnlyList<PartitionInfo> partitions = producer.PartitionsFor("partitions-for");
            PartitionInfo only = Assert.Single(partitions);
            Assert.Equal("partitions-for", only.Topic());
            Assert.Equal(0, only.Partition());
            Assert.Equal("producer-tests", only.Leader().Host());
            Assert.Throws<UnknownTopicOrPartitionException>(() => producer.PartitionsFor("never-written"));
        }

        [Fact]
        public void MetricsReflectTheSends()
        {
            using var producer = NewProducer();
            for (int i = 0; i < 4; i++)
            {
                // The futures are not awaited; the Flush below makes sure all four sends are
                // counted before the metrics are read.
                producer.Send(new ProducerRecord<string, string>("metrics", "k", "12345"));
            }
            producer.Flush();
            var metrics = producer.Metrics();
            // Both the producer-wide total and the per-topic total for "metrics" equal the four
            // sends.
            Assert.Equal(4, MetricOf(metrics, "producer-metrics", "record-send-total"));
            Assert.Equal(4, MetricOf(metrics, "producer-topic-metrics", "record-send-total", "metrics"));
        }

        [Fact]
        public void TransactionsCommitAndAbort()
        {
            using var producer = NewProducer(("transactional.id", "producer-tests-txn"));
            // The consumer supplies the group metadata for the transaction and reads back the
            // group's committed offsets.
            using var consumer = KafkaConsumer<string, string>.Create(Config(("group.id", "txn-group")),
                new StringDeserializer(), new StringDeserializer());
            var partition = new TopicPartition("txn", 0);
            producer.InitTransactions();
            producer.BeginTransaction();
            var committed = producer.Send(new ProducerRecord<string, string>("txn", 0, "k", "committed"));
            producer.SendOffsetsToTransaction(new Dictionary<TopicPartition, OffsetAndMetadata> { [partition] = new OffsetAndMetadata(5) },
                consumer.GroupMetadata());
            producer.CommitTransaction();
            // The commit finishes the pending send without a separate Flush.
            Assert.True(committed.IsDone());
            Assert.Equal(0, committed.Get().Offset());
            // Offset 5 sent in the transaction is now the group's committed offset.
            Assert.Equal(5, consumer.Committed(new[] { partition })[partition].Offset());

            producer.BeginTransaction();
            var aborted = producer.Send(new ProducerRecord<string, string>("txn", 0, "k", "aborted"));
            producer.SendOffsetsToTransaction(new Dictionary<TopicPartition, OffsetAndMetadata> { [partition] = new OffsetAndMetadata(9) },
                consumer.GroupMetadata());
            producer.AbortTransaction();
            // The commit wrote a marker at offset 1.
            Assert.Equal(2, aborted.Get().Offset());
            // The aborted offset 9 is discarded, so 5 is still committed.
            Assert.Equal(5, consumer.Committed(new[] { partition })[partition].Offset());

            // Outside a transaction a transactional producer refuses to send.
            Assert.Throws<IllegalStateException>(() => producer.Send(new ProducerRecord<string, string>("txn", "k", "v")));
        }

        [Fact]
        public void TransactionCallsNeedATransactionalId()
        {
            using var producer = NewProducer();
            // A producer built without transactional.id throws on InitTransactions.
            Assert.Throws<IllegalStateException>(() => producer.InitTransactions());
        }

        [Fact]
        public void SendAfterCloseThrows()
        {
            // No using block, because Close is called explicitly and the test checks the producer
            // after it.
            var producer = NewProducer();
            producer.Send(new ProducerRecord<string, string>("closed", "k", "v"));
            producer.Close();
            Assert.Throws<IllegalStateException>(() => producer.Send(new ProducerRecord<string, string>("closed", "k", "v")));
        }

        [Fact]
        public void CloseSendsLingeringRecords()
        {
            // Close with no timeout waits for the lingering record, so its offset is 0.
            var producer = NewProducer(("linger.ms", 600000));
            KafkaFuture<RecordMetadata> future = producer.Send(new ProducerRecord<string, string>("close-waits", "k", "v"));
            producer.Close();
            Assert.Equal(0, future.Get().Offset());
        }

        [Fact]
        public async Task FlushWaitsForAsyncCallbacksToEnd()
        {
            await using var producer = await AsyncKafkaProducer<string, string>.Create(Config(), new AsyncUtf8(), new AsyncUtf8());
            var slow = new SlowAsyncCallback();
            // The callback takes 200 ms to finish; Flush must await it, so Ended is already true
            // afterwards.
            await producer.Send(new ProducerRecord<string, string>("slow-callback", "k", "v"), slow);
            await producer.Flush();
            Assert.True(slow.Ended);
        }

        [Fact]
        public void CloseWithoutWaitingFailsLingeringRecords()
        {
            var producer = NewProducer(("linger.ms", 600000));
            KafkaFuture<RecordMetadata> future = producer.Send(new ProducerRecord<string, string>("close-now", "k", "v"));
            // A zero timeout gives the lingering record no time to go out, so its future fails
            // with a KafkaException or a subtype.
            producer.Close(TimeSpan.Zero);
            Assert.True(future.IsCompletedExceptionally());
            Assert.IsAssignableFrom<KafkaException>(Assert.Throws<ExecutionException>(() => future.Get()).InnerException);
        }

        [Fact]
        public void AFailingSerializerGivesAFailedFuture()
        {
            // The value serializer always throws; Send does not throw but returns a future that
            // has already failed with that ApiException.
            using var producer = KafkaProducer<string, string>.Create(Config(), new StringSerializer(), new FailingSerializer());
            KafkaFuture<RecordMetadata> future = producer.Send(new ProducerRecord<string, string>("serializer", "k", "v"));
            Assert.True(future.IsCompletedExceptionally());
            Assert.IsType<ApiException>(Assert.Throws<ExecutionException>(() => future.Get()).InnerException);
        }

        [Fact]
        public async Task AsyncProducerSendsFlushesAndCommits()
        {
            await using var producer = await AsyncKafkaProducer<string, string>.Create(
                Config(("transactional.id", "producer-tests-async")), new AsyncUtf8(), new AsyncUtf8());
            await producer.InitTransactions();
            await producer.BeginTransaction();
            var callback = new RecordingAsyncCallback();
            AsyncKafkaFuture<RecordMetadata> first = await producer.Send(new ProducerRecord<string, string>("async", 0, "k", "one"), callback);
            AsyncKafkaFuture<RecordMetadata> second = await producer.Send(new ProducerRecord<string, string>("async", 0, "k", "two"));
            await producer.Flush();
            Assert.Equal(0, (await first.Get()).Offset());
            // Both records go to partition 0 and get offsets 0 and 1 in send order.
            Assert.Equal(1, (await second.Get()).Offset());
            Assert.Equal(0, (await callback.Completed.Task).Offset());
            await producer.CommitTransaction();
            Assert.Equal("async", Assert.Single(await producer.PartitionsFor("async")).Topic());

            await producer.BeginTransaction();
            AsyncKafkaFuture<RecordMetadata> aborted = await producer.Send(new ProducerRecord<string, string>("async", 0, "k", "three"));
            await producer.AbortTransaction();
            // Offsets 0 and 1 went to the first transaction and 2 to its commit marker, so the
            // aborted record lands at 3.
            Assert.Equal(3, (await aborted.Get()).Offset());
            await producer.Close();
            // The discard makes the lambda a statement; Send throws synchronously after Close
            // instead of returning a faulted task.
            Assert.Throws<IllegalStateException>(() => { _ = producer.Send(new ProducerRecord<string, string>("async", "k", "v")); });
        }

        [Fact]
        public async Task AsyncProducerFailuresSurface()
        {
            // The value serializer fails asynchronously, yet the awaited Send still returns a
            // future rather than throwing.
            await using var producer = await AsyncKafkaProducer<string, string>.Create(Config(), new AsyncUtf8(), new AsyncFailing());
            AsyncKafkaFuture<RecordMetadata> future = await producer.Send(new ProducerRecord<string, string>("async-serializer", "k", "v"));
            Assert.True(future.IsCompletedExceptionally());
            // Without a transactional.id the async InitTransactions faults with
            // IllegalStateException.
            await Assert.ThrowsAsync<IllegalStateException>(() => producer.InitTransactions());
        }

        private sealed class RecordingCallback : ICallback
        {
            internal readonly TaskCompletionSource<RecordMetadata> Completed = new TaskCompletionSource<RecordMetadata>();
            internal Exception? Exception;

            public void OnCompletion(RecordMetadata metadata, Exception exception)
            {
                Exception = exception;
                // TrySetResult does not throw if the callback runs a second time.
                Completed.TrySetResult(metadata);
            }
        }

        private sealed class RecordingAsyncCallback : IAsyncCallback
        {
            internal readonly TaskCompletionSource<RecordMetadata> Completed = new TaskCompletionSource<RecordMetadata>();

            public async Task OnCompletion(RecordMetadata metadata, Exception exception)
            {
                // Yielding makes the callback finish asynchronously, after OnCompletion has
                // returned its task.
                await Task.Yield();
                Completed.TrySetResult(metadata);
            }
        }

        private sealed class SlowAsyncCallback : IAsyncCallback
        {
            /// <summary>
            /// Volatile because the callback sets it on another thread and the test thread reads
            /// it.
            /// </summary>
            internal volatile bool Ended;

            public async Task OnCompletion(RecordMetadata metadata, Exception exception)
            {
                await Task.Delay(200);
                Ended = true;
            }
        }

        private sealed class FailingSerializer : ISerializer<string>
        {
            public ReadOnlyMemory<byte>? Serialize(string topic, string data) => throw new ApiException("cannot serialize");
        }

        internal sealed class AsyncUtf8 : IAsyncSerializer<string>
        {
            /// <summary>
            /// A null string stays null; anything else is encoded as UTF-8, and the result is
            /// returned synchronously.
            /// </summary>
            public ValueTask<ReadOnlyMemory<byte>?> Serialize(string topic, string data, CancellationToken cancellationToken = default) =>
                new ValueTask<ReadOnlyMemory<byte>?>(data == null ? (ReadOnlyMemory<byte>?)null : Encoding.UTF8.GetBytes(data));
        }

        private sealed class AsyncFailing : IAsyncSerializer<string>
        {
            public async ValueTask<ReadOnlyMemory<byte>?> Serialize(string topic, string data, CancellationToken cancellationToken = default)
            {
                // Yielding first makes the throw come from the awaited ValueTask, not from the
                // call itself.
                await Task.Yield();
                throw new ApiException("cannot serialize");
            }
        }
    }
}
