/*
 * ApiException subtype with a message constructor, an internal CoreError constructor and a fixed
 * FfiId; it keeps no state.
 */
using Confluent.Kafka.Internal;

namespace Confluent.Kafka.Common.Errors
{
    public class InvalidTxnStateException : ApiException
    {
        public InvalidTxnStateException(string message) : base(message) { }

        internal InvalidTxnStateException(CoreError error, string message, System.Exception innerException)
            : base(error, message, innerException) { }

        internal override int FfiId => 48;
    }
}
