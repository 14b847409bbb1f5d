/*
 * Exception for an invalid broker response: the public constructors take a message and an optional
 * cause, and the internal one also hands a CoreError to KafkaException.
 */
using System;
using Confluent.Kafka.Internal;

namespace Confluent.Kafka.Common.Network
{
    /// <summary>
    /// A response received from a broker is invalid.
    /// </summary>
    public class InvalidReceiveException : KafkaException
    {
        public InvalidReceiveException(string message) : base(message) { }
        public InvalidReceiveException(string message, Exception innerException) : base(message, innerException) { }
        internal InvalidReceiveException(CoreError error, string message, Exception innerException) : base(error, message, innerException) { }

        /// <summary>
        /// Overrides the base FfiId with this type's own code.
        /// </summary>
        internal override int FfiId => -25;
    }
}
