using System;
using System.Collections.Generic;
using Confluent.Kafka.Common;
using Confluent.Kafka.Internal;

namespace Confluent.Kafka.Consumer
{
    /// <summary>
    /// Signal that some partitions have invalid offsets, i.e. the consumer position was
    /// not set and there is no offset reset policy.
    /// </summary>
    public abstract class InvalidOffsetException : KafkaException
    {
        /// <summary>
        /// Gets the partitions with the invalid offsets.
        /// </summary>
        public abstract IReadOnlyCollection<TopicPartition> Partitions();

        /// <summary>
        /// For subclasses carrying only a message. Each subclass decides what Partitions() returns.
        /// </summary>
        protected InvalidOffsetException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Carries a CoreError and inner exception. Being internal, it is callable only within this
        /// assembly.
        /// </summary>
        internal InvalidOffsetException(CoreError error, string message, Exception innerException)
            : base(error, message, innerException)
        {
        }
    }
}
