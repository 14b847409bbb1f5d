/*
 * Carries the details of a record whose key or value failed to deserialize: its origin, topic
 * partition, offset, timestamp and timestamp type, raw key and value bytes, and headers. All state
 * is set once in the constructor and read back through the accessor methods, with no copying or
 * validation. The nested enum names the two possible origins.
 */
using System;
using Confluent.Kafka;
using Confluent.Kafka.Common.Record;
using Confluent.Kafka.Common.Header;

namespace Confluent.Kafka.Common.Errors
{
    public class RecordDeserializationException : SerializationException {
        /// <summary>
        /// Nullable, so null means no origin was given; otherwise it is KEY or VALUE.
        /// </summary>
        private readonly DeserializationExceptionOrigin? _origin;
        private readonly TopicPartition _partition;
        private readonly long _offset;
        private readonly TimestampType _timestampType;
        private readonly long _timestamp;
        private readonly byte[] _keyBuffer;
        private readonly byte[] _valueBuffer;
        private readonly IHeaders _headers;

        /// <summary>
        /// Takes timestamp before timestampType, the reverse of the field order, so positional
        /// callers must follow this signature and not the field list.
        /// </summary>
        public RecordDeserializationException(DeserializationExceptionOrigin? origin, TopicPartition partition, long offset, long timestamp, TimestampType timestampType, byte[] keyBuffer, byte[] valueBuffer, IHeaders headers, string message, Exception innerException) : base(message, innerException) {
            _origin = origin;
            _partition = partition;
            _offset = offset;
            _timestampType = timestampType;
            _timestamp = timestamp;
            _keyBuffer = keyBuffer;
            _valueBuffer = valueBuffer;
            _headers = headers;
        }

        public DeserializationExceptionOrigin? Origin() {
            return _origin;
        }

        public TopicPartition TopicPartition() {
            return _partition;
        }

        public long Offset() {
            return _offset;
        }

        public TimestampType TimestampType() {
            return _timestampType;
        }

        public long Timestamp() {
            return _timestamp;
        }

        /// <summary>
        /// Returns the stored array itself, so any change a caller makes is seen by every later
        /// reader of this exception; ValueBuffer behaves the same way.
        /// </summary>
        public byte[] KeyBuffer() {
            return _keyBuffer;
        }

        public byte[] ValueBuffer() {
            return _valueBuffer;
        }

        public IHeaders Headers() {
            return _headers;
        }

        internal override int FfiId { get { return -27; } }
        public enum DeserializationExceptionOrigin { KEY, VALUE }
    }
}
