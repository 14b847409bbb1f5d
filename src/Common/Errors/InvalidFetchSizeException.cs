/*
 * ApiException subtype with message, message-with-cause and internal CoreError constructors, each
 * passed straight to the base, and a constant FfiId.
 */
using Confluent.Kafka.Internal;

namespace Confluent.Kafka.Common.Errors
{
    public class InvalidFetchSizeException : ApiException
    {
        public InvalidFetchSizeException(string message) : base(message) { }

        public InvalidFetchSizeException(string message, System.Exception innerException) : base(message, innerException) { }

        internal InvalidFetchSizeException(CoreError error, string message, System.Exception innerException)
            : base(error, message, innerException) { }

        /// <summary>
        /// Constant for every instance.
        /// </summary>
        internal override int FfiId => 4;
    }
}
