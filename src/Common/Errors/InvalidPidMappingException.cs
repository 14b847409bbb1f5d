/*
 * ApplicationRecoverableException subtype exposing only a message constructor publicly, plus an
 * internal CoreError constructor and a constant FfiId.
 */
using Confluent.Kafka.Internal;

namespace Confluent.Kafka.Common.Errors
{
    public class InvalidPidMappingException : ApplicationRecoverableException
    {
        public InvalidPidMappingException(string message) : base(message) { }

        /// <summary>
        /// Forwards all three arguments to the base unchanged.
        /// </summary>
        internal InvalidPidMappingException(CoreError error, string message, System.Exception innerException)
            : base(error, message, innerException) { }

        internal override int FfiId => 49;
    }
}
