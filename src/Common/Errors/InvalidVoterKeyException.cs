/*
 * ApiException subtype with message, message-with-cause and internal CoreError constructors, each
 * handed to the base, and a constant FfiId.
 */
using Confluent.Kafka.Internal;

namespace Confluent.Kafka.Common.Errors
{
    public class InvalidVoterKeyException : ApiException
    {
        public InvalidVoterKeyException(string message) : base(message) { }

        public InvalidVoterKeyException(string message, System.Exception innerException) : base(message, innerException) { }

        internal InvalidVoterKeyException(CoreError error, string message, System.Exception innerException)
            : base(error, message, innerException) { }

        /// <summary>
        /// Same value for every instance.
        /// </summary>
        internal override int FfiId => 125;
    }
}
