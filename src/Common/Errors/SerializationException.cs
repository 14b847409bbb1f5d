/*
 * KafkaException for serialization failures with all four public constructor shapes;
 * RecordDeserializationException builds on it to add record details.
 */
using System;
using Confluent.Kafka.Internal;

namespace Confluent.Kafka.Common.Errors
{
    public class SerializationException : KafkaException {
        public SerializationException(string message, Exception innerException) : base(message, innerException) { }
        public SerializationException(string message) : base(message) { }
        public SerializationException(Exception innerException) : base(innerException) { }
        public SerializationException() : base() { }
        internal SerializationException(CoreError error, string message, Exception innerException) : base(error, message, innerException) {}

        /// <summary>
        /// Fixed FfiId -15 for this type.
        /// </summary>
        internal override int FfiId { get { return -15; } }
    }
}
