/*
 * ApiException subtype whose three constructors hand their arguments unchanged to the base and
 * whose FfiId is fixed.
 */
using Confluent.Kafka.Internal;

namespace Confluent.Kafka.Common.Errors
{
    public class InvalidRequestException : ApiException
    {
        public InvalidRequestException(string message) : base(message) { }

        public InvalidRequestException(string message, System.Exception innerException) : base(message, innerException) { }

        /// <summary>
        /// Internal overload that also carries a CoreError.
        /// </summary>
        internal InvalidRequestException(CoreError error, string message, System.Exception innerException)
            : base(error, message, innerException) { }

        internal override int FfiId => 42;
    }
}
