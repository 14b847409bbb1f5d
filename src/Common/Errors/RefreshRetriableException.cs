/*
 * Abstract retriable exception layer whose constructors are protected or internal, so only
 * subclasses can be instantiated. It declares no FfiId of its own.
 */
using System;
using Confluent.Kafka.Internal;

namespace Confluent.Kafka.Common.Errors
{
    public abstract class RefreshRetriableException : RetriableException {
        protected RefreshRetriableException(string message, Exception innerException) : base(message, innerException) { }
        protected RefreshRetriableException(string message) : base(message) { }
        protected RefreshRetriableException(Exception innerException) : base(innerException) { }
        protected RefreshRetriableException() : base() { }
        internal RefreshRetriableException(CoreError error, string message, Exception innerException) : base(error, message, innerException) {}
    }
}
