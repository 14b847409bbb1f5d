/*
 * Thin ApiException subtype; both constructors forward directly to the base, and FfiId returns a
 * fixed value.
 */
using Confluent.Kafka.Internal;

namespace Confluent.Kafka.Common.Errors
{
    public class GroupIdNotFoundException : ApiException
    {
        public GroupIdNotFoundException(string message) : base(message) { }

        internal GroupIdNotFoundException(CoreError error, string message, System.Exception innerException)
            : base(error, message, innerException) { }

        internal override int FfiId => 69;
    }
}
