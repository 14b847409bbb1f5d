/*
 * Exception type for delegation tokens being disabled on the cluster. It derives from
 * ApiException, and its three constructors pass their arguments straight to the base.
 */
using System;
using Confluent.Kafka.Internal;

namespace Confluent.Kafka.Common.Errors
{
    /// <summary>
    /// Delegation tokens are disabled on the cluster.
    /// </summary>
    public class DelegationTokenDisabledException : ApiException
    {
        public DelegationTokenDisabledException(string message) : base(message) { }
        public DelegationTokenDisabledException(string message, Exception innerException) : base(message, innerException) { }
        internal DelegationTokenDisabledException(CoreError error, string message, Exception innerException) : base(error, message, innerException) { }

        /// <summary>
        /// Fixed value for every instance, whatever the message.
        /// </summary>
        internal override int FfiId => 61;
    }
}
