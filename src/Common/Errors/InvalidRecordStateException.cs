/*
 * ApiException subtype with a message constructor, an internal CoreError constructor that forwards
 * to the base, and a constant FfiId.
 */
using Confluent.Kafka.Internal;

namespace Confluent.Kafka.Common.Errors
{
    public class InvalidRecordStateException : ApiException
    {
        public InvalidRecordStateException(string message) : base(message) { }

        internal InvalidRecordStateException(CoreError error, string message, System.Exception innerException)
            : base(error, message, innerException) { }

        internal override int FfiId => 121;
    }
}
