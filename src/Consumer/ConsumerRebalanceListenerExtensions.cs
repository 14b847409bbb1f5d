using System;
using System.Collections.Generic;
using Confluent.Kafka.Common;

namespace Confluent.Kafka.Consumer
{
    /// <summary>
    /// Extensions of <see cref="IConsumerRebalanceListener"/> for partitions
    /// that were assigned to the consumer and have been lost.
    /// </summary>
    public static class ConsumerRebalanceListenerExtensions
    {
        /// <summary>
        /// Invokes the lost callback if the listener implements
        /// <see cref="IConsumerRebalanceListenerWithPartitionsLost"/>, otherwise
        /// the revoked callback.
        /// </summary>
        public static void OnPartitionsLost(
            this IConsumerRebalanceListener listener,
            IReadOnlyCollection<TopicPartition> partitions)
        {
            if (listener == null)
            {
                throw new ArgumentNullException(nameof(listener));
            }
            // A listener without lost support gets OnPartitionsRevoked for lost partitions too.
            // Partitions are passed on unchecked.
            if (listener is IConsumerRebalanceListenerWithPartitionsLost withLost)
            {
                withLost.OnPartitionsLost(partitions);
            }
            else
            {
                listener.OnPartitionsRevoked(partitions);
            }
        }
    }
}
