using System;
using Confluent.Kafka.Internal;

namespace Confluent.Kafka.Common.Errors
{
    /// <summary>
    /// The client is not authorized for an operation; the base of the topic, group and
    /// transactional-id authorization errors.
    /// </summary>
    public class AuthorizationException : ApiException
    {
        public AuthorizationException(string message) : base(message) { }
        internal AuthorizationException(CoreError error, string message, Exception innerException) : base(error, message, innerException) { }

        internal override int FfiId => -9;
    }
}
