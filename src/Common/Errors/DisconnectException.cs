using System;
using Confluent.Kafka.Internal;

namespace Confluent.Kafka.Common.Errors
{
    /// <summary>
    /// The connection to a broker was closed before a response arrived.
    /// </summary>
    public class DisconnectException : RetriableException
    {
        public DisconnectException(string message) : base(message) { }
        public DisconnectException(string message, Exception innerException) : base(message, innerException) { }
        internal DisconnectException(CoreError error, string message, Exception innerException) : base(error, message, innerException) { }

        internal override int FfiId => -11;
    }
}
