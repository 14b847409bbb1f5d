/*
 * Retriable exception for timeouts, with all four public constructor shapes.
 */
using System;
using Confluent.Kafka.Internal;

namespace Confluent.Kafka.Common.Errors
{
    /// <summary>
    /// Its simple name matches System.TimeoutException, so code that imports both namespaces must
    /// qualify which one it means.
    /// </summary>
    public class TimeoutException : RetriableException {
        public TimeoutException() : base() { }
        public TimeoutException(string message, Exception innerException) : base(message, innerException) { }
        public TimeoutException(string message) : base(message) { }
        public TimeoutException(Exception innerException) : base(innerException) { }
        internal TimeoutException(CoreError error, string message, Exception innerException) : base(error, message, innerException) {}

        /// <summary>
        /// Fixed FfiId 7.
        /// </summary>
        internal override int FfiId { get { return 7; } }
    }
}
