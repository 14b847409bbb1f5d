/*
 * ApiException subtype whose three constructors hand their arguments straight to the base; FfiId
 * returns a value that is the same for every instance.
 */
using Confluent.Kafka.Internal;

namespace Confluent.Kafka.Common.Errors
{
    public class NoReassignmentInProgressException : ApiException
    {
        public NoReassignmentInProgressException(string message) : base(message) { }

        public NoReassignmentInProgressException(string message, System.Exception innerException) : base(message, innerException) { }

        /// <summary>
        /// Internal overload that also carries a CoreError.
        /// </summary>
        internal NoReassignmentInProgressException(CoreError error, string message, System.Exception innerException)
            : base(error, message, innerException) { }

        internal override int FfiId => 85;
    }
}
