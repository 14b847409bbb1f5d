/*
 * ApiException for an abortable transaction error, with a message-plus-cause constructor and a
 * message-only constructor.
 */
using System;
using Confluent.Kafka.Internal;

namespace Confluent.Kafka.Common.Errors
{
    public class TransactionAbortableException : ApiException {
        public TransactionAbortableException(string message, Exception innerException) : base(message, innerException) { }
        public TransactionAbortableException(string message) : base(message) { }
        internal TransactionAbortableException(CoreError error, string message, Exception innerException) : base(error, message, innerException) {}

        /// <summary>
        /// Fixed FfiId 120.
        /// </summary>
        internal override int FfiId { get { return 120; } }
    }
}
