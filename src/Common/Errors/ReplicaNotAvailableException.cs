/*
 * Exception for an unavailable replica, derived from InvalidMetadataException so that handlers for
 * that base catch it too.
 */
using System;
using Confluent.Kafka.Internal;

namespace Confluent.Kafka.Common.Errors
{
    public class ReplicaNotAvailableException : InvalidMetadataException {
        public ReplicaNotAvailableException(string message) : base(message) { }
        public ReplicaNotAvailableException(string message, Exception innerException) : base(message, innerException) { }
        public ReplicaNotAvailableException(Exception innerException) : base(innerException) { }
        internal ReplicaNotAvailableException(CoreError error, string message, Exception innerException) : base(error, message, innerException) {}

        /// <summary>
        /// Fixed FfiId 9. There is no parameterless constructor, so each public path takes a
        /// message, a cause, or both.
        /// </summary>
        internal override int FfiId { get { return 9; } }
    }
}
