/*
 * Concrete InvalidMetadataException subtype with parameterless, message, cause and
 * message-with-cause constructors, each forwarding to the base, and a fixed FfiId.
 */
using Confluent.Kafka.Internal;
using System;

namespace Confluent.Kafka.Common.Errors
{
    public class NetworkException : InvalidMetadataException
    {
        /// <summary>
        /// Leaves message and cause to the base's parameterless constructor.
        /// </summary>
        public NetworkException() { }

        public NetworkException(string message, Exception innerException) : base(message, innerException) { }

        public NetworkException(string message) : base(message) { }

        public NetworkException(Exception innerException) : base(innerException) { }

        internal NetworkException(CoreError error, string message, System.Exception innerException)
            : base(error, message, innerException) { }

        internal override int FfiId => 13;
    }
}
