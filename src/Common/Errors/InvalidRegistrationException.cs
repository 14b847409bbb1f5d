/*
 * ApiException subtype holding no state; it forwards its two constructors to the base and returns
 * a fixed FfiId.
 */
using Confluent.Kafka.Internal;

namespace Confluent.Kafka.Common.Errors
{
    public class InvalidRegistrationException : ApiException
    {
        public InvalidRegistrationException(string message) : base(message) { }

        internal InvalidRegistrationException(CoreError error, string message, System.Exception innerException)
            : base(error, message, innerException) { }

        internal override int FfiId => 119;
    }
}
