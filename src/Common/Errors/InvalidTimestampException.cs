/*
 * ApiException subtype whose public and internal constructors forward directly to the base, adding
 * nothing but a constant FfiId.
 */
using Confluent.Kafka.Internal;

namespace Confluent.Kafka.Common.Errors
{
    public class InvalidTimestampException : ApiException
    {
        public InvalidTimestampException(string message) : base(message) { }

        public InvalidTimestampException(string message, System.Exception innerException) : base(message, innerException) { }

        /// <summary>
        /// Internal overload for passing a CoreError.
        /// </summary>
        internal InvalidTimestampException(CoreError error, string message, System.Exception innerException)
            : base(error, message, innerException) { }

        internal override int FfiId => 32;
    }
}
