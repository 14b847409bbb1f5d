/*
 * Concrete InvalidMetadataException subtype; its public constructors reach the protected base
 * ones, and FfiId returns a fixed value.
 */
using Confluent.Kafka.Internal;

namespace Confluent.Kafka.Common.Errors
{
    public class LeaderNotAvailableException : InvalidMetadataException
    {
        public LeaderNotAvailableException(string message) : base(message) { }

        public LeaderNotAvailableException(string message, System.Exception innerException) : base(message, innerException) { }

        /// <summary>
        /// Internal overload that also passes a CoreError.
        /// </summary>
        internal LeaderNotAvailableException(CoreError error, string message, System.Exception innerException)
            : base(error, message, innerException) { }

        internal override int FfiId => 5;
    }
}
