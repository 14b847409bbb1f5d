/*
 * ApiException raised when a streams topology description update fails; its only public
 * constructor takes a message.
 */
using System;
using Confluent.Kafka.Internal;

namespace Confluent.Kafka.Common.Errors
{
    public class StreamsTopologyDescriptionUpdateFailedException : ApiException {
        public StreamsTopologyDescriptionUpdateFailedException(string message) : base(message) { }
        internal StreamsTopologyDescriptionUpdateFailedException(CoreError error, string message, Exception innerException) : base(error, message, innerException) {}

        /// <summary>
        /// Fixed FfiId 135.
        /// </summary>
        internal override int FfiId { get { return 135; } }
    }
}
