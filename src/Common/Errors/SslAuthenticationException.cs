/*
 * AuthenticationException subtype for SSL authentication failures, with a message constructor and
 * a message-plus-cause constructor.
 */
using System;
using Confluent.Kafka.Internal;

namespace Confluent.Kafka.Common.Errors
{
    public class SslAuthenticationException : AuthenticationException {
        public SslAuthenticationException(string message) : base(message) { }
        public SslAuthenticationException(string message, Exception innerException) : base(message, innerException) { }
        internal SslAuthenticationException(CoreError error, string message, Exception innerException) : base(error, message, innerException) {}

        /// <summary>
        /// Fixed FfiId -16 for this type.
        /// </summary>
        internal override int FfiId { get { return -16; } }
    }
}
