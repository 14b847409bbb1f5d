using System;
using Confluent.Kafka.Internal;

namespace Confluent.Kafka.Common.Errors
{
    /// <summary>
    /// The client is not authorized for the delegation token operation.
    /// </summary>
    public class DelegationTokenAuthorizationException : AuthorizationException
    {
        public DelegationTokenAuthorizationException(string message) : base(message) { }
        internal DelegationTokenAuthorizationException(CoreError error, string message, Exception innerException) : base(error, message, innerException) { }

        internal override int FfiId => 65;
    }
}
