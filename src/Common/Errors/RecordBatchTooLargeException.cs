/*
 * Exception for a record batch that is too large, with the usual four public constructor shapes.
 */
using System;
using Confluent.Kafka.Internal;

namespace Confluent.Kafka.Common.Errors
{
    /// <summary>
    /// Derives from InvalidConfigurationException rather than directly from ApiException, so
    /// handlers that catch that base also catch this.
    /// </summary>
    public class RecordBatchTooLargeException : InvalidConfigurationException {
        public RecordBatchTooLargeException() : base() { }
        public RecordBatchTooLargeException(string message, Exception innerException) : base(message, innerException) { }
        public RecordBatchTooLargeException(string message) : base(message) { }
        public RecordBatchTooLargeException(Exception innerException) : base(innerException) { }
        internal RecordBatchTooLargeException(CoreError error, string message, Exception innerException) : base(error, message, innerException) {}

        internal override int FfiId { get { return 18; } }
    }
}
