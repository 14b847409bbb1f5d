/*
 * Concrete InvalidMetadataException subtype exposing all four common constructor shapes publicly,
 * each forwarding to the matching protected base constructor, plus a constant FfiId.
 */
using Confluent.Kafka.Internal;
using System;

namespace Confluent.Kafka.Common.Errors
{
    public class KafkaStorageException : InvalidMetadataException
    {
        /// <summary>
        /// Sets no message or cause; the base's parameterless constructor decides them.
        /// </summary>
        public KafkaStorageException() { }

        public KafkaStorageException(string message) : base(message) { }

        public KafkaStorageException(Exception innerException) : base(innerException) { }

        public KafkaStorageException(string message, Exception innerException) : base(message, innerException) { }

        internal KafkaStorageException(CoreError error, string message, System.Exception innerException)
            : base(error, message, innerException) { }

        internal override int FfiId => 56;
    }
}
