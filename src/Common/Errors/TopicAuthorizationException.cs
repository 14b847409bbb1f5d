/*
 * AuthorizationException that lists the topics to which access was denied, exposed through
 * UnauthorizedTopics().
 */
using System;
using System.Collections.Generic;
using Confluent.Kafka.Internal;

namespace Confluent.Kafka.Common.Errors
{
    public class TopicAuthorizationException : AuthorizationException {
        private readonly IReadOnlyCollection<string> _unauthorizedTopics;

        public TopicAuthorizationException(string message, IReadOnlyCollection<string> unauthorizedTopics) : base(message)
        {
            _unauthorizedTopics = unauthorizedTopics;
        }

        /// <summary>
        /// Builds the message from the collection's JavaText.ValueOf text, then delegates to the
        /// two-argument constructor with the same collection.
        /// </summary>
        public TopicAuthorizationException(IReadOnlyCollection<string> unauthorizedTopics) :
            this("Not authorized to access topics: " + JavaText.ValueOf(unauthorizedTopics), unauthorizedTopics)
        { }

        /// <summary>
        /// Supplies Array.Empty&lt;string&gt;(), a shared empty array that implements
        /// IReadOnlyCollection, so this path yields an empty list rather than null.
        /// </summary>
        public TopicAuthorizationException(string message) : this(message, Array.Empty<string>()) { }
        /// <summary>
        /// Stores whatever collection is passed, so a null argument here makes UnauthorizedTopics()
        /// return null.
        /// </summary>
        internal TopicAuthorizationException(CoreError error, string message, Exception innerException, IReadOnlyCollection<string> unauthorizedTopics) : base(error, message, innerException) { _unauthorizedTopics = unauthorizedTopics; }

        public IReadOnlyCollection<string> UnauthorizedTopics()
        {
            return _unauthorizedTopics;
        }

        /// <summary>
        /// Fixed FfiId 29.
        /// </summary>
        internal override int FfiId { get { return 29; } }
    }
}
