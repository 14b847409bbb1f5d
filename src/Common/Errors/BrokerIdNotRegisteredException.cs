/*
 * Exception type for a broker id that is not registered. It derives from ApiException, so an
 * ApiException handler catches it, and its constructors only forward to the base.
 */
using System;
using Confluent.Kafka.Internal;

namespace Confluent.Kafka.Common.Errors
{
    /// <summary>
    /// The broker id is not registered.
    /// </summary>
    public class BrokerIdNotRegisteredException : ApiException
    {
        public BrokerIdNotRegisteredException(string message) : base(message) { }
        public BrokerIdNotRegisteredException(string message, Exception innerException) : base(message, innerException) { }
        internal BrokerIdNotRegisteredException(CoreError error, string message, Exception innerException) : base(error, message, innerException) { }

        /// <summary>
        /// Same value for every instance of this class.
        /// </summary>
        internal override int FfiId => 102;
    }
}
