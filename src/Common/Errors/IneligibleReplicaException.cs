/*
 * ApiException subtype without state: one public message constructor, one internal CoreError
 * constructor and a constant FfiId.
 */
using Confluent.Kafka.Internal;

namespace Confluent.Kafka.Common.Errors
{
    public class IneligibleReplicaException : ApiException
    {
        public IneligibleReplicaException(string message) : base(message) { }

        internal IneligibleReplicaException(CoreError error, string message, System.Exception innerException)
            : base(error, message, innerException) { }

        internal override int FfiId => 107;
    }
}
