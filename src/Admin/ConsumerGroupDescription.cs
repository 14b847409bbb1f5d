using System.Collections.Generic;
using Confluent.Kafka.Common;
using Confluent.Kafka.Common.Acl;

namespace Confluent.Kafka.Admin
{
    /// <summary>
    /// A described consumer group.
    /// </summary>
    public sealed class ConsumerGroupDescription
    {
        private readonly string _groupId;
        private readonly bool _isSimpleConsumerGroup;
        private readonly IReadOnlyCollection<MemberDescription> _members;
        private readonly string? _partitionAssignor;
        private readonly GroupType _type;
        private readonly GroupState _groupState;
        private readonly Node _coordinator;
        private readonly IReadOnlyCollection<AclOperation>? _authorizedOperations;
        private readonly int? _groupEpoch;
        private readonly int? _targetAssignmentEpoch;

        /// <summary>
        /// Creates a description.
        /// </summary>
        /// <param name="groupId">The group id.</param>
        /// <param name="isSimpleConsumerGroup">Whether the group is a simple consumer group (no members, only committed offsets).</param>
        /// <param name="members">The members.</param>
        /// <param name="partitionAssignor">The partition assignor, or null.</param>
        /// <param name="type">The group type.</param>
        /// <param name="groupState">The group state.</param>
        /// <param name="coordinator">The group coordinator.</param>
        /// <param name="authorizedOperations">The authorized operations, or null when not requested.</param>
        /// <param name="groupEpoch">The group epoch, or null when not reported.</param>
        /// <param name="targetAssignmentEpoch">The target assignment epoch, or null when not reported.</param>
        public ConsumerGroupDescription(string groupId, bool isSimpleConsumerGroup, IReadOnlyCollection<MemberDescription> members,
            string? partitionAssignor, GroupType type, GroupState groupState, Node coordinator,
            IReadOnlyCollection<AclOperation>? authorizedOperations, int? groupEpoch, int? targetAssignmentEpoch)
        {
            _groupId = groupId;
            _isSimpleConsumerGroup = isSimpleConsumerGroup;
            _members = members;
            _partitionAssignor = partitionAssignor;
            _type = type;
            _groupState = groupState;
            _coordinator = coordinator;
            _authorizedOperations = authorizedOperations;
            _groupEpoch = groupEpoch;
            _targetAssignmentEpoch = targetAssignmentEpoch;
        }

        /// <summary>
        /// Returns the group id.
        /// </summary>
        public string GroupId() => _groupId;

        /// <summary>
        /// Returns whether the group is a simple consumer group.
        /// </summary>
        public bool IsSimpleConsumerGroup() => _isSimpleConsumerGroup;

        /// <summary>
        /// Returns the members.
        /// </summary>
        public IReadOnlyCollection<MemberDescription> Members() => _members;

        /// <summary>
        /// Returns the partition assignor, or null.
        /// </summary>
        public string? PartitionAssignor() => _partitionAssignor;

        /// <summary>
        /// Returns the group type.
        /// </summary>
        public GroupType Type() => _type;

        /// <summary>
        /// Returns the group state.
        /// </summary>
        public GroupState GroupState() => _groupState;

        /// <summary>
        /// Returns the group coordinator.
        /// </summary>
        public Node Coordinator() => _coordinator;

        /// <summary>
        /// Returns the authorized operations, or null when they were not requested.
        /// </summary>
        public IReadOnlyCollection<AclOperation>? AuthorizedOperations() => _authorizedOperations;

        /// <summary>
        /// Returns the group epoch, or null when not reported.
        /// </summary>
        public int? GroupEpoch() => _groupEpoch;

        /// <summary>
        /// Returns the target assignment epoch, or null when not reported.
        /// </summary>
        public int? TargetAssignmentEpoch() => _targetAssignmentEpoch;
    }
}
