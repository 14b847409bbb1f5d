using System.Collections.Generic;
using Confluent.Kafka.Common;

namespace Confluent.Kafka.Admin
{
    /// <summary>
    /// A set of topics named either by topic id or by topic name. Made through
    /// <see cref="OfTopicIds"/> or <see cref="OfTopicNames"/>.
    /// </summary>
    public abstract class TopicCollection
    {
        private TopicCollection()
        {
        }

        /// <summary>
        /// Topics named by id.
        /// </summary>
        public static TopicIdCollection OfTopicIds(IReadOnlyCollection<Uuid> topicIds) => new TopicIdCollection(topicIds);

        /// <summary>
        /// Topics named by name.
        /// </summary>
        public static TopicNameCollection OfTopicNames(IReadOnlyCollection<string> topicNames) => new TopicNameCollection(topicNames);

        /// <summary>
        /// Topics named by id.
        /// </summary>
        public sealed class TopicIdCollection : TopicCollection
        {
            private readonly IReadOnlyCollection<Uuid> _topicIds;

            internal TopicIdCollection(IReadOnlyCollection<Uuid> topicIds)
            {
                _topicIds = topicIds;
            }

            /// <summary>
            /// Returns the topic ids.
            /// </summary>
            public IReadOnlyCollection<Uuid> TopicIds() => _topicIds;
        }

        /// <summary>
        /// Topics named by name.
        /// </summary>
        public sealed class TopicNameCollection : TopicCollection
        {
            private readonly IReadOnlyCollection<string> _topicNames;

            internal TopicNameCollection(IReadOnlyCollection<string> topicNames)
            {
                _topicNames = topicNames;
            }

            /// <summary>
            /// Returns the topic names.
            /// </summary>
            public IReadOnlyCollection<string> TopicNames() => _topicNames;
        }
    }
}
