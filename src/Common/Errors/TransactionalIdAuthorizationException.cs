/*
 * AuthorizationException subtype for a transactional id that is not authorized; its only public
 * constructor takes a message.
 */
using System;
using Confluent.Kafka.Internal;

namespace Confluent.Kafka.Common.Errors
{
    public class TransactionalIdAuthorizationException : AuthorizationException {
        public TransactionalIdAuthorizationException(string message) : base(message) { }
        internal TransactionalIdAuthorizationException(CoreError error, string message, Exception innerException) : base(error, message, innerException) {}

        /// <summary>
        /// Fixed FfiId 53.
        /// </summary>
        internal override int FfiId { get { return 53; } }
    }
}
