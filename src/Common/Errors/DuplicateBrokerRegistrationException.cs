/*
 * Exception type for a broker id that is registered twice. It derives from ApiException, and each
 * constructor forwards message, cause and core error without change.
 */
using System;
using Confluent.Kafka.Internal;

namespace Confluent.Kafka.Common.Errors
{
    /// <summary>
    /// A broker with the same id is registered already.
    /// </summary>
    public class DuplicateBrokerRegistrationException : ApiException
    {
        public DuplicateBrokerRegistrationException(string message) : base(message) { }
        public DuplicateBrokerRegistrationException(string message, Exception innerException) : base(message, innerException) { }
        internal DuplicateBrokerRegistrationException(CoreError error, string message, Exception innerException) : base(error, message, innerException) { }

        /// <summary>
        /// Fixed value that never depends on message or cause.
        /// </summary>
        internal override int FfiId => 101;
    }
}
