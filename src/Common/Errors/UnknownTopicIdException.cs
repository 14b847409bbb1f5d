/*
 * InvalidMetadataException subtype for an unknown topic id; its only public constructor takes a
 * message.
 */
using System;
using Confluent.Kafka.Internal;

namespace Confluent.Kafka.Common.Errors
{
    public class UnknownTopicIdException : InvalidMetadataException {
        public UnknownTopicIdException(string message) : base(message) { }
        internal UnknownTopicIdException(CoreError error, string message, Exception innerException) : base(error, message, innerException) {}

        /// <summary>
        /// Fixed FfiId 100.
        /// </summary>
        internal override int FfiId { get { return 100; } }
    }
}
