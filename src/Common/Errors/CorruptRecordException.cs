/*
 * Exception type for a record that failed its integrity check. It derives from RetriableException,
 * so retriable-failure handlers catch it, and its constructors only forward.
 */
using System;
using Confluent.Kafka.Internal;

namespace Confluent.Kafka.Common.Errors
{
    /// <summary>
    /// A record failed its integrity check.
    /// </summary>
    public class CorruptRecordException : RetriableException
    {
        public CorruptRecordException(string message) : base(message) { }
        public CorruptRecordException(string message, Exception innerException) : base(message, innerException) { }
        internal CorruptRecordException(CoreError error, string message, Exception innerException) : base(error, message, innerException) { }

        /// <summary>
        /// Constant per class; not read from the instance.
        /// </summary>
        internal override int FfiId => 2;
    }
}
