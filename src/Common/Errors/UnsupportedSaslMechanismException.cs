/*
 * AuthenticationException subtype for an unsupported SASL mechanism, with a message constructor
 * and a message-plus-cause constructor.
 */
using System;
using Confluent.Kafka.Internal;

namespace Confluent.Kafka.Common.Errors
{
    public class UnsupportedSaslMechanismException : AuthenticationException {
        public UnsupportedSaslMechanismException(string message) : base(message) { }
        public UnsupportedSaslMechanismException(string message, Exception innerException) : base(message, innerException) { }
        internal UnsupportedSaslMechanismException(CoreError error, string message, Exception innerException) : base(error, message, innerException) {}

        /// <summary>
        /// Fixed FfiId 33.
        /// </summary>
        internal override int FfiId { get { return 33; } }
    }
}
