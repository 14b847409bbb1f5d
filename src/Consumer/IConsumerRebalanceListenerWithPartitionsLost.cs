using System.Collections.Generic;
using Confluent.Kafka.Common;

namespace Confluent.Kafka.Consumer
{
    /// <summary>
    ///     A rebalance listener that handles lost partitions on its own, instead of having them passed to
    ///     <see cref="IConsumerRebalanceListener.OnPartitionsRevoked"/>.
    /// </summary>
    public interface IConsumerRebalanceListenerWithPartitionsLost : IConsumerRebalanceListener
    {
        /// <summary>
        ///     Called when partitions that were assigned to the consumer have been lost, that is when they may
        ///     already be owned by another member of the group.
        /// </summary>
        /// <param name="partitions">
        ///     Lost partitions.
        /// </param>
        void OnPartitionsLost(IReadOnlyCollection<TopicPartition> partitions);
    }
}
