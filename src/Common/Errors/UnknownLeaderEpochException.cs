/*
 * Retriable exception for an unknown leader epoch, with a message constructor and a
 * message-plus-cause constructor.
 */
using System;
using Confluent.Kafka.Internal;

namespace Confluent.Kafka.Common.Errors
{
    public class UnknownLeaderEpochException : RetriableException {
        public UnknownLeaderEpochException(string message) : base(message) { }
        public UnknownLeaderEpochException(string message, Exception innerException) : base(message, innerException) { }
        internal UnknownLeaderEpochException(CoreError error, string message, Exception innerException) : base(error, message, innerException) {}

        /// <summary>
        /// Fixed FfiId 75.
        /// </summary>
        internal override int FfiId { get { return 75; } }
    }
}
