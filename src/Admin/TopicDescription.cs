using System.Collections.Generic;
using Confluent.Kafka.Common;
using Confluent.Kafka.Common.Acl;

namespace Confluent.Kafka.Admin
{
    /// <summary>
    /// A described topic: its name, id, whether it is internal, its partitions and, when
    /// requested, the operations the caller may perform on it.
    /// </summary>
    public sealed class TopicDescription
    {
        private readonly string _name;
        private readonly bool _isInternal;
        private readonly IReadOnlyList<TopicPartitionInfo> _partitions;
        private readonly IReadOnlyCollection<AclOperation>? _authorizedOperations;
        private readonly Uuid _topicId;

        /// <summary>
        /// Creates a description.
        /// </summary>
        /// <param name="name">The topic name.</param>
        /// <param name="isInternal">Whether the topic is internal.</param>
        /// <param name="partitions">The partitions, in partition order.</param>
        /// <param name="authorizedOperations">The authorized operations, or null when not requested.</param>
        /// <param name="topicId">The topic id.</param>
        public TopicDescription(string name, bool isInternal, IReadOnlyList<TopicPartitionInfo> partitions,
            IReadOnlyCollection<AclOperation>? authorizedOperations, Uuid topicId)
        {
            _name = name;
            _isInternal = isInternal;
            _partitions = partitions;
            _authorizedOperations = authorizedOperations;
            _topicId = topicId;
        }

        /// <summary>
        /// Returns the topic name.
        /// </summary>
        public string Name() => _name;

        /// <summary>
        /// Returns whether the topic is internal.
        /// </summary>
        public bool IsInternal() => _isInternal;

        /// <summary>
        /// Returns the partitions, in partition order.
        /// </summary>
        public IReadOnlyList<TopicPartitionInfo> Partitions() => _partitions;

        /// <summary>
        /// Returns the authorized operations, or null when they were not requested.
        /// </summary>
        public IReadOnlyCollection<AclOperation>? AuthorizedOperations() => _authorizedOperations;

        /// <summary>
        /// Returns the topic id.
        /// </summary>
        public Uuid TopicId() => _topicId;
    }
}
