using System;
using Confluent.Kafka.Internal;

namespace Confluent.Kafka.Common.Errors
{
    /// <summary>
    /// Authentication with the cluster failed; the base of the SASL and SSL authentication errors.
    /// </summary>
    public class AuthenticationException : ApiException
    {
        public AuthenticationException(string message) : base(message) { }
        public AuthenticationException(string message, Exception innerException) : base(message, innerException) { }
        internal AuthenticationException(CoreError error, string message, Exception innerException) : base(error, message, innerException) { }

        internal override int FfiId => -7;
    }
}
