using System;

namespace Confluent.Kafka.Consumer
{
    /// <summary>
    ///     Options for closing a consumer: what to do with the group membership, and how long the close may take.
    /// </summary>
    public sealed class CloseOptions
    {
        private readonly GroupMembershipOperation _groupMembershipOperation;
        private readonly TimeSpan? _timeout;

        /// <param name="groupMembershipOperation">
        ///     Whether the consumer leaves the group, stays in it, or does what its group protocol does by default.
        /// </param>
        /// <param name="timeout">
        ///     The longest time the close may take; null leaves it to the consumer's default.
        /// </param>
        public CloseOptions(GroupMembershipOperation groupMembershipOperation = Consumer.GroupMembershipOperation.DEFAULT, TimeSpan? timeout = null)
        {
            _groupMembershipOperation = groupMembershipOperation;
            _timeout = timeout;
        }

        /// <summary>
        ///     The longest time the close may take, or null for the default.
        /// </summary>
        public TimeSpan? Timeout() => _timeout;

        /// <summary>
        ///     What the close does with the group membership.
        /// </summary>
        public GroupMembershipOperation GroupMembershipOperation() => _groupMembershipOperation;
    }
}
