/*
 * AuthenticationException subtype with message, message-plus-cause and internal CoreError
 * constructors, all passed straight to the base, and a fixed FfiId.
 */
using Confluent.Kafka.Internal;

namespace Confluent.Kafka.Common.Errors
{
    public class IllegalSaslStateException : AuthenticationException
    {
        public IllegalSaslStateException(string message) : base(message) { }

        public IllegalSaslStateException(string message, System.Exception innerException) : base(message, innerException) { }

        internal IllegalSaslStateException(CoreError error, string message, System.Exception innerException)
            : base(error, message, innerException) { }

        internal override int FfiId => 34;
    }
}
