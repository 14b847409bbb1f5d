/*
 * InvalidConfigurationException subtype for an unsupported version, with a message-plus-cause
 * constructor and a message-only constructor.
 */
using System;
using Confluent.Kafka.Internal;

namespace Confluent.Kafka.Common.Errors
{
    public class UnsupportedVersionException : InvalidConfigurationException {
        public UnsupportedVersionException(string message, Exception innerException) : base(message, innerException) { }
        public UnsupportedVersionException(string message) : base(message) { }
        internal UnsupportedVersionException(CoreError error, string message, Exception innerException) : base(error, message, innerException) {}

        /// <summary>
        /// Fixed FfiId 35.
        /// </summary>
        internal override int FfiId { get { return 35; } }
    }
}
