/*
 * Publishes typed records by serializing them and passing the bytes to a wrapped NativeProducer,
 * which also handles every transaction, flush, metadata, metrics and close call. Create resolves
 * the serializers through ConfiguredSerdes, builds the native producer from the result, and then
 * wraps both. A send checks that the producer is open, rejects a null record, serializes the
 * record, and hands it to the native producer.
 */
using System;
using System.Collections.Generic;
using Confluent.Kafka.Common;
using Confluent.Kafka.Common.Errors;
using Confluent.Kafka.Common.Serialization;
using Confluent.Kafka.Consumer;
using Confluent.Kafka.Internal;

namespace Confluent.Kafka.Producer;

/// <summary>
/// A Kafka client that publishes records to the Kafka cluster through a native producer.
/// </summary>
public sealed class KafkaProducer<TKey, TValue> : IProducer<TKey, TValue>
{
    /// <summary>The prefix of the network thread name.</summary>
    public const string NETWORK_THREAD_PREFIX = "kafka-producer-network-thread";

    /// <summary>The name of the producer metrics group.</summary>
    public const string PRODUCER_METRIC_GROUP_NAME = "producer-metrics";

    private readonly NativeProducer _native;
    private readonly ISerializer<TKey> _keySerializer;
    private readonly ISerializer<TValue> _valueSerializer;
    /// <summary>
    /// Null when the key serializer does not also implement ISerializerWithHeaders; Serialize
    /// receives both references and can use the header-aware one when it is present.
    /// </summary>
    private readonly ISerializerWithHeaders<TKey>? _keyWithHeaders;
    private readonly ISerializerWithHeaders<TValue>? _valueWithHeaders;

    private KafkaProducer(NativeProducer native, ISerializer<TKey> keySerializer, ISerializer<TValue> valueSerializer)
    {
        _native = native;
        _keySerializer = keySerializer;
        _valueSerializer = valueSerializer;
        _keyWithHeaders = keySerializer as ISerializerWithHeaders<TKey>;
        _valueWithHeaders = valueSerializer as ISerializerWithHeaders<TValue>;
    }

    /// <summary>Creates a producer whose serializers are built from the configuration.</summary>
    public static KafkaProducer<TKey, TValue> Create(IReadOnlyDictionary<string, object> configs)
        => Create(configs, null, null);

    /// <summary>
    /// Creates a producer from the configuration and the given serializers.
    /// </summary>
    public static KafkaProducer<TKey, TValue> Create(
        IReadOnlyDictionary<string, object> configs,
        ISerializer<TKey>? keySerializer,
        ISerializer<TValue>? valueSerializer)
    {
        // Either serializer may be null here, as Create(configs) passes both as null, and
        // ConfiguredSerdes then fills in Key and Value from the configuration.
        var serdes = ConfiguredSerdes.Serializers(
            configs, keySerializer, valueSerializer);
        // Uses serdes.Configs rather than the caller's dictionary and also passes serdes itself,
        // so the native producer gets the same resolved settings and serializers this wrapper
        // keeps.
        var native = NativeProducer.Create(serdes.Configs, "confluent-kafka-producer-completion", serdes);
        return new KafkaProducer<TKey, TValue>(native, serdes.Key, serdes.Value);
    }

    /// <inheritdoc/>
    public KafkaFuture<RecordMetadata> Send(ProducerRecord<TKey, TValue> record)
    {
        // The closed check runs before the null check, so a closed producer reports that it is
        // closed even when the record is also null.
        _native.ThrowIfClosed();
        if (record == null)
            throw new ArgumentNullException(nameof(record));
        return SendValidated(record, null);
    }

    /// <inheritdoc/>
    public KafkaFuture<RecordMetadata> Send(ProducerRecord<TKey, TValue> record, ICallback callback)
    {
        _native.ThrowIfClosed();
        if (record == null)
            throw new ArgumentNullException(nameof(record));
        return SendValidated(record, callback);
    }

    // Serialization errors become a failed future, and the record's headers
    // are made read-only once the record is handed off.
    private KafkaFuture<RecordMetadata> SendValidated(
        ProducerRecord<TKey, TValue> record, ICallback? callback)
    {
        SerializedProducerRecord serialized;
        try
        {
            serialized = SerializedProducerRecord.Serialize(
                record, _keySerializer, _keyWithHeaders, _valueSerializer, _valueWithHeaders,
                mock: false);
        }
        catch (ApiException ex)
        {
            return FutureFailure.Send(record.Topic(), record.Partition(), ex, callback);
        }

        // Headers are locked only after serialization succeeded and just before the native send,
        // so a caller can still change them if serialization failed.
        record.OwnHeaders.SetReadOnly();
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

    /// <inheritdoc/>
    public void Dispose() => _native.Dispose();
}
