/*
 * Exception type for a leader election that was not needed. It derives from ApiException, and its
 * three constructors only forward to the base.
 */
using System;
using Confluent.Kafka.Internal;

namespace Confluent.Kafka.Common.Errors
{
    /// <summary>
    /// The leader election was not needed.
    /// </summary>
    public class ElectionNotNeededException : ApiException
    {
        public ElectionNotNeededException(string message) : base(message) { }
        public ElectionNotNeededException(string message, Exception innerException) : base(message, innerException) { }
        internal ElectionNotNeededException(CoreError error, string message, Exception innerException) : base(error, message, innerException) { }

        /// <summary>
        /// Fixed value, independent of the instance.
        /// </summary>
        internal override int FfiId => 84;
    }
}
