/*
 * Non-sealed ApiException subtype with the full set of constructor shapes;
 * InvalidReplicationFactor, InvalidRequiredAcks and InvalidTopic derive from it and override its
 * FfiId.
 */
using Confluent.Kafka.Internal;

namespace Confluent.Kafka.Common.Errors
{
    public class InvalidConfigurationException : ApiException
    {
        public InvalidConfigurationException(string message, System.Exception innerException) : base(message, innerException) { }

        public InvalidConfigurationException(string message) : base(message) { }

        public InvalidConfigurationException(System.Exception innerException) : base(innerException) { }

        /// <summary>
        /// Leaves message and cause to the base's parameterless constructor.
        /// </summary>
        public InvalidConfigurationException() { }

        internal InvalidConfigurationException(CoreError error, string message, System.Exception innerException)
            : base(error, message, innerException) { }

        internal override int FfiId => 40;
    }
}
