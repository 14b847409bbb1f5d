using System;
using System.Globalization;
using Confluent.Kafka.Common;

namespace Confluent.Kafka.Producer;

/// <summary>
/// The metadata for a record that has been acknowledged by the server.
/// </summary>
public sealed class RecordMetadata
{
    /// <summary>The partition value used when the record's partition is unknown.</summary>
    public const int UNKNOWN_PARTITION = -1;

    private readonly string _topic;
    private readonly int _partition;
    /// <summary>
    /// This is false only when the public constructor got a null topicPartition. Topic, Partition
    /// and ToString then throw, while offset, timestamp and sizes stay readable.
    /// </summary>
    private readonly bool _hasTopicPartition;

    /// <summary>
    /// Both sentinels are -1, and HasOffset and HasTimestamp compare against them.
    /// </summary>
    private const long InvalidOffset = -1L;
    private const long NoTimestamp = -1L;

    private readonly long _offset;
    private readonly long _timestamp;
    private readonly int _serializedKeySize;
    private readonly int _serializedValueSize;

    /// <summary>
    /// Construct the metadata.
    /// </summary>
    /// <param name="topicPartition">The topic and partition for the record.</param>
    /// <param name="baseOffset">The base offset returned by the server (batch base offset).</param>
    /// <param name="batchIndex">The index within the batch for this record, added to the base offset to derive this record's own offset.</param>
    /// <param name="timestamp">The timestamp of the record.</param>
    /// <param name="serializedKeySize">The size of the serialized, uncompressed key in bytes.</param>
    /// <param name="serializedValueSize">The size of the serialized, uncompressed value in bytes.</param>
    public RecordMetadata(
        TopicPartition? topicPartition,
        long baseOffset,
        int batchIndex,
        long timestamp,
        int serializedKeySize,
        int serializedValueSize)
    {
        if (topicPartition != null)
        {
            _topic = topicPartition.Topic();
            _partition = topicPartition.Partition();
            _hasTopicPartition = true;
        }

        // An unknown base offset stays -1 whatever the batchIndex. Otherwise the record's offset
        // is base plus index, so base 100 with batchIndex 3 gives 103.
        _offset = baseOffset == InvalidOffset ? baseOffset : ((long)((ulong)baseOffset + (ulong)batchIndex));
        _timestamp = timestamp;
        _serializedKeySize = serializedKeySize;
        _serializedValueSize = serializedValueSize;
    }

    /// <summary>
    /// This constructor takes a final offset, so no batch index is added, and the result always has
    /// a topic partition.
    /// </summary>
    internal RecordMetadata(
        string topic,
        int partition,
        long offset,
        long timestamp,
        int serializedKeySize,
        int serializedValueSize)
    {
        _topic = topic;
        _partition = partition;
        _hasTopicPartition = true;
        _offset = offset;
        _timestamp = timestamp;
        _serializedKeySize = serializedKeySize;
        _serializedValueSize = serializedValueSize;
    }

    /// <summary>
    /// True if an offset is assigned to the record.
    /// </summary>
    public bool HasOffset() => Offset() != InvalidOffset;

    /// <summary>
    /// The record's offset on the broker (or -1 if not available).
    /// </summary>
    public long Offset() => _offset;


    /// <summary>
    /// True if the record has a valid timestamp.
    /// </summary>
    public bool HasTimestamp() => Timestamp() != NoTimestamp;

    /// <summary>
    /// The timestamp of the record in the topic/partition.
    /// </summary>
    /// <returns>
    /// The timestamp or -1 if there was no timestamp set.
    /// </returns>
    public long Timestamp() => _timestamp;

    /// <summary>
    /// The size of the serialized, uncompressed key in bytes. If key is null, the returned size
    /// is -1.
    /// </summary>
    public int SerializedKeySize() => _serializedKeySize;

    /// <summary>
    /// The size of the serialized, uncompressed value in bytes. If value is null, the returned
    /// size is -1.
    /// </summary>
    public int SerializedValueSize() => _serializedValueSize;

    /// <summary>The topic of the topic partition for this record.</summary>
    public string Topic()
    {
        EnsureTopicPartition();
        return _topic;
    }

    /// <summary>The partition number for the topic partition for this record.</summary>
    public int Partition()
    {
        EnsureTopicPartition();
        return _partition;
    }

    /// <inheritdoc/>
    public override string ToString()
    {
        // Throws when no topic partition was given, like Topic and Partition.
        EnsureTopicPartition();
        return TopicPartition.Format(_topic, _partition) + "@" + Offset().ToString(CultureInfo.InvariantCulture);
    }

    private void EnsureTopicPartition()
    {
        if (!_hasTopicPartition)
            throw new InvalidOperationException("topicPartition must not be null");
    }
}
