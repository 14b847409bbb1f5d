/*
 * ApiException subtype with public message and message-with-cause constructors and an internal
 * CoreError constructor, all forwarding to the base; FfiId is a constant.
 */
using Confluent.Kafka.Internal;

namespace Confluent.Kafka.Common.Errors
{
    public class InvalidReplicaAssignmentException : ApiException
    {
        public InvalidReplicaAssignmentException(string message) : base(message) { }

        public InvalidReplicaAssignmentException(string message, System.Exception innerException) : base(message, innerException) { }

        internal InvalidReplicaAssignmentException(CoreError error, string message, System.Exception innerException)
            : base(error, message, innerException) { }

        internal override int FfiId => 39;
    }
}
