/*
 * Concrete InvalidMetadataException subtype whose public constructors reach the protected base
 * constructors; it adds an internal CoreError constructor and a constant FfiId.
 */
using Confluent.Kafka.Internal;

namespace Confluent.Kafka.Common.Errors
{
    public class PreferredLeaderNotAvailableException : InvalidMetadataException
    {
        public PreferredLeaderNotAvailableException(string message) : base(message) { }

        public PreferredLeaderNotAvailableException(string message, System.Exception innerException) : base(message, innerException) { }

        /// <summary>
        /// Hidden from public callers; forwards all three arguments.
        /// </summary>
        internal PreferredLeaderNotAvailableException(CoreError error, string message, System.Exception innerException)
            : base(error, message, innerException) { }

        internal override int FfiId => 80;
    }
}
