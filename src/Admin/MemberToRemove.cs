using System;

namespace Confluent.Kafka.Admin
{
    /// <summary>
    /// Identifies a static member to remove from its current consumer group.
    /// </summary>
    public sealed class MemberToRemove : IEquatable<MemberToRemove>
    {
        /// <summary>
        /// Never null once constructed, so Equals and GetHashCode use it without null checks. Both
        /// compare ordinally, so ids differing only in case are unequal, and equal members always
        /// hash alike.
        /// </summary>
        private readonly string _groupInstanceId;

        /// <summary>
        /// Initializes a new <see cref="MemberToRemove"/> with the specified group instance id.
        /// </summary>
        /// <param name="groupInstanceId">
        /// The group instance id. Must not be null.
        /// </param>
        public MemberToRemove(string groupInstanceId)
        {
            // Only null is rejected; an empty id is stored as given.
            if (groupInstanceId == null)
            {
                throw new ArgumentNullException(nameof(groupInstanceId));
            }

            _groupInstanceId = groupInstanceId;
        }

        /// <summary>
        /// Returns the group instance id.
        /// </summary>
        public string GroupInstanceId() => _groupInstanceId;

        /// <inheritdoc/>
        public bool Equals(MemberToRemove other)
            => other != null && string.Equals(GroupInstanceId(), other.GroupInstanceId(), StringComparison.Ordinal);

        /// <inheritdoc/>
        public override bool Equals(object obj)
            => Equals(obj as MemberToRemove);

        /// <inheritdoc/>
        public override int GetHashCode()
            => StringComparer.Ordinal.GetHashCode(GroupInstanceId());
    }
}
