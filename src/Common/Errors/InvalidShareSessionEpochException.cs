/*
 * RetriableException subtype with one public message constructor, an internal CoreError
 * constructor and a constant FfiId.
 */
using Confluent.Kafka.Internal;

namespace Confluent.Kafka.Common.Errors
{
    public class InvalidShareSessionEpochException : RetriableException
    {
        public InvalidShareSessionEpochException(string message) : base(message) { }

        internal InvalidShareSessionEpochException(CoreError error, string message, System.Exception innerException)
            : base(error, message, innerException) { }

        /// <summary>
        /// Same for every instance.
        /// </summary>
        internal override int FfiId => 123;
    }
}
