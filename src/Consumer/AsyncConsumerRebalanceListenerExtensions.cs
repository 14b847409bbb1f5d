using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Confluent.Kafka.Common;

namespace Confluent.Kafka.Consumer
{
    /// <summary>
    /// Extensions of <see cref="IAsyncConsumerRebalanceListener"/> for partitions
    /// that were assigned to the consumer and have been lost.
    /// </summary>
    public static class AsyncConsumerRebalanceListenerExtensions
    {
        /// <summary>
        /// Invokes the lost callback if the listener implements
        /// <see cref="IAsyncConsumerRebalanceListenerWithPartitionsLost"/>,
        /// otherwise the revoked callback.
        /// </summary>
        public static Task OnPartitionsLost(
            this IAsyncConsumerRebalanceListener listener,
            IReadOnlyCollection<TopicPartition> partitions)
        {
            if (listener == null)
            {
                throw new ArgumentNullException(nameof(listener));
            }
            // A listener without lost support gets OnPartitionsRevoked for lost partitions too.
            // The chosen callback's task is returned without being awaited, and partitions are
            // passed on unchecked.
            return listener is IAsyncConsumerRebalanceListenerWithPartitionsLost withLost
                ? withLost.OnPartitionsLost(partitions)
                : listener.OnPartitionsRevoked(partitions);
        }
    }
}
