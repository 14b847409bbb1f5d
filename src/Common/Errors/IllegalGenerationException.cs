/*
 * ApplicationRecoverableException subtype offering every common constructor shape, each forwarding
 * to the matching base overload, plus a constant FfiId.
 */
using Confluent.Kafka.Internal;

namespace Confluent.Kafka.Common.Errors
{
    public class IllegalGenerationException : ApplicationRecoverableException
    {
        /// <summary>
        /// Sets no message or inner exception here; the base's parameterless constructor decides
        /// both.
        /// </summary>
        public IllegalGenerationException() { }

        public IllegalGenerationException(string message, System.Exception innerException) : base(message, innerException) { }

        public IllegalGenerationException(string message) : base(message) { }

        public IllegalGenerationException(System.Exception innerException) : base(innerException) { }

        internal IllegalGenerationException(CoreError error, string message, System.Exception innerException)
            : base(error, message, innerException) { }

        internal override int FfiId => 22;
    }
}
