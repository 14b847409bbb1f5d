/*
 * AuthenticationException subtype for SASL authentication failures, with a message constructor and
 * a message-plus-cause constructor.
 */
using System;
using Confluent.Kafka.Internal;

namespace Confluent.Kafka.Common.Errors
{
    public class SaslAuthenticationException : AuthenticationException {
        public SaslAuthenticationException(string message) : base(message) { }
        public SaslAuthenticationException(string message, Exception innerException) : base(message, innerException) { }
        internal SaslAuthenticationException(CoreError error, string message, Exception innerException) : base(error, message, innerException) {}

        /// <summary>
        /// Fixed FfiId 58 for this type.
        /// </summary>
        internal override int FfiId { get { return 58; } }
    }
}
