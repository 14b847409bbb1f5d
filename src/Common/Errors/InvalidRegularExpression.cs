/*
 * ApiException subtype that forwards its message and CoreError constructors to the base and
 * reports a constant FfiId.
 */
using Confluent.Kafka.Internal;

namespace Confluent.Kafka.Common.Errors
{
    public class InvalidRegularExpression : ApiException
    {
        public InvalidRegularExpression(string message) : base(message) { }

        internal InvalidRegularExpression(CoreError error, string message, System.Exception innerException)
            : base(error, message, innerException) { }

        internal override int FfiId => 128;
    }
}
