/*
 * Concrete InvalidMetadataException subtype exposing the four common constructor shapes publicly,
 * forwarding each to a protected base constructor, and reporting a fixed FfiId.
 */
using Confluent.Kafka.Internal;
using System;

namespace Confluent.Kafka.Common.Errors
{
    public class NotLeaderOrFollowerException : InvalidMetadataException
    {
        /// <summary>
        /// Supplies no message or cause; the protected parameterless base constructor applies.
        /// </summary>
        public NotLeaderOrFollowerException() { }

        public NotLeaderOrFollowerException(string message) : base(message) { }

        public NotLeaderOrFollowerException(Exception innerException) : base(innerException) { }

        public NotLeaderOrFollowerException(string message, Exception innerException) : base(message, innerException) { }

        internal NotLeaderOrFollowerException(CoreError error, string message, System.Exception innerException)
            : base(error, message, innerException) { }

        internal override int FfiId => 6;
    }
}
