/*
 * RetriableException subtype with one public message constructor, an internal CoreError
 * constructor and a constant FfiId; it adds no state.
 */
using Confluent.Kafka.Internal;

namespace Confluent.Kafka.Common.Errors
{
    public class NotEnoughReplicasAfterAppendException : RetriableException
    {
        public NotEnoughReplicasAfterAppendException(string message) : base(message) { }

        internal NotEnoughReplicasAfterAppendException(CoreError error, string message, System.Exception innerException)
            : base(error, message, innerException) { }

        internal override int FfiId => 20;
    }
}
