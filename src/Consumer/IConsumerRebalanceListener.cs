using Confluent.Kafka.Common;
using System.Collections.Generic;
using System.Threading.Tasks;


namespace Confluent.Kafka.Consumer
{
    /// <summary>
    ///     Post-revoke and post-assignment rebalance event handler for use
    ///     with ConsumerBuilder with an async deserializer.
    /// </summary>
    /// <remarks>
    ///     Since this is an asynchronous event handler, Consumer.Poll will not finish until it is done processing.
    /// </remarks>
    public interface IAsyncConsumerRebalanceListener
    {
        /// <summary>
        ///     This event handler is triggered when the consumer is in the process of rebalancing and the assignment
        ///     that it had has been revoked. Use this event handler to manage offset commits if auto-commit is 
        ///     used - if manual commits are used, then this event handler is not necessary since it is triggered
        ///     immediately before partition assignment has been revoked at a point you can commit offsets.
        /// </summary>
        /// <param name="partitions">
        ///     Partitions in which the assignment is revoked
        /// </param>
        Task OnPartitionsRevoked(IReadOnlyCollection<TopicPartition> partitions);

        /// <summary>
        ///     This event handler is triggered when there is a new partition assignment for the consumer. 
        ///     Note: this is only triggered when the assignment has changed.
        /// </summary>
        /// <param name="partitions">
        ///     New partition assignment
        /// </param>
        Task OnPartitionsAssigned(IReadOnlyCollection<TopicPartition> partitions);
    }

    /// <summary>
    ///     Post-revoke and post-assignment rebalance event handler for use
    ///     with the client using the new Consumer Group protocol (KIP-848).
    ///     The implementation can choose to handle lost partitions on its own.
    /// </summary>
    public interface IAsyncConsumerRebalanceListenerWithPartitionsLost : IAsyncConsumerRebalanceListener
    {
        /// <summary>
        ///     Called with the new consumer group protocol (KIP-848) if the caller is no
        ///     longer part of the consumer group.
        /// </summary>
        /// <param name="partitions">
        ///     Lost partitions.
        /// </param>
        Task OnPartitionsLost(IReadOnlyCollection<TopicPartition> partitions);
    }
}
