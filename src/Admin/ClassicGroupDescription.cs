using System.Collections.Generic;
using Confluent.Kafka.Common;
using Confluent.Kafka.Common.Acl;

namespace Confluent.Kafka.Admin
{
    /// <summary>
    /// A described classic group.
    /// </summary>
    public sealed class ClassicGroupDescription
    {
        private readonly string _groupId;
        private readonly string _protocol;
        private readonly string _protocolType;
        private readonly IReadOnlyCollection<MemberDescription> _members;
        private readonly ClassicGroupState _state;
        private readonly Node _coordinator;
        private readonly IReadOnlyCollection<AclOperation>? _authorizedOperations;

        /// <summary>
        /// Creates a description.
        /// </summary>
        /// <param name="groupId">The group id.</param>
        /// <param name="protocol">The selected protocol, for example the assignor name.</param>
        /// <param name="protocolType">The protocol type, for example "consumer".</param>
        /// <param name="members">The members.</param>
        /// <param name="state">The group state.</param>
        /// <param name="coordinator">The group coordinator.</param>
        /// <param name="authorizedOperations">The authorized operations, or null when not requested.</param>
        public ClassicGroupDescription(string groupId, string protocol, string protocolType,
            IReadOnlyCollection<MemberDescription> members, ClassicGroupState state, Node coordinator,
            IReadOnlyCollection<AclOperation>? authorizedOperations)
        {
            _groupId = groupId;
            _protocol = protocol;
            _protocolType = protocolType;
            _members = members;
            _state = state;
            _coordinator = coordinator;
            _authorizedOperations = authorizedOperations;
        }

        /// <summary>
        /// Returns the group id.
        /// </summary>
        public string GroupId() => _groupId;

        /// <summary>
        /// Returns the selected protocol.
        /// </summary>
        public string Protocol() => _protocol;

        /// <summary>
        /// Returns the protocol type.
        /// </summary>
        public string ProtocolType() => _protocolType;

        /// <summary>
        /// Returns the members.
        /// </summary>
        public IReadOnlyCollection<MemberDescription> Members() => _members;

        /// <summary>
        /// Returns the group state.
        /// </summary>
        public ClassicGroupState State() => _state;

        /// <summary>
        /// Returns the group coordinator.
        /// </summary>
        public Node Coordinator() => _coordinator;

        /// <summary>
        /// Returns the authorized operations, or null when they were not requested.
        /// </summary>
        public IReadOnlyCollection<AclOperation>? AuthorizedOperations() => _authorizedOperations;
    }
}
