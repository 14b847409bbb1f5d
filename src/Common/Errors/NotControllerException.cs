/*
 * RetriableException subtype with message, message-with-cause and internal CoreError constructors,
 * all forwarded to the base, and a constant FfiId.
 */
using Confluent.Kafka.Internal;

namespace Confluent.Kafka.Common.Errors
{
    public class NotControllerException : RetriableException
    {
        public NotControllerException(string message) : base(message) { }

        public NotControllerException(string message, System.Exception innerException) : base(message, innerException) { }

        /// <summary>
        /// Hidden from public callers.
        /// </summary>
        internal NotControllerException(CoreError error, string message, System.Exception innerException)
            : base(error, message, innerException) { }

        internal override int FfiId => 41;
    }
}
