/*
 * Exception type for a coordinator that is not available. It derives from RetriableException, and
 * each constructor hands message, cause and core error to the base unchanged.
 */
using System;
using Confluent.Kafka.Internal;

namespace Confluent.Kafka.Common.Errors
{
    /// <summary>
    /// The coordinator is not available.
    /// </summary>
    public class CoordinatorNotAvailableException : RetriableException
    {
        public CoordinatorNotAvailableException(string message) : base(message) { }
        public CoordinatorNotAvailableException(string message, Exception innerException) : base(message, innerException) { }
        internal CoordinatorNotAvailableException(CoreError error, string message, Exception innerException) : base(error, message, innerException) { }

        /// <summary>
        /// Same constant for every instance of this class.
        /// </summary>
        internal override int FfiId => 15;
    }
}
