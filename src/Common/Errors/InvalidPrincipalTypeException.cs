/*
 * ApiException subtype forwarding message, message-with-cause and CoreError constructors to the
 * base; beyond that it only overrides FfiId with a constant.
 */
using Confluent.Kafka.Internal;

namespace Confluent.Kafka.Common.Errors
{
    public class InvalidPrincipalTypeException : ApiException
    {
        public InvalidPrincipalTypeException(string message) : base(message) { }

        public InvalidPrincipalTypeException(string message, System.Exception innerException) : base(message, innerException) { }

        internal InvalidPrincipalTypeException(CoreError error, string message, System.Exception innerException)
            : base(error, message, innerException) { }

        internal override int FfiId => 67;
    }
}
