/*
 * ApiException subtype whose message, message-with-cause and internal CoreError constructors
 * forward directly to the base; FfiId returns a constant.
 */
using Confluent.Kafka.Internal;

namespace Confluent.Kafka.Common.Errors
{
    public class ReassignmentInProgressException : ApiException
    {
        public ReassignmentInProgressException(string message) : base(message) { }

        public ReassignmentInProgressException(string message, System.Exception innerException) : base(message, innerException) { }

        /// <summary>
        /// Internal overload, so public callers see only the other two.
        /// </summary>
        internal ReassignmentInProgressException(CoreError error, string message, System.Exception innerException)
            : base(error, message, innerException) { }

        internal override int FfiId => 60;
    }
}
