/*
 * ApiException subtype whose public message and message-with-cause constructors, and its internal
 * CoreError constructor, all forward to the base; FfiId is fixed.
 */
using Confluent.Kafka.Internal;

namespace Confluent.Kafka.Common.Errors
{
    public class InvalidCommitOffsetSizeException : ApiException
    {
        public InvalidCommitOffsetSizeException(string message, System.Exception innerException) : base(message, innerException) { }

        public InvalidCommitOffsetSizeException(string message) : base(message) { }

        /// <summary>
        /// CoreError overload for internal callers.
        /// </summary>
        internal InvalidCommitOffsetSizeException(CoreError error, string message, System.Exception innerException)
            : base(error, message, innerException) { }

        internal override int FfiId => 28;
    }
}
