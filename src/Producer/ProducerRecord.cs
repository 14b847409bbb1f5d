using System;
using System.Collections.Generic;
using System.Globalization;
using Confluent.Kafka.Common.Header;
using Confluent.Kafka.Common.Header.Internals;

namespace Confluent.Kafka.Producer;

/// <summary>
/// Represents a key/value pair to be sent to Kafka. This also consists of a topic name and
/// (optionally) the partition to which the message is sent, an event timestamp, and a collection of headers.
/// If a valid timestamp is passed in, that timestamp will be used. Otherwise, the producer assigns the timestamp.
/// </summary>
/// <typeparam name="TKey">the key type.</typeparam>
/// <typeparam name="TValue">the value type.</typeparam>
public sealed partial class ProducerRecord<TKey, TValue>
{
    /// <summary>
    /// All fields are readonly and set once in the main constructor. Only the headers object can
    /// change afterwards, until a send marks it read-only.
    /// </summary>
    private readonly string _topic;
    private readonly int? _partition;
    private readonly long? _timestamp;
    private readonly TKey _key;
    private readonly TValue _value;
    private readonly RecordHeaders _headers;

    /// <summary>
    /// Creates a record to be sent to a specified topic and partition.
    /// </summary>
    /// <param name="topic">The topic</param>
    /// <param name="partition">The partition to which the record should be sent, or <c>null</c> to let the producer choose</param>
    /// <param name="timestamp">The timestamp of the record, or <c>null</c> to let the producer choose</param>
    /// <param name="key">The key that will be included in the record, or <c>null</c> if no key should be included</param>
    /// <param name="value">The record contents, or <c>null</c> if null-value is to be sent. Tombstone records from compacted topics are expressed as null.</param>
    /// <param name="headers">The headers that will be included in the record</param>
    public ProducerRecord(string topic, int? partition, long? timestamp, TKey key, TValue value, IEnumerable<IHeader>? headers)
    {
        // A null topic fails with IllegalArgumentException rather than ArgumentNullException, and
        // it is checked before any other argument.
        _topic = topic ?? throw new IllegalArgumentException("Topic cannot be null.");

        // The pattern is false for null, so only a present negative value is rejected and 0 is
        // allowed. Timestamp is checked before partition, so when both are negative the timestamp
        // error is the one reported.
        if (timestamp is < 0)
            throw new IllegalArgumentException(
                string.Format(CultureInfo.InvariantCulture, "Invalid timestamp: {0}. Timestamp should always be non-negative or null.", timestamp.Value));

        // Same rule as the timestamp: null lets the producer choose, 0 and up are accepted, and -1
        // throws.
        if (partition is < 0)
            throw new IllegalArgumentException(
                string.Format(CultureInfo.InvariantCulture, "Invalid partition: {0}. Partition number should always be non-negative or null.", partition.Value));

        _partition = partition;
        _timestamp = timestamp;
        _key = key;
        _value = value;
        // Each record wraps the given headers in its own RecordHeaders, so marking them read-only
        // acts on this record's headers object.
        _headers = new RecordHeaders(headers);
    }

    /// <summary>
    /// Creates a record to be sent to a specified topic and partition.
    /// </summary>
    /// <remarks>A null-value is to be sent when Value is null.</remarks>
    /// <param name="topic">The topic</param>
    /// <param name="partition">The partition to which the record should be sent, or <c>null</c> to let the producer choose</param>
    /// <param name="timestamp">The timestamp of the record, or <c>null</c> to let the producer choose</param>
    /// <param name="key">The key that will be included in the record, or <c>null</c> if no key should be included</param>
    /// <param name="value">The record contents, or <c>null</c> if null-value is to be sent.</param>
    public ProducerRecord(string topic, int? partition, long? timestamp, TKey key, TValue value)
        : this(topic, partition, timestamp, key, value, null) { }

    /// <summary>
    /// Creates a record to be sent to a specified topic and partition
    /// </summary>
    /// <param name="topic">The topic the record will be appended to</param>
    /// <param name="partition">The partition to which the record should be sent, or <c>null</c> to let the producer choose</param>
    /// <param name="key">The key that will be included in the record, or <c>null</c> if no key should be included</param>
    /// <param name="value">The record contents, or <c>null</c> if null-value is to be sent.</param>
    /// <param name="headers">The headers that will be included in the record</param>
    public ProducerRecord(string topic, int? partition, TKey key, TValue value, IEnumerable<IHeader>? headers)
        : this(topic, partition, null, key, value, headers) { }

    /// <summary>
    /// Creates a record to be sent to a specified topic and partition
    /// </summary>
    /// <remarks>A null-value is to be sent when Value is null.</remarks>
    /// <param name="topic">The topic the record will be appended to</param>
    /// <param name="partition">The partition to which the record should be sent, or <c>null</c> to let the producer choose</param>
    /// <param name="key">The key that will be included in the record, or <c>null</c> if no key should be included</param>
    /// <param name="value">The record contents, or <c>null</c> if null-value is to be sent.</param>
    public ProducerRecord(string topic, int? partition, TKey key, TValue value)
        : this(topic, partition, null, key, value, null) { }

    /// <summary>
    /// Creates a record to be sent to Kafka without a fixed partition
    /// </summary>
    /// <remarks>A null-value is to be sent when Value is null.</remarks>
    /// <param name="topic">The topic the record will be appended to</param>
    /// <param name="key">The key that will be included in the record, or <c>null</c> if no key should be included</param>
    /// <param name="value">The record contents, or <c>null</c> if null-value is to be sent.</param>
    public ProducerRecord(string topic, TKey key, TValue value)
        : this(topic, null, null, key, value, null) { }

    /// <summary>
    /// Creates a record without a key or a fixed partition
    /// </summary>
    /// <remarks>A null-value is to be sent when Value is null.</remarks>
    /// <param name="topic">The topic the record will be appended to</param>
    /// <param name="value">The record contents, or <c>null</c> if null-value is to be sent.</param>
    public ProducerRecord(string topic, TValue value)
        : this(topic, null, null, default(TKey), value, null) { }

    #region Accessors

    /// <summary>
    /// Gets the topic for this record.
    /// </summary>
    /// <returns>The topic</returns>
    public string Topic() => _topic;

    /// <summary>
    /// Gets the partition number for this record.
    /// </summary>
    /// <returns>The partition to which the record should be sent</returns>
    public int? Partition() => _partition;

    /// <summary>
    /// Gets the timestamp for this record.
    /// </summary>
    /// <returns>The timestamp</returns>
    public long? Timestamp() => _timestamp;

    /// <summary>
    /// Gets the key of this ProducerRecord.
    /// </summary>
    /// <returns>The key (or the default value of &lt;TKey&gt; if none was specified)</returns>
    public TKey Key() => _key;

    /// <summary>
    /// Gets the value of this record
    /// </summary>
    /// <returns>The value (or the default value of &lt;TValue&gt; if none was specified)</returns>
    public TValue Value() => _value;

    /// <summary>
    /// Gets the headers of this record
    /// </summary>
    /// <remarks>
    /// If this <see cref="ProducerRecord{TKey, TValue}" /> is used with
    /// <see cref="KafkaProducer{TKey, TValue}.Send(ProducerRecord{TKey, TValue})" />,
    /// the <see cref="IHeaders"/> instance returned by <c>Headers()</c> becomes
    /// read-only once the record has been serialized and handed off, even if the
    /// returned future is not complete.
    /// </remarks>
    /// <returns>The headers</returns>
    public IHeaders Headers() => _headers;

    /// <summary>The producer's own record headers, for marking them read-only once a send has serialized them.</summary>
    internal RecordHeaders OwnHeaders => _headers;

    #endregion

    /// <inheritdoc/>
    public override bool Equals(object? obj)
    {
        if (ReferenceEquals(this, obj))
            return true;
        if (obj is not ProducerRecord<TKey, TValue> that)
            return false;

        // Equality covers the same six fields as GetHashCode, so a field added to one must be
        // added to the other. The topic compares ordinally.
        return FieldEquals(_key, that._key)
            && Equals(_partition, that._partition)
            && string.Equals(_topic, that._topic, StringComparison.Ordinal)
            && _headers.Equals(that._headers)
            && FieldEquals(_value, that._value)
            && Equals(_timestamp, that._timestamp);
    }

    /// <inheritdoc/>
    public override int GetHashCode()
    {
        // This is a 31-based polynomial over topic, partition, headers, key, value and timestamp,
        // in that order. Reordering the steps changes every hash.
        int result = StringComparer.Ordinal.GetHashCode(_topic);
        // A null partition hashes like partition 0. Equals still tells them apart, so the two only
        // collide.
        result = (31 * result) + _partition.GetValueOrDefault();
        result = (31 * result) + _headers.GetHashCode();
        result = (31 * result) + FieldHashCode(_key);
        result = (31 * result) + FieldHashCode(_value);
        // A null timestamp likewise contributes 0.
        result = (31 * result) + (_timestamp?.GetHashCode() ?? 0);
        return result;
    }

    /// <inheritdoc/>
    public override string ToString() =>
        string.Format(CultureInfo.InvariantCulture,
            "ProducerRecord(topic={0}, partition={1}, headers={2}, key={3}, value={4}, timestamp={5})",
            Topic(),
            Partition()?.ToString(CultureInfo.InvariantCulture) ?? "null",
            Headers().ToString(),
            Key()?.ToString() ?? "null",
            Value()?.ToString() ?? "null",
            Timestamp()?.ToString(CultureInfo.InvariantCulture) ?? "null");

    /// <summary>
    /// A ReadOnlyMemory&lt;byte&gt; key or value compares by content, since the struct's own Equals
    /// compares only the backing store and range. Any other type uses its Equals.
    /// </summary>
    private static bool FieldEquals<T>(T a, T b)
    {
        if (!IsReadOnlyMemory<T>())
            return Equals(a, b);
        ReadOnlyMemory<byte>? x = AsReadOnlyMemory(a);
        ReadOnlyMemory<byte>? y = AsReadOnlyMemory(b);
        if (x is null || y is null)
            return x is null && y is null;
        return x.Value.Span.SequenceEqual(y.Value.Span);
    }

    /// <summary>
    /// Matches FieldEquals: a ReadOnlyMemory&lt;byte&gt; hashes its content, anything else its own
    /// GetHashCode. A null field contributes 0.
    /// </summary>
    private static int FieldHashCode<T>(T field)
    {
        if (field is null)
            return 0;
        if (!IsReadOnlyMemory<T>())
            return field.GetHashCode();
        return ContentHashCode(AsReadOnlyMemory(field).GetValueOrDefault().Span);
    }

    private static ReadOnlyMemory<byte>? AsReadOnlyMemory<T>(T field) => (object?)field as ReadOnlyMemory<byte>?;

    private static bool IsReadOnlyMemory<T>() =>
        typeof(T) == typeof(ReadOnlyMemory<byte>) || typeof(T) == typeof(ReadOnlyMemory<byte>?);

    /// <summary>
    /// Walks the bytes from last to first and sign-extends each through sbyte, so 0xFF adds -1. For
    /// example, {1, 0xFF} gives 31*1 - 1 = 30, then 31*30 + 1 = 931. An empty span returns 1.
    /// </summary>
    private static int ContentHashCode(ReadOnlySpan<byte> bytes)
    {
        int result = 1;
        for (int i = bytes.Length - 1; i >= 0; i--)
            result = (31 * result) + (sbyte)bytes[i];
        return result;
    }
}
