/*
 * ApiException subtype whose message-with-cause, message and internal CoreError constructors all
 * forward to the base; FfiId returns a constant.
 */
using Confluent.Kafka.Internal;

namespace Confluent.Kafka.Common.Errors
{
    public class InvalidTxnTimeoutException : ApiException
    {
        public InvalidTxnTimeoutException(string message, System.Exception innerException) : base(message, innerException) { }

        public InvalidTxnTimeoutException(string message) : base(message) { }

        /// <summary>
        /// Only this overload accepts a CoreError.
        /// </summary>
        internal InvalidTxnTimeoutException(CoreError error, string message, System.Exception innerException)
            : base(error, message, innerException) { }

        internal override int FfiId => 50;
    }
}
