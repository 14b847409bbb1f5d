/*
 * ApiException subtype that forwards its message and CoreError constructors to the base and
 * reports a fixed FfiId.
 */
using Confluent.Kafka.Internal;

namespace Confluent.Kafka.Common.Errors
{
    public class GroupNotEmptyException : ApiException
    {
        public GroupNotEmptyException(string message) : base(message) { }

        internal GroupNotEmptyException(CoreError error, string message, System.Exception innerException)
            : base(error, message, innerException) { }

        internal override int FfiId => 68;
    }
}
