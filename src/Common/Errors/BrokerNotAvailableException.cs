/*
 * Exception type for a broker that is not available. It derives from ApiException, and each of its
 * constructors only forwards message, cause or core error.
 */
using System;
using Confluent.Kafka.Internal;

namespace Confluent.Kafka.Common.Errors
{
    /// <summary>
    /// The broker is not available.
    /// </summary>
    public class BrokerNotAvailableException : ApiException
    {
        public BrokerNotAvailableException(string message) : base(message) { }
        public BrokerNotAvailableException(string message, Exception innerException) : base(message, innerException) { }
        internal BrokerNotAvailableException(CoreError error, string message, Exception innerException) : base(error, message, innerException) { }

        /// <summary>
        /// Fixed constant, independent of message and cause.
        /// </summary>
        internal override int FfiId => 8;
    }
}
