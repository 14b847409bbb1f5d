/*
 * Exception type for a coordinator that is still loading its state. It derives from
 * RetriableException, so a handler for retriable failures catches it, and its constructors only
 * forward.
 */
using System;
using Confluent.Kafka.Internal;

namespace Confluent.Kafka.Common.Errors
{
    /// <summary>
    /// The coordinator is still loading its state.
    /// </summary>
    public class CoordinatorLoadInProgressException : RetriableException
    {
        public CoordinatorLoadInProgressException(string message) : base(message) { }
        public CoordinatorLoadInProgressException(string message, Exception innerException) : base(message, innerException) { }
        internal CoordinatorLoadInProgressException(CoreError error, string message, Exception innerException) : base(error, message, innerException) { }

        /// <summary>
        /// Fixed value that never varies with message or cause.
        /// </summary>
        internal override int FfiId => 14;
    }
}
