namespace Confluent.Kafka.Admin
{
    /// <summary>
    /// A described group member: its ids, host, current and target assignment, epoch and whether
    /// it has moved to the consumer protocol.
    /// </summary>
    public sealed class MemberDescription
    {
        private readonly string _consumerId;
        private readonly string? _groupInstanceId;
        private readonly string? _rackId;
        private readonly string _clientId;
        private readonly string _host;
        private readonly MemberAssignment _assignment;
        private readonly MemberAssignment _targetAssignment;
        private readonly int? _memberEpoch;
        private readonly bool? _upgraded;

        /// <summary>
        /// Creates a description.
        /// </summary>
        /// <param name="consumerId">The member id.</param>
        /// <param name="groupInstanceId">The static group instance id, or null.</param>
        /// <param name="rackId">The rack id, or null.</param>
        /// <param name="clientId">The client id.</param>
        /// <param name="host">The host.</param>
        /// <param name="assignment">The current assignment.</param>
        /// <param name="targetAssignment">The target assignment, or null when not reported.</param>
        /// <param name="memberEpoch">The member epoch, or null when not reported.</param>
        /// <param name="upgraded">Whether the member uses the consumer protocol, or null when not reported.</param>
        public MemberDescription(string consumerId, string? groupInstanceId, string? rackId, string clientId, string host,
            MemberAssignment assignment, MemberAssignment targetAssignment, int? memberEpoch, bool? upgraded)
        {
            _consumerId = consumerId;
            _groupInstanceId = groupInstanceId;
            _rackId = rackId;
            _clientId = clientId;
            _host = host;
            _assignment = assignment;
            _targetAssignment = targetAssignment;
            _memberEpoch = memberEpoch;
            _upgraded = upgraded;
        }

        /// <summary>
        /// Returns the member id.
        /// </summary>
        public string ConsumerId() => _consumerId;

        /// <summary>
        /// Returns the static group instance id, or null.
        /// </summary>
        public string? GroupInstanceId() => _groupInstanceId;

        /// <summary>
        /// Returns the rack id, or null.
        /// </summary>
        public string? RackId() => _rackId;

        /// <summary>
        /// Returns the client id.
        /// </summary>
        public string ClientId() => _clientId;

        /// <summary>
        /// Returns the host.
        /// </summary>
        public string Host() => _host;

        /// <summary>
        /// Returns the current assignment.
        /// </summary>
        public MemberAssignment Assignment() => _assignment;

        /// <summary>
        /// Returns the target assignment, or null when not reported.
        /// </summary>
        public MemberAssignment TargetAssignment() => _targetAssignment;

        /// <summary>
        /// Returns the member epoch, or null when not reported.
        /// </summary>
        public int? MemberEpoch() => _memberEpoch;

        /// <summary>
        /// Returns whether the member uses the consumer protocol, or null when not reported.
        /// </summary>
        public bool? Upgraded() => _upgraded;
    }
}
