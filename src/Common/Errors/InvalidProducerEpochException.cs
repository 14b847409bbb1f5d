/*
 * ApplicationRecoverableException subtype with one public message constructor, an internal
 * CoreError constructor and a fixed FfiId; it has no fields.
 */
using Confluent.Kafka.Internal;

namespace Confluent.Kafka.Common.Errors
{
    public class InvalidProducerEpochException : ApplicationRecoverableException
    {
        public InvalidProducerEpochException(string message) : base(message) { }

        internal InvalidProducerEpochException(CoreError error, string message, System.Exception innerException)
            : base(error, message, innerException) { }

        internal override int FfiId => 47;
    }
}
