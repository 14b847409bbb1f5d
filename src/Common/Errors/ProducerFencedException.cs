/*
 * ApplicationRecoverableException subtype with one public message constructor, an internal
 * CoreError constructor and a constant FfiId.
 */
using Confluent.Kafka.Internal;

namespace Confluent.Kafka.Common.Errors
{
    public class ProducerFencedException : ApplicationRecoverableException
    {
        public ProducerFencedException(string message) : base(message) { }

        internal ProducerFencedException(CoreError error, string message, System.Exception innerException)
            : base(error, message, innerException) { }

        /// <summary>
        /// Same value for every instance.
        /// </summary>
        internal override int FfiId => 90;
    }
}
