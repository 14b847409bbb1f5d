/*
 * ApiException subtype whose only additions are a constant FfiId and an internal constructor that
 * passes a CoreError to the base.
 */
using Confluent.Kafka.Internal;

namespace Confluent.Kafka.Common.Errors
{
    public class GroupMaxSizeReachedException : ApiException
    {
        public GroupMaxSizeReachedException(string message) : base(message) { }

        internal GroupMaxSizeReachedException(CoreError error, string message, System.Exception innerException)
            : base(error, message, innerException) { }

        internal override int FfiId => 81;
    }
}
