using System;
using Confluent.Kafka.Internal;

namespace Confluent.Kafka.Common.Errors
{
    /// <summary>
    /// An error the cluster reported for a request: the base of the protocol errors. Also thrown
    /// as itself for errors that have no more specific type.
    /// </summary>
    public class ApiException : KafkaException
    {
        public ApiException() : base() { }
        public ApiException(string message) : base(message) { }
        public ApiException(string message, Exception innerException) : base(message, innerException) { }
        public ApiException(Exception innerException) : base(innerException) { }
        internal ApiException(CoreError error, string message, Exception innerException) : base(error, message, innerException) { }

        internal override int FfiId => -6;
    }
}
