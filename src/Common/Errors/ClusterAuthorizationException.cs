using System;
using Confluent.Kafka.Internal;

namespace Confluent.Kafka.Common.Errors
{
    /// <summary>
    /// The client is not authorized for a cluster-level operation.
    /// </summary>
    public class ClusterAuthorizationException : AuthorizationException
    {
        public ClusterAuthorizationException(string message) : base(message) { }
        internal ClusterAuthorizationException(CoreError error, string message, Exception innerException) : base(error, message, innerException) { }

        internal override int FfiId => 31;
    }
}
