/*
 * Exception for a rejected configuration value, carrying either a free-form message or one
 * composed from the setting's name, its value and an optional reason.
 */
using System;
using Confluent.Kafka.Internal;

namespace Confluent.Kafka.Common.Config
{
    public class ConfigException : KafkaException {
        public ConfigException(string message) : base(message) { }
        public ConfigException(string name, object value) : this(name, value, null) { }
        /// <summary>
        /// Composes "Invalid value V for configuration N" and appends ": " plus the reason only
        /// when message is non-null, so an empty reason still adds the colon; the two-argument
        /// overload passes null and so gets no suffix.
        /// </summary>
        public ConfigException(string name, object value, string message) : base("Invalid value " + JavaText.ValueOf(value) + " for configuration " + JavaText.ValueOf(name) + (message == null ? "" : ": " + JavaText.ValueOf(message))) { }

        internal ConfigException(CoreError error, string message, Exception innerException) : base(error, message, innerException) {}

        internal override int FfiId { get { return -10; } }
    }
}
