/*
 * RetriableException subtype that forwards its constructors to the base and adds only a constant
 * FfiId.
 */
using Confluent.Kafka.Internal;

namespace Confluent.Kafka.Common.Errors
{
    public class InvalidFetchSessionEpochException : RetriableException
    {
        /// <summary>
        /// Sets no message, so the base's parameterless constructor applies.
        /// </summary>
        public InvalidFetchSessionEpochException() { }

        public InvalidFetchSessionEpochException(string message) : base(message) { }

        internal InvalidFetchSessionEpochException(CoreError error, string message, System.Exception innerException)
            : base(error, message, innerException) { }

        internal override int FfiId => 71;
    }
}
