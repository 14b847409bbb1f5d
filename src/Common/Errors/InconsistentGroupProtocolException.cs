/*
 * ApiException subtype whose constructors taking a message, a message and cause, or a CoreError
 * all forward to the base; FfiId is fixed.
 */
using Confluent.Kafka.Internal;

namespace Confluent.Kafka.Common.Errors
{
    public class InconsistentGroupProtocolException : ApiException
    {
        public InconsistentGroupProtocolException(string message, System.Exception innerException) : base(message, innerException) { }

        public InconsistentGroupProtocolException(string message) : base(message) { }

        /// <summary>
        /// Not public, so callers outside the assembly see only two overloads.
        /// </summary>
        internal InconsistentGroupProtocolException(CoreError error, string message, System.Exception innerException)
            : base(error, message, innerException) { }

        internal override int FfiId => 23;
    }
}
