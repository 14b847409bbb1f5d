/*
 * Derives from RefreshRetriableException directly rather than through InvalidMetadataException;
 * each constructor forwards to the base, and FfiId is fixed.
 */
using Confluent.Kafka.Internal;

namespace Confluent.Kafka.Common.Errors
{
    public class NotCoordinatorException : RefreshRetriableException
    {
        public NotCoordinatorException(string message) : base(message) { }

        public NotCoordinatorException(string message, System.Exception innerException) : base(message, innerException) { }

        /// <summary>
        /// Internal overload that carries a CoreError.
        /// </summary>
        internal NotCoordinatorException(CoreError error, string message, System.Exception innerException)
            : base(error, message, innerException) { }

        internal override int FfiId => 16;
    }
}
