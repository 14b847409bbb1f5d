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
    /// <summary>An asynchronous producer replacement for tests that keeps a history of sent records.
    /// <see cref="Send"/> returns an <see cref="AsyncKafkaFuture{T}"/> the test can drive with
    /// <see cref="CompleteNext"/> and <see cref="ErrorNext"/>.</summary>
    public sealed class AsyncMockProducer<TKey, TValue> : IAsyncProducer<TKey, TValue>, System.IAsyncDisposable, System.IDisposable
    {
        private readonly NativeProducer _native;
        private readonly AsyncSerializerCall<TKey> _key;
        private readonly AsyncSerializerCall<TValue> _value;
        private readonly bool _awaits;

        /// <summary>Creates a mock producer that auto-completes each send, using the given serializers.</summary>
        public AsyncMockProducer(IAsyncSerializer<TKey> keySerializer, IAsyncSerializer<TValue> valueSerializer)
            : this(autoComplete: true, keySerializer, valueSerializer)
        { }

        /// <summary>Creates a mock producer, using the given serializers; each send completes only when the test calls <see cref="CompleteNext"/> or <see cref="ErrorNext"/> when <paramref name="autoComplete"/> is false.</summary>
        public AsyncMockProducer(bool autoComplete, IAsyncSerializer<TKey> keySerializer, IAsyncSerializer<TValue> valueSerializer)
        {
            // Null serializers are rejected here, in contrast to the real producer's factory,
            // which also accepts serializers named in configuration.
            var key = keySerializer ?? throw new System.ArgumentNullException(nameof(keySerializer));
            var value = valueSerializer ?? throw new System.ArgumentNullException(nameof(valueSerializer));

            // Both serializers are validated for producer use before either is wrapped.
            SerdeGuard.Check(key, "producer", false);
            SerdeGuard.Check(value, "producer", false);
            _key = new AsyncSerializerCall<TKey>(key);
            _value = new AsyncSerializerCall<TValue>(value);
            // True when either serializer has only an asynchronous form. Every send then goes
            // through SendAwaited.
            _awaits = _key.Inner == null || _value.Inner == null;
            // With autoComplete false, each send's future stays pending until CompleteNext or
            // ErrorNext handles it, oldest first.
            _native = NativeProducer.CreateMock(autoComplete, "confluent-kafka-producer-pump");
        }

        /// <summary>Sends a record to its topic; see the protocol reference for ordering and failure semantics.</summary>
        public ValueTask<AsyncKafkaFuture<RecordMetadata>> Send(ProducerRecord<TKey, TValue> record, CancellationToken cancellationToken = default)
        {
            // Order matters: closed check, then simulated refusal, then the null check. A refused
            // send therefore reports the refusal even for a null record.
            _native.ThrowIfClosed();
            var refused = _native.MockSendRefusal();
            // A refusal is delivered as a faulted ValueTask, not thrown. Callers see it only when
            // they await the result.
            if (refused != null) return Refused(refused);
            // Reached only when no refusal is pending, so a null record is rejected only on sends
            // that would otherwise proceed.
            if (record == null) throw new System.ArgumentNullException(nameof(record));
            return SendValidated(record, null, cancellationToken);
        }

        /// <summary>Sends a record to its topic; see the protocol reference for ordering and failure semantics. The callback is invoked when the send completes.</summary>
        public ValueTask<AsyncKafkaFuture<RecordMetadata>> Send(ProducerRecord<TKey, TValue> record, ICallback callback, CancellationToken cancellationToken = default)
        {
            _native.ThrowIfClosed();
            var refused = _native.MockSendRefusal();
            // Same refusal-before-null-check order as the callback-free overload. The callback is
            // not invoked for a refused send.
            if (refused != null) return Refused(refused);
            if (record == null) throw new System.ArgumentNullException(nameof(record));
            return SendValidated(record, callback, cancellationToken);
        }

        /// <summary>Sends a record to its topic and invokes the callback when it completes; see the protocol reference for ordering and failure semantics.</summary>
        public ValueTask<AsyncKafkaFuture<RecordMetadata>> Send(ProducerRecord<TKey, TValue> record, IAsyncCallback callback, CancellationToken cancellationToken = default)
        {
            _native.ThrowIfClosed();
            var refused = _native.MockSendRefusal();
            // Same order as the other overloads. A refusal bypasses the async callback entirely.
            if (refused != null) return Refused(refused);
            if (record == null) throw new System.ArgumentNullException(nameof(record));
            // The async callback goes in the last parameter, with the synchronous slot null.
            return SendValidated(record, null, cancellationToken, callback);
        }

        /// <summary>
        /// Wraps the exception in an already-faulted task. The failure surfaces on await instead of
        /// at the call site.
        /// </summary>
        private static ValueTask<AsyncKafkaFuture<RecordMetadata>> Refused(System.Exception refused)
            => new ValueTask<AsyncKafkaFuture<RecordMetadata>>(Task.FromException<AsyncKafkaFuture<RecordMetadata>>(refused));

        private ValueTask<AsyncKafkaFuture<RecordMetadata>> SendValidated(
            ProducerRecord<TKey, TValue> record,
            ICallback callback,
            CancellationToken cancellationToken,
            IAsyncCallback asyncCallback = null)
        {
            // Uses the async path only when a serializer has no synchronous form, the same rule
            // the real producer applies.
            if (_awaits) return SendAwaited(record, callback, cancellationToken, asyncCallback);

            // Serialization exceptions are not caught here. On this synchronous path they are
            // thrown straight out of Send rather than returned as a failed future.
            var serialized = SerializedProducerRecord.Serialize(record, _key.Inner, _key.InnerWithHeaders, _value.Inner, _value.InnerWithHeaders, true);
            return _native.SendViaPump(serialized, callback, cancellationToken, asyncCallback);
        }

        private async ValueTask<AsyncKafkaFuture<RecordMetadata>> SendAwaited(
            ProducerRecord<TKey, TValue> record,
            ICallback callback,
            CancellationToken cancellationToken,
            IAsyncCallback asyncCallback)
        {
            // On this path a serialization failure comes out of the awaited ValueTask instead of
            // being thrown at the call.
            var serialized = await SerializedProducerRecord.SerializeAsync(record, _key, _value, true, cancellationToken).ConfigureAwait(false);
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

        /// <summary>Completes the oldest send that has not yet been explicitly completed or errored, handing its future a <see cref="RecordMetadata"/>. Returns false when there is none.</summary>
        public bool CompleteNext() => _native.MockCompleteNext();

        /// <summary>Errors the oldest send that has not yet been explicitly completed or errored with the given exception. Returns false when there is none.</summary>
        public bool ErrorNext(System.Exception e) => _native.MockErrorNext(e);

        /// <summary>The number of sends recorded in this mock's history.</summary>
        public int HistoryCount() => _native.MockHistoryCount();

        /// <summary>Clears the state this mock has recorded.</summary>
        public void Clear() => _native.MockClear();

        /// <summary>Whether the producer has been closed.</summary>
        public bool Closed() => _native.MockClosed();

        /// <summary>Whether the producer has been flushed.</summary>
        public bool Flushed() => _native.MockFlushed();

        /// <summary>Makes the transaction initialization call fail with the given exception.</summary>
        public void InitTransactionException(System.Exception initTransactionException) => _native.MockSetInitTransactionError(initTransactionException);

        /// <summary>Makes the transaction begin call fail with the given exception.</summary>
        public void BeginTransactionException(System.Exception beginTransactionException) => _native.MockSetBeginTransactionError(beginTransactionException);

        /// <summary>Makes the send-offsets-to-transaction call fail with the given exception.</summary>
        public void SendOffsetsToTransactionException(System.Exception sendOffsetsToTransactionException) => _native.MockSetSendOffsetsToTransactionError(sendOffsetsToTransactionException);

        /// <summary>Makes the commit-transaction call fail with the given exception.</summary>
        public void CommitTransactionException(System.Exception commitTransactionException) => _native.MockSetCommitTransactionError(commitTransactionException);

        /// <summary>Makes the abort-transaction call fail with the given exception.</summary>
        public void AbortTransactionException(System.Exception abortTransactionException) => _native.MockSetAbortTransactionError(abortTransactionException);

        /// <summary>Makes sends fail with the given exception.</summary>
        public void SendException(System.Exception sendException) => _native.MockSetSendError(sendException);

        /// <summary>Makes the flush call fail with the given exception.</summary>
        public void FlushException(System.Exception flushException) => _native.MockSetFlushError(flushException);

        /// <summary>Makes the partitions-for call fail with the given exception.</summary>
        public void PartitionsForException(System.Exception partitionsForException) => _native.MockSetPartitionsForError(partitionsForException);

        /// <summary>Makes the close call fail with the given exception.</summary>
        public void CloseException(System.Exception closeException) => _native.MockSetCloseError(closeException);

        /// <summary>Fences the producer, as though a newer instance had taken over its transactions.</summary>
        public void FenceProducer() => _native.MockFenceProducer();

        /// <summary>Whether the producer had been enabled for transactions.</summary>
        public bool TransactionInitialized() => _native.MockTransactionInitialized();

        /// <summary>Whether the producer was within a transaction.</summary>
        public bool TransactionInFlight() => _native.MockTransactionInFlight();

        /// <summary>Whether the producer's latest transaction had been committed.</summary>
        public bool TransactionCommitted() => _native.MockTransactionCommitted();

        /// <summary>Whether the producer's latest transaction had been aborted.</summary>
        public bool TransactionAborted() => _native.MockTransactionAborted();

        /// <summary>Whether offsets had been added to the producer's current transaction.</summary>
        public bool SentOffsets() => _native.MockSentOffsets();

        /// <summary>How many transactions the producer had committed.</summary>
        public long CommitCount() => _native.MockCommitCount();

        /// <summary>Every offset commit the producer has accepted for a transaction, in the order it accepted them.</summary>
        public IReadOnlyList<IReadOnlyDictionary<string, IReadOnlyDictionary<TopicPartition, OffsetAndMetadata>>> ConsumerGroupOffsetsHistory()
            => _native.MockConsumerGroupOffsetsHistory();

        /// <summary>The offsets the producer has accepted for a transaction that has not yet been committed, by consumer group.</summary>
        public IReadOnlyDictionary<string, IReadOnlyDictionary<TopicPartition, OffsetAndMetadata>> UncommittedOffsets()
            => _native.MockUncommittedOffsets();

        /// <summary>Frees the native handle.</summary>
        public void Dispose() => _native.Dispose();

        /// <summary>See <see cref="Dispose"/>.</summary>
        public ValueTask DisposeAsync() => _native.DisposeAsync();
    }
}
