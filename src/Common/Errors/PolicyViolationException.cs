/*
 * ApiException subtype with message, message-with-cause and internal CoreError constructors, each
 * handed to the base, and a constant FfiId.
 */
using Confluent.Kafka.Internal;

namespace Confluent.Kafka.Common.Errors
{
    public class PolicyViolationException : ApiException
    {
        public PolicyViolationException(string message) : base(message) { }

        public PolicyViolationException(string message, System.Exception innerException) : base(message, innerException) { }

        /// <summary>
        /// Only overload that accepts a CoreError.
        /// </summary>
        internal PolicyViolationException(CoreError error, string message, System.Exception innerException)
            : base(error, message, innerException) { }

        internal override int FfiId => 44;
    }
}
