using System.Collections.Generic;
using Confluent.Kafka.Common;

namespace Confluent.Kafka.Consumer
{
    /// <summary>
    ///     Post-revoke and post-assignment rebalance event handler. The methods run on the thread that polls
    ///     the consumer, and the poll does not return until they have returned.
    /// </summary>
    /// <remarks>
    ///     IConsumerRebalanceListener.cs holds the asynchronous pair; this file holds the synchronous listener.
    /// </remarks>
    public interface IConsumerRebalanceListener
    {
        /// <summary>
        ///     Called when the consumer is rebalancing and the assignment it had has been revoked.
        /// </summary>
        /// <param name="partitions">
        ///     Partitions in which the assignment is revoked
        /// </param>
        void OnPartitionsRevoked(IReadOnlyCollection<TopicPartition> partitions);

        /// <summary>
        ///     Called when there is a new partition assignment for the consumer.
        /// </summary>
        /// <param name="partitions">
        ///     New partition assignment
        /// </param>
        void OnPartitionsAssigned(IReadOnlyCollection<TopicPartition> partitions);
    }
}
