using Confluent.Kafka.Common;

namespace Confluent.Kafka.Admin
{
    /// <summary>
    /// A topic as listed: its name, id and whether it is internal.
    /// </summary>
    public sealed class TopicListing
    {
        private readonly string _name;
        private readonly Uuid _topicId;
        private readonly bool _isInternal;

        /// <summary>
        /// Creates a listing.
        /// </summary>
        public TopicListing(string name, Uuid topicId, bool isInternal)
        {
            _name = name;
            _topicId = topicId;
            _isInternal = isInternal;
        }

        /// <summary>
        /// Returns the topic name.
        /// </summary>
        public string Name() => _name;

        /// <summary>
        /// Returns the topic id.
        /// </summary>
        public Uuid TopicId() => _topicId;

        /// <summary>
        /// Returns whether the topic is internal.
        /// </summary>
        public bool IsInternal() => _isInternal;
    }
}
