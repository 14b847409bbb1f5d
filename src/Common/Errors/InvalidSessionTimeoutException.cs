/*
 * ApiException subtype that forwards message, message-with-cause and CoreError constructors to the
 * base and reports a constant FfiId.
 */
using Confluent.Kafka.Internal;

namespace Confluent.Kafka.Common.Errors
{
    public class InvalidSessionTimeoutException : ApiException
    {
        public InvalidSessionTimeoutException(string message, System.Exception innerException) : base(message, innerException) { }

        public InvalidSessionTimeoutException(string message) : base(message) { }

        /// <summary>
        /// Not visible to public callers; passes the CoreError on to the base.
        /// </summary>
        internal InvalidSessionTimeoutException(CoreError error, string message, System.Exception innerException)
            : base(error, message, innerException) { }

        internal override int FfiId => 26;
    }
}
