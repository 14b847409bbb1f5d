using System;
using Confluent.Kafka.Internal;

namespace Confluent.Kafka.Common.Errors
{
    /// <summary>
    /// Abstract base of the errors an application can recover from, for example by closing and
    /// recreating the client.
    /// </summary>
    public abstract class ApplicationRecoverableException : ApiException
    {
        protected ApplicationRecoverableException() : base() { }
        protected ApplicationRecoverableException(string message) : base(message) { }
        protected ApplicationRecoverableException(string message, Exception innerException) : base(message, innerException) { }
        protected ApplicationRecoverableException(Exception innerException) : base(innerException) { }
        internal ApplicationRecoverableException(CoreError error, string message, Exception innerException) : base(error, message, innerException) { }
    }
}
