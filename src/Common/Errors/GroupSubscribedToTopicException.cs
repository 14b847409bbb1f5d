/*
 * ApiException subtype with no fields; construction is left entirely to the base, and FfiId is a
 * constant.
 */
using Confluent.Kafka.Internal;

namespace Confluent.Kafka.Common.Errors
{
    public class GroupSubscribedToTopicException : ApiException
    {
        public GroupSubscribedToTopicException(string message) : base(message) { }

        internal GroupSubscribedToTopicException(CoreError error, string message, System.Exception innerException)
            : base(error, message, innerException) { }

        internal override int FfiId => 86;
    }
}
