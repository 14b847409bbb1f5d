/*
 * AuthorizationException subtype that also records a group id, readable through GroupId();
 * ForGroupId builds the message from that id, so the two stay consistent.
 */
using Confluent.Kafka.Internal;

namespace Confluent.Kafka.Common.Errors
{
    public class GroupAuthorizationException : AuthorizationException
    {
        /// <summary>
        /// Null when the message-only constructor is used.
        /// </summary>
        private readonly string _groupId;

        public GroupAuthorizationException(string message, string groupId) : base(message)
        {
            _groupId = groupId;
        }

        public GroupAuthorizationException(string message)
            : this(message, null) { }

        internal GroupAuthorizationException(
            CoreError error, string message, System.Exception innerException, string groupId)
            : base(error, message, innerException)
        {
            _groupId = groupId;
        }

        public string GroupId()
        {
            return _groupId;
        }

        /// <summary>
        /// ForGroupId("g1") gives the message "Not authorized to access group: " plus
        /// JavaText.ValueOf("g1"), and GroupId() returns "g1".
        /// </summary>
        public static GroupAuthorizationException ForGroupId(string groupId)
        {
            return new GroupAuthorizationException("Not authorized to access group: " + JavaText.ValueOf(groupId), groupId);
        }

        internal override int FfiId => 30;
    }
}
