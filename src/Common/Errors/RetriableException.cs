/*
 * Abstract ApiException base for retriable errors, which TimeoutException,
 * ThrottlingQuotaExceededException and other types here extend. It declares no FfiId of its own.
 */
using System;
using Confluent.Kafka.Internal;

namespace Confluent.Kafka.Common.Errors
{
    public abstract class RetriableException : ApiException {
        protected RetriableException(string message, Exception innerException) : base(message, innerException) { }
        protected RetriableException(string message) : base(message) { }
        protected RetriableException(Exception innerException) : base(innerException) { }
        protected RetriableException() : base() { }
        internal RetriableException(CoreError error, string message, Exception innerException) : base(error, message, innerException) {}
    }
}
