/*
 * Concrete InvalidMetadataException subtype with a message constructor, an internal CoreError
 * constructor and a constant FfiId.
 */
using Confluent.Kafka.Internal;

namespace Confluent.Kafka.Common.Errors
{
    public class InconsistentTopicIdException : InvalidMetadataException
    {
        public InconsistentTopicIdException(string message) : base(message) { }

        internal InconsistentTopicIdException(CoreError error, string message, System.Exception innerException)
            : base(error, message, innerException) { }

        internal override int FfiId => 103;
    }
}
