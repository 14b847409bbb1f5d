/*
 * RetriableException subtype that forwards every constructor to the base and adds a constant
 * FfiId.
 */
using Confluent.Kafka.Internal;

namespace Confluent.Kafka.Common.Errors
{
    public class FetchSessionIdNotFoundException : RetriableException
    {
        /// <summary>
        /// Passes no message or inner exception, so the base's parameterless constructor decides
        /// them.
        /// </summary>
        public FetchSessionIdNotFoundException() { }

        public FetchSessionIdNotFoundException(string message) : base(message) { }

        internal FetchSessionIdNotFoundException(CoreError error, string message, System.Exception innerException)
            : base(error, message, innerException) { }

        internal override int FfiId => 70;
    }
}
