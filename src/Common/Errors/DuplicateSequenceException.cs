/*
 * Exception type for a duplicate sequence number that reaches the broker. It derives from
 * ApiException, and its constructors pass their arguments straight through to the base.
 */
using System;
using Confluent.Kafka.Internal;

namespace Confluent.Kafka.Common.Errors
{
    /// <summary>
    /// The broker received a duplicate sequence number.
    /// </summary>
    public class DuplicateSequenceException : ApiException
    {
        public DuplicateSequenceException(string message) : base(message) { }
        public DuplicateSequenceException(string message, Exception innerException) : base(message, innerException) { }
        internal DuplicateSequenceException(CoreError error, string message, Exception innerException) : base(error, message, innerException) { }

        /// <summary>
        /// Constant per class, the same for every instance.
        /// </summary>
        internal override int FfiId => 46;
    }
}
