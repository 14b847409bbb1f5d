/*
 * ApiException subtype carrying no extra state: a public message constructor, an internal
 * constructor that forwards a CoreError, and a constant FfiId.
 */
using Confluent.Kafka.Internal;

namespace Confluent.Kafka.Common.Errors
{
    public class GroupDeletionFailedException : ApiException
    {
        public GroupDeletionFailedException(string message) : base(message) { }

        internal GroupDeletionFailedException(CoreError error, string message, System.Exception innerException)
            : base(error, message, innerException) { }

        internal override int FfiId => 134;
    }
}
