/*
 * ApiException for a batch failed because its transaction was aborted.
 */
using System;
using Confluent.Kafka.Internal;

namespace Confluent.Kafka.Common.Errors
{
    public class TransactionAbortedException : ApiException {
        public TransactionAbortedException(string message, Exception innerException) : base(message, innerException) { }
        public TransactionAbortedException(string message) : base(message) { }
        /// <summary>
        /// The parameterless form supplies a fixed message instead of leaving the message empty.
        /// </summary>
        public TransactionAbortedException() : base("Failing batch since transaction was aborted") { }
        internal TransactionAbortedException(CoreError error, string message, Exception innerException) : base(error, message, innerException) { }

        /// <summary>
        /// Fixed FfiId -17.
        /// </summary>
        internal override int FfiId { get { return -17; } }
    }
}
