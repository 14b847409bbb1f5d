/*
 * Retriable exception for a reached share session limit; its only public constructor takes a
 * message.
 */
using System;
using Confluent.Kafka.Internal;

namespace Confluent.Kafka.Common.Errors
{
    public class ShareSessionLimitReachedException : RetriableException {
        public ShareSessionLimitReachedException(string message) : base(message) { }
        internal ShareSessionLimitReachedException(CoreError error, string message, Exception innerException) : base(error, message, innerException) {}

        /// <summary>
        /// Fixed FfiId 133.
        /// </summary>
        internal override int FfiId { get { return 133; } }
    }
}
