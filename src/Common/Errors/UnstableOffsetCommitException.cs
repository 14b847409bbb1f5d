/*
 * Retriable exception for an unstable offset commit; its only public constructor takes a message.
 */
using System;
using Confluent.Kafka.Internal;

namespace Confluent.Kafka.Common.Errors
{
    public class UnstableOffsetCommitException : RetriableException {
        public UnstableOffsetCommitException(string message) : base(message) { }
        internal UnstableOffsetCommitException(CoreError error, string message, Exception innerException) : base(error, message, innerException) {}

        /// <summary>
        /// Fixed FfiId 88.
        /// </summary>
        internal override int FfiId { get { return 88; } }
    }
}
