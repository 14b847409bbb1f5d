/*
 * ApiException subtype holding no state: a message constructor, an internal CoreError constructor
 * that forwards to the base, and a constant FfiId.
 */
using Confluent.Kafka.Internal;

namespace Confluent.Kafka.Common.Errors
{
    public class OperationNotAttemptedException : ApiException
    {
        public OperationNotAttemptedException(string message) : base(message) { }

        internal OperationNotAttemptedException(CoreError error, string message, System.Exception innerException)
            : base(error, message, innerException) { }

        internal override int FfiId => 55;
    }
}
