/*
 * ApiException subtype that forwards message, message-with-cause and CoreError constructors to its
 * base and returns a fixed FfiId.
 */
using Confluent.Kafka.Internal;

namespace Confluent.Kafka.Common.Errors
{
    public class InconsistentVoterSetException : ApiException
    {
        public InconsistentVoterSetException(string message) : base(message) { }

        public InconsistentVoterSetException(string message, System.Exception innerException) : base(message, innerException) { }

        /// <summary>
        /// Internal overload that carries a CoreError in addition to the message and cause.
        /// </summary>
        internal InconsistentVoterSetException(CoreError error, string message, System.Exception innerException)
            : base(error, message, innerException) { }

        internal override int FfiId => 94;
    }
}
