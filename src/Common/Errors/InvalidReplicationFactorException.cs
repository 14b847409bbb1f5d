/*
 * InvalidConfigurationException subtype whose constructors forward to that base; it overrides
 * FfiId again, so instances report 38 rather than the parent's 40.
 */
using Confluent.Kafka.Internal;

namespace Confluent.Kafka.Common.Errors
{
    public class InvalidReplicationFactorException : InvalidConfigurationException
    {
        public InvalidReplicationFactorException(string message) : base(message) { }

        public InvalidReplicationFactorException(string message, System.Exception innerException) : base(message, innerException) { }

        internal InvalidReplicationFactorException(CoreError error, string message, System.Exception innerException)
            : base(error, message, innerException) { }

        internal override int FfiId => 38;
    }
}
