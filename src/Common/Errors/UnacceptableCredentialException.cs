/*
 * ApiException for a credential that was rejected, with a message constructor and a
 * message-plus-cause constructor.
 */
using System;
using Confluent.Kafka.Internal;

namespace Confluent.Kafka.Common.Errors
{
    public class UnacceptableCredentialException : ApiException {
        public UnacceptableCredentialException(string message) : base(message) { }
        public UnacceptableCredentialException(string message, Exception innerException) : base(message, innerException) { }
        internal UnacceptableCredentialException(CoreError error, string message, Exception innerException) : base(error, message, innerException) {}

        /// <summary>
        /// Fixed FfiId 93.
        /// </summary>
        internal override int FfiId { get { return 93; } }
    }
}
