/*
 * InvalidConfigurationException subtype with a message constructor and an internal CoreError
 * constructor; its FfiId override replaces the parent's value with 21.
 */
using Confluent.Kafka.Internal;

namespace Confluent.Kafka.Common.Errors
{
    public class InvalidRequiredAcksException : InvalidConfigurationException
    {
        public InvalidRequiredAcksException(string message) : base(message) { }

        internal InvalidRequiredAcksException(CoreError error, string message, System.Exception innerException)
            : base(error, message, innerException) { }

        internal override int FfiId => 21;
    }
}
