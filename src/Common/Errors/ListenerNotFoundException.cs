/*
 * InvalidMetadataException subtype with message, message-with-cause and internal CoreError
 * constructors, all forwarding to the base, plus a constant FfiId.
 */
using Confluent.Kafka.Internal;

namespace Confluent.Kafka.Common.Errors
{
    public class ListenerNotFoundException : InvalidMetadataException
    {
        public ListenerNotFoundException(string message) : base(message) { }

        public ListenerNotFoundException(string message, System.Exception innerException) : base(message, innerException) { }

        internal ListenerNotFoundException(CoreError error, string message, System.Exception innerException)
            : base(error, message, innerException) { }

        /// <summary>
        /// Identical for every instance.
        /// </summary>
        internal override int FfiId => 72;
    }
}
