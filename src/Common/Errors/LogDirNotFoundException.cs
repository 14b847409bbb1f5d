/*
 * ApiException subtype that accepts a message, a message and cause, a cause alone, or a CoreError,
 * forwarding each to the base; FfiId is fixed.
 */
using Confluent.Kafka.Internal;
using System;

namespace Confluent.Kafka.Common.Errors
{
    public class LogDirNotFoundException : ApiException
    {
        public LogDirNotFoundException(string message) : base(message) { }

        public LogDirNotFoundException(string message, Exception innerException) : base(message, innerException) { }

        /// <summary>
        /// Passes only the cause; no message is supplied here.
        /// </summary>
        public LogDirNotFoundException(Exception innerException) : base(innerException) { }

        internal LogDirNotFoundException(CoreError error, string message, System.Exception innerException)
            : base(error, message, innerException) { }

        internal override int FfiId => 57;
    }
}
