/*
 * Exception type for a delegation token that cannot be found. It derives from ApiException, so an
 * ApiException handler catches it, and the constructors only forward to the base.
 */
using System;
using Confluent.Kafka.Internal;

namespace Confluent.Kafka.Common.Errors
{
    /// <summary>
    /// The delegation token was not found.
    /// </summary>
    public class DelegationTokenNotFoundException : ApiException
    {
        public DelegationTokenNotFoundException(string message) : base(message) { }
        public DelegationTokenNotFoundException(string message, Exception innerException) : base(message, innerException) { }
        internal DelegationTokenNotFoundException(CoreError error, string message, Exception innerException) : base(error, message, innerException) { }

        /// <summary>
        /// Fixed per-class value, independent of the constructor used.
        /// </summary>
        internal override int FfiId => 62;
    }
}
