/*
 * ApiException raised when topic deletion is disabled, with a parameterless constructor and a
 * message constructor.
 */
using System;
using Confluent.Kafka.Internal;

namespace Confluent.Kafka.Common.Errors
{
    public class TopicDeletionDisabledException : ApiException {
        public TopicDeletionDisabledException() : base() { }
        public TopicDeletionDisabledException(string message) : base(message) { }
        internal TopicDeletionDisabledException(CoreError error, string message, Exception innerException) : base(error, message, innerException) {}

        /// <summary>
        /// Fixed FfiId 73.
        /// </summary>
        internal override int FfiId { get { return 73; } }
    }
}
