/*
 * Exception type for a principal that does not own a delegation token. It derives from
 * ApiException, and its three constructors hand their arguments unchanged to the base.
 */
using System;
using Confluent.Kafka.Internal;

namespace Confluent.Kafka.Common.Errors
{
    /// <summary>
    /// The principal does not own the delegation token.
    /// </summary>
    public class DelegationTokenOwnerMismatchException : ApiException
    {
        public DelegationTokenOwnerMismatchException(string message) : base(message) { }
        public DelegationTokenOwnerMismatchException(string message, Exception innerException) : base(message, innerException) { }
        internal DelegationTokenOwnerMismatchException(CoreError error, string message, Exception innerException) : base(error, message, innerException) { }

        /// <summary>
        /// Same constant for every instance of this class.
        /// </summary>
        internal override int FfiId => 63;
    }
}
