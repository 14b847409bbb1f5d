/*
 * ApiException subtype with a public message constructor, an internal CoreError constructor and a
 * constant FfiId, and no other members.
 */
using Confluent.Kafka.Internal;

namespace Confluent.Kafka.Common.Errors
{
    public class MismatchedEndpointTypeException : ApiException
    {
        public MismatchedEndpointTypeException(string message) : base(message) { }

        internal MismatchedEndpointTypeException(CoreError error, string message, System.Exception innerException)
            : base(error, message, innerException) { }

        internal override int FfiId => 114;
    }
}
