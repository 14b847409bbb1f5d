/*
 * Exception for an operation unsupported by the message format, with a message constructor and a
 * message-plus-cause constructor.
 */
using System;
using Confluent.Kafka.Internal;

namespace Confluent.Kafka.Common.Errors
{
    /// <summary>
    /// Derives from InvalidConfigurationException, so handlers for that base catch it.
    /// </summary>
    public class UnsupportedForMessageFormatException : InvalidConfigurationException {
        public UnsupportedForMessageFormatException(string message) : base(message) { }
        public UnsupportedForMessageFormatException(string message, Exception innerException) : base(message, innerException) { }
        internal UnsupportedForMessageFormatException(CoreError error, string message, Exception innerException) : base(error, message, innerException) {}

        /// <summary>
        /// Fixed FfiId 43.
        /// </summary>
        internal override int FfiId { get { return 43; } }
    }
}
