/*
 * Exception type for an election that has no eligible leader. It derives from ApiException, so an
 * ApiException handler catches it, and each constructor only forwards its arguments.
 */
using System;
using Confluent.Kafka.Internal;

namespace Confluent.Kafka.Common.Errors
{
    /// <summary>
    /// No eligible leader is available for the election.
    /// </summary>
    public class EligibleLeadersNotAvailableException : ApiException
    {
        public EligibleLeadersNotAvailableException(string message) : base(message) { }
        public EligibleLeadersNotAvailableException(string message, Exception innerException) : base(message, innerException) { }
        internal EligibleLeadersNotAvailableException(CoreError error, string message, Exception innerException) : base(error, message, innerException) { }

        /// <summary>
        /// Same constant for every instance of this class.
        /// </summary>
        internal override int FfiId => 83;
    }
}
