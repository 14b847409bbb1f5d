using System.Collections.Generic;
using Confluent.Kafka.Common;

namespace Confluent.Kafka.Admin
{
    /// <summary>
    /// Which committed offsets of one group to list: the given partitions, or all of the group's
    /// partitions when none are set.
    /// </summary>
    public sealed class ListConsumerGroupOffsetsSpec
    {
        private IReadOnlyCollection<TopicPartition>? _topicPartitions;

        /// <summary>
        /// Sets the partitions to list, or null for all of the group's partitions; returns this for
        /// chaining.
        /// </summary>
        public ListConsumerGroupOffsetsSpec TopicPartitions(IReadOnlyCollection<TopicPartition>? topicPartitions)
        {
            _topicPartitions = topicPartitions;
            return this;
        }

        /// <summary>
        /// Returns the partitions to list, or null for all of the group's partitions.
        /// </summary>
        public IReadOnlyCollection<TopicPartition>? TopicPartitions() => _topicPartitions;
    }
}
