using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Confluent.Kafka.Common;
using Confluent.Kafka.Common.Errors;
using Confluent.Kafka.Common.Serialization;
using Confluent.Kafka.Consumer;
using Confluent.Kafka.Internal;

namespace Confluent.Kafka.Producer
{
    /// <summary>The task-based async view of the Kafka producer. <c>Send</c> returns an
    /// <see cref="AsyncKafkaFuture{T}"/>; awaiting it waits for the record's metadata.</summary>
    public sealed class AsyncKafkaProducer<TKey, TValue> : IAsyncProducer<TKey, TValue>, System.IAsyncDisposable, System.IDisposable
    {
        /// <summary>The thread-name prefix the producer's background network thread runs under.</summary>
        public const string NETWORK_THREAD_PREFIX = "kafka-producer-network-thread";

        /// <summary>The name of the producer's metric group.</summary>
        public const string PRODUCER_METRIC_GROUP_NAME = "producer-metrics";

        private readonly NativeProducer _native;
        private readonly AsyncSerializerCall<TKey> _key;
        private readonly AsyncSerializerCall<TValue> _value;
        private readonly bool _awaits;

        private AsyncKafkaProducer(NativeProducer native, IAsyncSerializer<TKey> keySerializer, IAsyncSerializer<TValue> valueSerializer)
        {
            _native = native;
            _key = new AsyncSerializerCall<TKey>(keySerializer);
            _value = new AsyncSerializerCall<TValue>(valueSerializer);
            // If either serializer lacks a synchronous form, every send takes the awaited path.
            // This is fixed once at construction.
            _awaits = _key.Inner == null || _value.Inner == null;
        }

        /// <summary>Creates and configures an asynchronous Kafka producer, using the serializers named in <paramref name="configs"/>.</summary>
        public static Task<AsyncKafkaProducer<TKey, TValue>> Create(
            IReadOnlyDictionary<string, object> configs,
            CancellationToken cancellationToken = default)
            => Create(configs, null, null, cancellationToken);

        /// <summary>Creates and configures an asynchronous Kafka producer, using the serializers given here in place of any named in <paramref name="configs"/>.</summary>
        public static Task<AsyncKafkaProducer<TKey, TValue>> Create(
            IReadOnlyDictionary<string, object> configs,
            IAsyncSerializer<TKey> keySerializer,
            IAsyncSerializer<TValue> valueSerializer,
            CancellationToken cancellationToken = default)
        {
            // Serializers and configs are resolved before the cancellation check. Bad
            // configuration therefore throws even when the token is already cancelled.
            var serdes = ConfiguredSerdes.AsyncSerializers(configs, keySerializer, valueSerializer);
            // Checked before the native producer is started, so a cancelled token creates nothing.
            cancellationToken.ThrowIfCancellationRequested();
            return Created(NativeProducer.CreateAwaited(serdes.Configs, "confluent-kafka-producer-pump", serdes, cancellationToken), serdes);
        }

        /// <summary>
        /// The wrapper is built only after native creation completes. A failed or cancelled
        /// creation leaves no producer object behind.
        /// </summary>
        private static async Task<AsyncKafkaProducer<TKey, TValue>> Created(
            Task<NativeProducer> native,
            ConfiguredSerdes<IAsyncSerializer<TKey>, IAsyncSerializer<TValue>> serializers)
            => new AsyncKafkaProducer<TKey, TValue>(await native.ConfigureAwait(false), serializers.Key, serializers.Value);

        /// <summary>Sends a record to its topic; see the protocol reference for ordering and failure semantics.</summary>
        public ValueTask<AsyncKafkaFuture<RecordMetadata>> Send(ProducerRecord<TKey, TValue> record, CancellationToken cancellationToken = default)
        {
            // The closed check runs first, so a closed producer reports that it is closed even
            // when the record is null.
            _native.ThrowIfClosed();
            if (record == null) throw new System.ArgumentNullException(nameof(record));
            return SendValidated(record, null, cancellationToken);
        }

        /// <summary>Sends a record to its topic; see the protocol reference for ordering and failure semantics.</summary>
        public ValueTask<AsyncKafkaFuture<RecordMetadata>> Send(ProducerRecord<TKey, TValue> record, ICallback callback, CancellationToken cancellationToken = default)
        {
            _native.ThrowIfClosed();
            if (record == null) throw new System.ArgumentNullException(nameof(record));
            return SendValidated(record, callback, cancellationToken);
        }

        /// <summary>Sends a record to its topic and invokes the callback when its outcome is known; see the protocol reference.</summary>
        public ValueTask<AsyncKafkaFuture<RecordMetadata>> Send(ProducerRecord<TKey, TValue> record, IAsyncCallback callback, CancellationToken cancellationToken = default)
        {
            _native.ThrowIfClosed();
            if (record == null) throw new System.ArgumentNullException(nameof(record));
            // The async callback travels in the last parameter. The synchronous callback slot is
            // left null, so only one of the two is ever invoked.
            return SendValidated(record, null, cancellationToken, callback);
        }

        private ValueTask<AsyncKafkaFuture<RecordMetadata>> SendValidated(
            ProducerRecord<TKey, TValue> record,
            ICallback callback,
            CancellationToken cancellationToken,
            IAsyncCallback asyncCallback = null)
        {
            // Stays synchronous when both serializers are synchronous, avoiding a state machine on
            // every send.
            if (_awaits) return SendAwaited(record, callback, cancellationToken, asyncCallback);

            SerializedProducerRecord serialized;
            try
            {
                serialized = SerializedProducerRecord.Serialize(record, _key.Inner, _key.InnerWithHeaders, _value.Inner, _value.InnerWithHeaders, false);
            }
            catch (ApiException exception)
            {
                // A serialization ApiException does not escape Send. It becomes a failed future,
                // and the callback and FailureCallbacks still see it. Other exception types
                // propagate to the caller.
                return FutureFailure.SendAsync(record.Topic(), record.Partition(), exception, callback, asyncCallback, cancellationToken, _native.FailureCallbacks);
            }
            // Headers are frozen only after serialization succeeds and before the record is handed
            // to the pump. After a failed serialization they stay writable.
            record.OwnHeaders.SetReadOnly();
            return _native.SendViaPump(serialized, callback, cancellationToken, asyncCallback);
        }

        private async ValueTask<AsyncKafkaFuture<RecordMetadata>> SendAwaited(
            ProducerRecord<TKey, TValue> record,
            ICallback callback,
            CancellationToken cancellationToken,
            IAsyncCallback asyncCallback)
        {
            SerializedProducerRecord serialized;
            try
            {
                // The cancellation token reaches the async serializers, so cancelling can
                // interrupt serialization itself.
                serialized = await SerializedProducerRecord.SerializeAsync(record, _key, _value, false, cancellationToken).ConfigureAwait(false);
            }
            catch (ApiException exception)
            {
                // Mirrors the synchronous path: a serialization ApiException is returned as a
                // failed future instead of being thrown.
                return await FutureFailure.SendAsync(record.Topic(), record.Partition(), exception, callback, asyncCallback, cancellationToken, _native.FailureCallbacks).ConfigureAwait(false);
            }
            // Same ordering as the synchronous path: freeze the headers only once serialization
            // has succeeded.
            record.OwnHeaders.SetReadOnly();
            return await _native.SendViaPump(serialized, callback, cancellationToken, asyncCallback).ConfigureAwait(false);
        }

        /// <summary>See <see cref="IProducer{TKey, TValue}.InitTransactions"/>.</summary>
        public Task InitTransactions(CancellationToken cancellationToken = default) => _native.InitTransactionsWithCallback(cancellationToken);

        /// <summary>See <see cref="IProducer{TKey, TValue}.BeginTransaction"/>.</summary>
        public Task BeginTransaction(CancellationToken cancellationToken = default) => _native.BeginTransactionWithCallback(cancellationToken);

        /// <summary>See <see cref="IProducer{TKey, TValue}.SendOffsetsToTransaction"/>.</summary>
        public Task SendOffsetsToTransaction(IReadOnlyDictionary<TopicPartition, OffsetAndMetadata> offsets, IConsumerGroupMetadata groupMetadata, CancellationToken cancellationToken = default)
            => _native.SendOffsetsToTransactionWithCallback(offsets, groupMetadata, cancellationToken);

        /// <summary>See <see cref="IProducer{TKey, TValue}.CommitTransaction"/>.</summary>
        public Task CommitTransaction(CancellationToken cancellationToken = default) => _native.CommitTransactionWithCallback(cancellationToken);

        /// <summary>See <see cref="IProducer{TKey, TValue}.AbortTransaction"/>.</summary>
        public Task AbortTransaction(CancellationToken cancellationToken = default) => _native.AbortTransactionWithCallback(cancellationToken);

        /// <summary>See <see cref="IProducer{TKey, TValue}.Flush"/>.</summary>
        public Task Flush(CancellationToken cancellationToken = default) => _native.FlushWithCallback(cancellationToken);

        /// <summary>Returns the partitions Kafka knows about for a topic; see the protocol reference.</summary>
        public Task<IReadOnlyList<PartitionInfo>> PartitionsFor(string topic, CancellationToken cancellationToken = default)
            => _native.PartitionsForWithCallback(topic, cancellationToken);

        /// <summary>See <see cref="IProducer{TKey, TValue}.Metrics"/>.</summary>
        public IReadOnlyDictionary<MetricName, IMetric> Metrics() => _native.Metrics();

        /// <summary>Closes the producer, waiting until every record it has accepted has been delivered.</summary>
        public Task Close(CancellationToken cancellationToken = default) => _native.CloseWithCallback(cancellationToken);

        /// <summary>Closes the producer, waiting at most <paramref name="timeout"/> before forcing it to close.</summary>
        public Task Close(System.TimeSpan timeout, CancellationToken cancellationToken = default) => _native.CloseWithCallback(timeout, cancellationToken);

        /// <summary>Releases the producer's native resources.</summary>
        public void Dispose() => _native.Dispose();

        /// <summary>Releases the producer's native resources asynchronously.</summary>
        public ValueTask DisposeAsync() => _native.DisposeAsync();
    }
}
