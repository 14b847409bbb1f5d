/*
 * RetriableException subtype with a message constructor, an internal CoreError constructor and a
 * constant FfiId; it holds no state of its own.
 */
using Confluent.Kafka.Internal;

namespace Confluent.Kafka.Common.Errors
{
    public class FetchSessionTopicIdException : RetriableException
    {
        public FetchSessionTopicIdException(string message) : base(message) { }

        internal FetchSessionTopicIdException(CoreError error, string message, System.Exception innerException)
            : base(error, message, innerException) { }

        internal override int FfiId => 106;
    }
}
