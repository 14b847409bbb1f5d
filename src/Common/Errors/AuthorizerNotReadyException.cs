/*
 * Exception type for an authorizer that is not ready yet. It derives from RetriableException, so
 * handlers that catch retriable failures also catch it. Each constructor only hands its arguments
 * to the base.
 */
using System;
using Confluent.Kafka.Internal;

namespace Confluent.Kafka.Common.Errors
{
    /// <summary>
    /// The broker's authorizer is not ready yet.
    /// </summary>
    public class AuthorizerNotReadyException : RetriableException
    {
        public AuthorizerNotReadyException(string message) : base(message) { }
        public AuthorizerNotReadyException(string message, Exception innerException) : base(message, innerException) { }
        internal AuthorizerNotReadyException(CoreError error, string message, Exception innerException) : base(error, message, innerException) { }

        /// <summary>
        /// Fixed value returned for every instance, whatever the message or inner exception.
        /// </summary>
        internal override int FfiId => -8;
    }
}
