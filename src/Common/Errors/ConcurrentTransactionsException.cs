/*
 * Exception type for a producer whose earlier transaction is still completing. It derives from
 * RetriableException, so retriable-failure handlers catch it, and its constructors only forward to
 * the base.
 */
using System;
using Confluent.Kafka.Internal;

namespace Confluent.Kafka.Common.Errors
{
    /// <summary>
    /// Another transaction of the producer is still being completed.
    /// </summary>
    public class ConcurrentTransactionsException : RetriableException
    {
        public ConcurrentTransactionsException(string message) : base(message) { }
        public ConcurrentTransactionsException(string message, Exception innerException) : base(message, innerException) { }
        internal ConcurrentTransactionsException(CoreError error, string message, Exception innerException) : base(error, message, innerException) { }

        /// <summary>
        /// Returns the same constant for every instance.
        /// </summary>
        internal override int FfiId => 51;
    }
}
