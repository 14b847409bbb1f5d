/*
 * ApiException for a stale broker epoch, with a message constructor and a message-plus-cause
 * constructor.
 */
using System;
using Confluent.Kafka.Internal;

namespace Confluent.Kafka.Common.Errors
{
    public class StaleBrokerEpochException : ApiException {
        public StaleBrokerEpochException(string message) : base(message) { }
        public StaleBrokerEpochException(string message, Exception innerException) : base(message, innerException) { }
        internal StaleBrokerEpochException(CoreError error, string message, Exception innerException) : base(error, message, innerException) {}

        /// <summary>
        /// Fixed FfiId 77.
        /// </summary>
        internal override int FfiId { get { return 77; } }
    }
}
