/*
 * Exception for data that does not fit its protocol schema: the public constructors take a message
 * and an optional cause, and the internal one also passes a CoreError to the base.
 */
using System;
using Confluent.Kafka.Internal;

namespace Confluent.Kafka.Common.Protocol.Types
{
    /// <summary>
    /// Data does not match its protocol schema.
    /// </summary>
    public class SchemaException : KafkaException
    {
        public SchemaException(string message) : base(message) { }
        public SchemaException(string message, Exception innerException) : base(message, innerException) { }
        internal SchemaException(CoreError error, string message, Exception innerException) : base(error, message, innerException) { }

        /// <summary>
        /// Its own FfiId code, which differs from InvalidReceiveException's -25.
        /// </summary>
        internal override int FfiId => -14;
    }
}
