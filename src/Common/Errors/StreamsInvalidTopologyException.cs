/*
 * ApiException for an invalid streams topology; its only public constructor takes a message.
 */
using System;
using Confluent.Kafka.Internal;

namespace Confluent.Kafka.Common.Errors
{
    public class StreamsInvalidTopologyException : ApiException {
        public StreamsInvalidTopologyException(string message) : base(message) { }
        internal StreamsInvalidTopologyException(CoreError error, string message, Exception innerException) : base(error, message, innerException) {}

        /// <summary>
        /// Fixed FfiId 130.
        /// </summary>
        internal override int FfiId { get { return 130; } }
    }
}
