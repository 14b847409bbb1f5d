/*
 * ApiException subtype offering a message constructor, an internal CoreError constructor that
 * forwards to the base, and a constant FfiId.
 */
using Confluent.Kafka.Internal;

namespace Confluent.Kafka.Common.Errors
{
    public class FencedStateEpochException : ApiException
    {
        public FencedStateEpochException(string message) : base(message) { }

        internal FencedStateEpochException(CoreError error, string message, System.Exception innerException)
            : base(error, message, innerException) { }

        internal override int FfiId => 124;
    }
}
