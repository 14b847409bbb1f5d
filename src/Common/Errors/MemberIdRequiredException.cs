/*
 * ApiException subtype whose message, message-with-cause and internal CoreError constructors pass
 * straight to the base; FfiId returns a constant.
 */
using Confluent.Kafka.Internal;

namespace Confluent.Kafka.Common.Errors
{
    public class MemberIdRequiredException : ApiException
    {
        public MemberIdRequiredException(string message) : base(message) { }

        public MemberIdRequiredException(string message, System.Exception innerException) : base(message, innerException) { }

        /// <summary>
        /// Only overload that takes a CoreError.
        /// </summary>
        internal MemberIdRequiredException(CoreError error, string message, System.Exception innerException)
            : base(error, message, innerException) { }

        internal override int FfiId => 79;
    }
}
