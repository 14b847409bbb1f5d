using Confluent.Kafka.Common;

namespace Confluent.Kafka.Admin
{
    /// <summary>
    /// A group as listed: its id, type, protocol type and state. Type and state are null when the
    /// cluster did not report them.
    /// </summary>
    public sealed class GroupListing
    {
        private readonly string _groupId;
        private readonly GroupType? _type;
        private readonly string _protocol;
        private readonly GroupState? _groupState;

        /// <summary>
        /// Creates a listing.
        /// </summary>
        public GroupListing(string groupId, GroupType? type, string protocol, GroupState? groupState)
        {
            _groupId = groupId;
            _type = type;
            _protocol = protocol;
            _groupState = groupState;
        }

        /// <summary>
        /// Returns the group id.
        /// </summary>
        public string GroupId() => _groupId;

        /// <summary>
        /// Returns the group type, or null when not reported.
        /// </summary>
        public GroupType? Type() => _type;

        /// <summary>
        /// Returns the protocol type.
        /// </summary>
        public string Protocol() => _protocol;

        /// <summary>
        /// Returns the group state, or null when not reported.
        /// </summary>
        public GroupState? GroupState() => _groupState;
    }
}
