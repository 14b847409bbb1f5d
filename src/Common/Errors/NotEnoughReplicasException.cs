/*
 * RetriableException subtype offering parameterless, message, cause and message-with-cause
 * constructors, each forwarding to the base, plus a constant FfiId.
 */
using Confluent.Kafka.Internal;
using System;

namespace Confluent.Kafka.Common.Errors
{
    public class NotEnoughReplicasException : RetriableException
    {
        /// <summary>
        /// Supplies neither message nor cause; the base's parameterless constructor sets them.
        /// </summary>
        public NotEnoughReplicasException() { }

        public NotEnoughReplicasException(string message, Exception innerException) : base(message, innerException) { }

        public NotEnoughReplicasException(string message) : base(message) { }

        public NotEnoughReplicasException(Exception innerException) : base(innerException) { }

        internal NotEnoughReplicasException(CoreError error, string message, System.Exception innerException)
            : base(error, message, innerException) { }

        internal override int FfiId => 19;
    }
}
