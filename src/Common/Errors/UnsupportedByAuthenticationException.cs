/*
 * ApiException for an operation not supported by the authentication in use, with a message
 * constructor and a message-plus-cause constructor.
 */
using System;
using Confluent.Kafka.Internal;

namespace Confluent.Kafka.Common.Errors
{
    public class UnsupportedByAuthenticationException : ApiException {
        public UnsupportedByAuthenticationException(string message) : base(message) { }
        public UnsupportedByAuthenticationException(string message, Exception innerException) : base(message, innerException) { }
        internal UnsupportedByAuthenticationException(CoreError error, string message, Exception innerException) : base(error, message, innerException) {}

        /// <summary>
        /// Fixed FfiId 64.
        /// </summary>
        internal override int FfiId { get { return 64; } }
    }
}
