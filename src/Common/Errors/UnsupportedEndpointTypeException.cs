/*
 * ApiException for an unsupported endpoint type; its only public constructor takes a message.
 */
using System;
using Confluent.Kafka.Internal;

namespace Confluent.Kafka.Common.Errors
{
    public class UnsupportedEndpointTypeException : ApiException {
        public UnsupportedEndpointTypeException(string message) : base(message) { }
        internal UnsupportedEndpointTypeException(CoreError error, string message, Exception innerException) : base(error, message, innerException) {}

        /// <summary>
        /// Fixed FfiId 115.
        /// </summary>
        internal override int FfiId { get { return 115; } }
    }
}
