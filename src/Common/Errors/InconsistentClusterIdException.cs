/*
 * ApiException subtype whose three constructors forward to the base unchanged; its only own member
 * is FfiId, which returns a constant.
 */
using Confluent.Kafka.Internal;

namespace Confluent.Kafka.Common.Errors
{
    public class InconsistentClusterIdException : ApiException
    {
        public InconsistentClusterIdException(string message) : base(message) { }

        public InconsistentClusterIdException(string message, System.Exception innerException) : base(message, innerException) { }

        /// <summary>
        /// Overload that carries a CoreError, hidden from public callers.
        /// </summary>
        internal InconsistentClusterIdException(CoreError error, string message, System.Exception innerException)
            : base(error, message, innerException) { }

        internal override int FfiId => 104;
    }
}
