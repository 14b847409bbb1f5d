/*
 * Exception for an unknown topic or partition, with all four public constructor shapes.
 */
using System;
using Confluent.Kafka.Internal;

namespace Confluent.Kafka.Common.Errors
{
    /// <summary>
    /// Derives from InvalidMetadataException, like ReplicaNotAvailableException and
    /// UnknownTopicIdException, so a handler for that base catches all three.
    /// </summary>
    public class UnknownTopicOrPartitionException : InvalidMetadataException {
        public UnknownTopicOrPartitionException() : base() { }
        public UnknownTopicOrPartitionException(string message) : base(message) { }
        public UnknownTopicOrPartitionException(Exception innerException) : base(innerException) { }
        public UnknownTopicOrPartitionException(string message, Exception innerException) : base(message, innerException) { }
        internal UnknownTopicOrPartitionException(CoreError error, string message, Exception innerException) : base(error, message, innerException) {}

        /// <summary>
        /// Fixed FfiId 3.
        /// </summary>
        internal override int FfiId { get { return 3; } }
    }
}
