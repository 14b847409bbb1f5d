using System.Collections.Generic;
using Confluent.Kafka.Common;

namespace Confluent.Kafka.Admin
{
    /// <summary>
    /// The partitions assigned to a group member.
    /// </summary>
    public sealed class MemberAssignment
    {
        private readonly IReadOnlyCollection<TopicPartition> _topicPartitions;

        /// <summary>
        /// Creates an assignment.
        /// </summary>
        public MemberAssignment(IReadOnlyCollection<TopicPartition> topicPartitions)
        {
            _topicPartitions = topicPartitions;
        }

        /// <summary>
        /// Returns the assigned partitions.
        /// </summary>
        public IReadOnlyCollection<TopicPartition> TopicPartitions() => _topicPartitions;
    }
}
