using Confluent.Kafka.Common;
using Confluent.Kafka.Common.Header;
using Confluent.Kafka.Common.Header.Internals;
using Confluent.Kafka.Common.Record;
using Confluent.Kafka.Internal;
using System.Globalization;

namespace Confluent.Kafka.Consumer
{
    /**
     * A key/value pair to be received from Kafka. This also includes a topic name and a partition number from which the record
     * was sent.
     *
     * @param K The type of the key
     * @param V The type of the value
     */
    public sealed class ConsumerRecord<TKey, TValue>
    {
        private readonly string _topic;
        private readonly int _partition;
        private readonly long _offset;
        private readonly long _timestamp;
        private readonly TimestampType _timestampType;
        private readonly TKey _key;
        private readonly TValue _value;
        private readonly IHeaders _headers;
        /// <summary>
        /// Null when the five-argument constructor was used.
        /// </summary>
        private readonly int? _leaderEpoch;

        private readonly int _serializedKeySize;
        private readonly int _serializedValueSize;

        /// <summary>
        /// Null unless the twelve-argument constructor received a count. The eleven-argument
        /// constructor always passes null.
        /// </summary>
        private readonly short? _deliveryCount;

        /// <summary>
        /// Sentinel for "no timestamp". The five-argument constructor pairs it with
        /// NO_TIMESTAMP_TYPE.
        /// </summary>
        public const long NO_TIMESTAMP = -1L;
        /// <summary>
        /// Sentinel for an unknown or absent serialized size. The five-argument constructor uses it
        /// for both the key and value sizes.
        /// </summary>
        public const int NULL_SIZE = -1;

        /**
         * Creates a record to be received from a specified position in the Kafka topic.
         *
         * @param topic         The topic this record is received from
         * @param partition     The partition of the topic this record is received from
         * @param offset        The offset of this record in the corresponding Kafka partition
         * @param key           The key of the record, if one exists (null is allowed)
         * @param value         The record contents
         */
        public ConsumerRecord(string topic, int partition, long offset, TKey key, TValue value)
            : this(topic, partition, offset, NO_TIMESTAMP, Confluent.Kafka.Common.Record.TimestampType.NO_TIMESTAMP_TYPE, NULL_SIZE,
            NULL_SIZE, key, value, new RecordHeaders(), null)
        {
        }

        /**
         * Creates a record to be received from a Kafka topic.
         *
         * @param topic               The topic this record is received from
         * @param partition           The partition of the topic this record is received from
         * @param offset              The offset of this record in the corresponding Kafka partition
         * @param timestamp           The timestamp of this record
         * @param timestampType       The timestamp type of this record
         * @param serializedKeySize   The length of the serialized key
         * @param serializedValueSize The length of the serialized value
         * @param key                 The key of the record, if one exists (null is allowed)
         * @param value               The record contents
         * @param headers             The headers of the record. Cannot be null.
         * @param leaderEpoch         The epoch of the leader for this topic partition.
         */
        public ConsumerRecord(string topic,
                              int partition,
                              long offset,
                              long timestamp,
                              TimestampType timestampType,
                              int serializedKeySize,
                              int serializedValueSize,
                              TKey key,
                              TValue value,
                              IHeaders headers,
                              int? leaderEpoch)
            : this(topic, partition, offset, timestamp, timestampType, serializedKeySize, serializedValueSize, key, value, headers, leaderEpoch, null)
        {
        }

        /**
         * Creates a record to be received from a Kafka topic.
         *
         * @param topic               The topic this record is received from
         * @param partition           The partition of the topic this record is received from
         * @param offset              The offset of this record in the corresponding Kafka partition
         * @param timestamp           The timestamp of this record
         * @param timestampType       The timestamp type of this record
         * @param serializedKeySize   The length of the serialized key
         * @param serializedValueSize The length of the serialized value
         * @param key                 The key of the record, if one exists (null is allowed)
         * @param value               The record contents
         * @param headers             The headers of the record. Cannot be null.
         * @param leaderEpoch         The epoch of the leader for this topic partition.
         * @param deliveryCount       The number of deliveries of this record.
         */
        public ConsumerRecord(string topic,
                              int partition,
                              long offset,
                              long timestamp,
                              TimestampType timestampType,
                              int serializedKeySize,
                              int serializedValueSize,
                              TKey key,
                              TValue value,
                              IHeaders headers,
                              int? leaderEpoch,
                              short? deliveryCount)
        {
            // Topic and headers are checked before any field is set, and both throw
            // IllegalArgumentException. Key and value may be null. Partition, offset, timestamp
            // and sizes are stored as given, with no range checks.
            _topic = (topic != null) ? topic : throw new IllegalArgumentException("Topic cannot be null");
            // This field is set only here and never to null, so Headers() never returns null.
            _headers = (headers != null) ? headers : throw new IllegalArgumentException("Headers cannot be null");
            _partition = partition;
            _offset = offset;
            _timestamp = timestamp;
            _timestampType = timestampType;
            _serializedKeySize = serializedKeySize;
            _serializedValueSize = serializedValueSize;
            _key = key;
            _value = value;
            _leaderEpoch = leaderEpoch;
            _deliveryCount = deliveryCount;
        }

        /**
         * The topic this record is received from
         */
        public string Topic()
        {
            return _topic;
        }

        /**
         * The partition from which this record is received
         */
        public int Partition()
        {
            return _partition;
        }

        /**
         * The position of this record in the corresponding Kafka partition.
         */
        public long Offset()
        {
            return _offset;
        }

        /**
         * The timestamp of this record
         */
        public long Timestamp()
        {
            return _timestamp;
        }

        /**
         * The timestamp type of this record
         */
        public TimestampType TimestampType()
        {
            return _timestampType;
        }

        /**
         * The key (or null if no key is specified)
         */
        public TKey Key()
        {
            return _key;
        }

        /**
         * The value
         */
        public TValue Value()
        {
            return _value;
        }

        /**
         * The headers
         */
        public IHeaders Headers()
        {
            return _headers;
        }
        /**
         * The leader epoch corresponding to the record offset
         */
        public int? LeaderEpoch()
        {
            return _leaderEpoch;
        }
        /**
         * The number of deliveries are attempted of this record (including the first attempt).
         */
        public short? DeliveryCount()
        {
            return _deliveryCount;
        }

        /**
         * The size of the serialized, uncompressed key in bytes. If key is null, the returned size
         * is -1.
         */
        public int SerializedKeySize()
        {
            // Returns the stored value unchanged. It is NULL_SIZE (-1) when the record was built
            // with the five-argument constructor.
            return _serializedKeySize;
        }

        /**
         * The size of the serialized, uncompressed value in bytes.
         */
        public int SerializedValueSize()
        {
            // Returns the stored value unchanged. It is NULL_SIZE (-1) when the record was built
            // with the five-argument constructor.
            return _serializedValueSize;
        }

        /// <summary>
        /// Numbers are formatted with the invariant culture so the text does not vary by locale.
        /// The label before the timestamp comes from the timestamp type, not a fixed word. Nullable
        /// fields, key and value go through JavaText.ValueOf.
        /// </summary>
        public override string ToString()
        {
            return "ConsumerRecord(topic = " + _topic +
                   ", partition = " + _partition.ToString(CultureInfo.InvariantCulture) +
                   ", leaderEpoch = " + JavaText.ValueOf(_leaderEpoch) +
                   ", offset = " + _offset.ToString(CultureInfo.InvariantCulture) +
                   ", " + TimestampTypeMethods.ToString(_timestampType) + " = " + _timestamp.ToString(CultureInfo.InvariantCulture) +
                   ", deliveryCount = " + JavaText.ValueOf(_deliveryCount) +
                   ", serialized key size = " + _serializedKeySize.ToString(CultureInfo.InvariantCulture) +
                   ", serialized value size = " + _serializedValueSize.ToString(CultureInfo.InvariantCulture) +
                   ", headers = " + _headers?.ToString() +
                   ", key = " + JavaText.ValueOf(_key) +
                   ", value = " + JavaText.ValueOf(_value) + ")";
        }
    }
}
