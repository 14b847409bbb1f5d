using System;
using System.Collections.Generic;
using Confluent.Kafka.Internal;
using Confluent.Kafka.Common;
using Confluent.Kafka.Common.Errors;
using Confluent.Kafka.Common.Serialization;
using Confluent.Kafka.Consumer;

namespace Confluent.Kafka.Producer;

/// <summary>
/// A mock in-memory <see cref="IProducer{TKey, TValue}"/> for testing: it serializes
/// and records everything sent, and completes sends automatically or on request.
/// </summary>
public sealed class MockProducer<TKey, TValue> : IProducer<TKey, TValue>
{
    /// <summary>
    /// This is backed by a mock native producer, so no configuration or cluster is involved and
    /// both serializers must be supplied.
    /// </summary>
    private readonly NativeProducer _native;
    private readonly ISerializer<TKey> _keySerializer;
    private readonly ISerializer<TValue> _valueSerializer;
    private readonly ISerializerWithHeaders<TKey>? _keyWithHeaders;
    private readonly ISerializerWithHeaders<TValue>? _valueWithHeaders;

    /// <summary>
    /// Creates an auto-completing mock producer that serializes each record's key and value
    /// (headers included) with the given serializers.
    /// </summary>
    public MockProducer(ISerializer<TKey> keySerializer, ISerializer<TValue> valueSerializer) : this(true, keySerializer, valueSerializer)
    {
    }

    /// <summary>
    /// Creates a mock producer that serializes each record's key and value
    /// (headers included) with the given serializers.
    /// </summary>
    public MockProducer(bool autoComplete, ISerializer<TKey> keySerializer, ISerializer<TValue> valueSerializer)
    {
        // Unlike KafkaProducer.Create, a null serializer is rejected here rather than built from
        // configuration.
        _keySerializer = keySerializer ?? throw new ArgumentNullException(nameof(keySerializer));
        _valueSerializer = valueSerializer ?? throw new ArgumentNullException(nameof(valueSerializer));
        // These checks run after the null checks, so SerdeGuard never receives a null serializer.
        SerdeGuard.Check<TKey>(_keySerializer, "producer", false);
        SerdeGuard.Check<TValue>(_valueSerializer, "producer", false);
        _keyWithHeaders = _keySerializer as ISerializerWithHeaders<TKey>;
        _valueWithHeaders = _valueSerializer as ISerializerWithHeaders<TValue>;
        // The native mock is created last, so a constructor that throws on its arguments leaves no
        // native mock behind to dispose.
        _native = NativeProducer.CreateMock(autoComplete, "confluent-kafka-producer-completion");
    }

    // -- IProducer<TKey, TValue> ------------------------------------------

    /// <inheritdoc/>
    public KafkaFuture<RecordMetadata> Send(ProducerRecord<TKey, TValue> record)
    {
        // Closed state and any scripted send refusal take precedence over the null-record check.
        ThrowIfRefused();
        if (record == null)
            throw new ArgumentNullException(nameof(record));
        return SendValidated(record, null);
    }

    /// <inheritdoc/>
    public KafkaFuture<RecordMetadata> Send(ProducerRecord<TKey, TValue> record, ICallback callback)
    {
        ThrowIfRefused();
        if (record == null)
            throw new ArgumentNullException(nameof(record));
        return SendValidated(record, callback);
    }

    /// <summary>
    /// ExceptionDispatchInfo rethrows the scripted exception with its original stack trace kept,
    /// which a plain throw would overwrite.
    /// </summary>
    private void ThrowIfRefused()
    {
        // Closed is checked before the scripted refusal, so a closed mock reports being closed
        // even when a send error is set.
        _native.ThrowIfClosed();
        var refusal = _native.MockSendRefusal();
        if (refusal != null)
            System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(refusal).Throw();
    }

    /// <summary>
    /// Serialization failures propagate out of Send here instead of becoming a failed future.
    /// Unlike KafkaProducer, this path does not mark the record's headers read-only.
    /// </summary>
    private KafkaFuture<RecordMetadata> SendValidated(
        ProducerRecord<TKey, TValue> record, ICallback? callback)
    {
        var serialized = SerializedProducerRecord.Serialize(
            record, _keySerializer, _keyWithHeaders, _valueSerializer, _valueWithHeaders,
            mock: true);
        return _native.Send(serialized, callback);
    }

    /// <inheritdoc/>
    public void InitTransactions() => _native.InitTransactions();

    /// <inheritdoc/>
    public void BeginTransaction() => _native.BeginTransaction();

    /// <inheritdoc/>
    public void SendOffsetsToTransaction(
        IReadOnlyDictionary<TopicPartition, OffsetAndMetadata> offsets,
        IConsumerGroupMetadata groupMetadata)
        => _native.SendOffsetsToTransaction(offsets, groupMetadata);

    /// <inheritdoc/>
    public void CommitTransaction() => _native.CommitTransaction();

    /// <inheritdoc/>
    public void AbortTransaction() => _native.AbortTransaction();

    /// <inheritdoc/>
    public void Flush() => _native.Flush();

    /// <inheritdoc/>
    public IReadOnlyList<PartitionInfo> PartitionsFor(string topic) => _native.PartitionsFor(topic);

    /// <inheritdoc/>
    public IReadOnlyDictionary<MetricName, IMetric> Metrics() => _native.Metrics();

    /// <inheritdoc/>
    public void Close() => _native.Close();

    /// <inheritdoc/>
    public void Close(TimeSpan timeout) => _native.Close(timeout);

    // -- Mock controls -----------------------------------------------------

    /// <summary>Completes the oldest incomplete send; false if none is pending.</summary>
    public bool CompleteNext() => _native.MockCompleteNext();

    /// <summary>Completes the oldest incomplete send with <paramref name="e"/> as its failure; false if none is pending.</summary>
    public bool ErrorNext(Exception e) => _native.MockErrorNext(e);

    /// <summary>The number of records sent through this mock producer so far.</summary>
    public int HistoryCount() => _native.MockHistoryCount();

    /// <summary>Resets the mock producer's recorded state.</summary>
    public void Clear() => _native.MockClear();

    /// <summary>True once <see cref="Close()"/> has been called.</summary>
    public bool Closed() => _native.MockClosed();

    /// <summary>True if the mock producer has been flushed.</summary>
    public bool Flushed() => _native.MockFlushed();

    /// <summary>Makes the next <c>InitTransactions</c> call throw <paramref name="initTransactionException"/>. Pass null to clear.</summary>
    public void InitTransactionException(Exception? initTransactionException) => _native.MockSetInitTransactionError(initTransactionException);

    /// <summary>Makes the next <c>BeginTransaction</c> call throw <paramref name="beginTransactionException"/>. Pass null to clear.</summary>
    public void BeginTransactionException(Exception? beginTransactionException) => _native.MockSetBeginTransactionError(beginTransactionException);

    /// <summary>Makes the next <c>SendOffsetsToTransaction</c> call throw <paramref name="sendOffsetsToTransactionException"/>. Pass null to clear.</summary>
    public void SendOffsetsToTransactionException(Exception? sendOffsetsToTransactionException) => _native.MockSetSendOffsetsToTransactionError(sendOffsetsToTransactionException);

    /// <summary>Makes the next <c>CommitTransaction</c> call throw <paramref name="commitTransactionException"/>. Pass null to clear.</summary>
    public void CommitTransactionException(Exception? commitTransactionException) => _native.MockSetCommitTransactionError(commitTransactionException);

    /// <summary>Makes the next <c>AbortTransaction</c> call throw <paramref name="abortTransactionException"/>. Pass null to clear.</summary>
    public void AbortTransactionException(Exception? abortTransactionException) => _native.MockSetAbortTransactionError(abortTransactionException);

    /// <summary>Makes the next <c>Send</c> throw <paramref name="sendException"/>. Pass null to clear.</summary>
    public void SendException(Exception? sendException) => _native.MockSetSendError(sendException);

    /// <summary>Makes the next <c>Flush</c> throw <paramref name="flushException"/>. Pass null to clear.</summary>
    public void FlushException(Exception? flushException) => _native.MockSetFlushError(flushException);

    /// <summary>Makes the next <c>PartitionsFor</c> call throw <paramref name="partitionsForException"/>. Pass null to clear.</summary>
    public void PartitionsForException(Exception? partitionsForException) => _native.MockSetPartitionsForError(partitionsForException);

    /// <summary>Makes the next <c>Close</c> call throw <paramref name="closeException"/>. Pass null to clear.</summary>
    public void CloseException(Exception? closeException) => _native.MockSetCloseError(closeException);

    /// <summary>Simulates broker-side fencing of this producer.</summary>
    public void FenceProducer() => _native.MockFenceProducer();

    /// <summary>True if <c>InitTransactions</c> was called on this producer.</summary>
    public bool TransactionInitialized() => _native.MockTransactionInitialized();

    /// <summary>True if <c>BeginTransaction</c> has been called but neither committed nor aborted yet.</summary>
    public bool TransactionInFlight() => _native.MockTransactionInFlight();

    /// <summary>True if <c>CommitTransaction</c> was called and has not errored.</summary>
    public bool TransactionCommitted() => _native.MockTransactionCommitted();

    /// <summary>True if <c>AbortTransaction</c> was called and has not errored.</summary>
    public bool TransactionAborted() => _native.MockTransactionAborted();

    /// <summary>True if any consumer group offsets have been sent in the current transaction.</summary>
    public bool SentOffsets() => _native.MockSentOffsets();

    /// <summary>The number of times <c>CommitTransaction</c> has been called.</summary>
    public long CommitCount() => _native.MockCommitCount();

    /// <summary>All consumer group offsets sent through this mock producer, in call order.</summary>
    public IReadOnlyList<IReadOnlyDictionary<string, IReadOnlyDictionary<TopicPartition, OffsetAndMetadata>>> ConsumerGroupOffsetsHistory() => _native.MockConsumerGroupOffsetsHistory();

    /// <summary>
    /// All offsets that have yet to be committed in the current transaction, keyed by
    /// consumer group.
    /// </summary>
    public IReadOnlyDictionary<string, IReadOnlyDictionary<TopicPartition, OffsetAndMetadata>> UncommittedOffsets() => _native.MockUncommittedOffsets();

    // -- IDisposable -------------------------------------------------------

    /// <inheritdoc/>
    public void Dispose() => _native.Dispose();
}
