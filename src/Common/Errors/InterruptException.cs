/*
 * Derives directly from KafkaException rather than ApiException; each constructor forwards to the
 * base, and the type reports a negative constant FfiId.
 */
using Confluent.Kafka.Internal;

namespace Confluent.Kafka.Common.Errors
{
    public class InterruptException : KafkaException
    {
        public InterruptException(System.Exception innerException) : base(innerException) { }

        public InterruptException(string message, System.Exception innerException) : base(message, innerException) { }

        /// <summary>
        /// Passes an explicit null cause to the two-argument base constructor.
        /// </summary>
        public InterruptException(string message) : base(message, null) { }

        internal InterruptException(CoreError error, string message, System.Exception innerException)
            : base(error, message, innerException) { }

        internal override int FfiId => -12;
    }
}
