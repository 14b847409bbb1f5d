/*
 * Retriable exception for a share session that was not found; its only public constructor takes a
 * message.
 */
using System;
using Confluent.Kafka.Internal;

namespace Confluent.Kafka.Common.Errors
{
    public class ShareSessionNotFoundException : RetriableException {
        public ShareSessionNotFoundException(string message) : base(message) { }
        internal ShareSessionNotFoundException(CoreError error, string message, Exception innerException) : base(error, message, innerException) {}

        /// <summary>
        /// Fixed FfiId 122.
        /// </summary>
        internal override int FfiId { get { return 122; } }
    }
}
