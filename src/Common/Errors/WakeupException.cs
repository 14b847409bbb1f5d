/*
 * KafkaException whose only public constructor is parameterless, so outside code cannot attach a
 * message or cause.
 */
using System;
using Confluent.Kafka.Internal;

namespace Confluent.Kafka.Common.Errors
{
    public class WakeupException : KafkaException {
        public WakeupException() : base() { }
        internal WakeupException(CoreError error, string message, Exception innerException) : base(error, message, innerException) {}

        /// <summary>
        /// Fixed FfiId -18.
        /// </summary>
        internal override int FfiId { get { return -18; } }
    }
}
