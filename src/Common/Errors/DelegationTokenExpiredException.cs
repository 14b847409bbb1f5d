/*
 * Exception type for a delegation token that has expired. It derives from ApiException, and each
 * constructor forwards message, cause and core error unchanged.
 */
using System;
using Confluent.Kafka.Internal;

namespace Confluent.Kafka.Common.Errors
{
    /// <summary>
    /// The delegation token has expired.
    /// </summary>
    public class DelegationTokenExpiredException : ApiException
    {
        public DelegationTokenExpiredException(string message) : base(message) { }
        public DelegationTokenExpiredException(string message, Exception innerException) : base(message, innerException) { }
        internal DelegationTokenExpiredException(CoreError error, string message, Exception innerException) : base(error, message, innerException) { }

        /// <summary>
        /// Constant for all instances of this class.
        /// </summary>
        internal override int FfiId => 66;
    }
}
