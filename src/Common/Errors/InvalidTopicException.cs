/*
 * InvalidConfigurationException subtype that also records a collection of topic names, returned by
 * InvalidTopics(); constructors that take no topics store an empty array, so the getter returns an
 * empty collection rather than null.
 */
using Confluent.Kafka.Internal;
using System;
using System.Collections.Generic;

namespace Confluent.Kafka.Common.Errors
{
    public class InvalidTopicException : InvalidConfigurationException
    {
        /// <summary>
        /// Constructors that take topics store the given reference as is, with no copy or null
        /// check, so a null argument makes InvalidTopics() return null.
        /// </summary>
        private readonly IReadOnlyCollection<string> _invalidTopics;

        public InvalidTopicException()
        {
            _invalidTopics = Array.Empty<string>();
        }

        public InvalidTopicException(string message, Exception innerException) : base(message, innerException)
        {
            _invalidTopics = Array.Empty<string>();
        }

        public InvalidTopicException(string message) : base(message)
        {
            _invalidTopics = Array.Empty<string>();
        }

        public InvalidTopicException(Exception innerException) : base(innerException)
        {
            _invalidTopics = Array.Empty<string>();
        }

        /// <summary>
        /// The message is "Invalid topics: " followed by JavaText.ValueOf of the collection, and no
        /// inner exception is set.
        /// </summary>
        public InvalidTopicException(IReadOnlyCollection<string> invalidTopics) :
            base("Invalid topics: " + JavaText.ValueOf(invalidTopics))
        {
            _invalidTopics = invalidTopics;
        }

        /// <summary>
        /// The caller's message replaces the built one.
        /// </summary>
        public InvalidTopicException(string message, IReadOnlyCollection<string> invalidTopics) : base(message)
        {
            _invalidTopics = invalidTopics;
        }

        internal InvalidTopicException(
            CoreError error, string message, Exception innerException, IReadOnlyCollection<string> invalidTopics)
            : base(error, message, innerException)
        {
            _invalidTopics = invalidTopics;
        }

        public IReadOnlyCollection<string> InvalidTopics()
        {
            return _invalidTopics;
        }

        internal override int FfiId => 17;
    }
}
