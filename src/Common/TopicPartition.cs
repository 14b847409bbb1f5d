using System;
using System.Globalization;

namespace Confluent.Kafka.Common
{
    /// <summary>
    ///     A topic name and partition number. Equal when both are equal; the topic compares ordinally.
    /// </summary>
    public sealed class TopicPartition : IEquatable<TopicPartition>
    {
        private readonly string _topic;
        private readonly int _partition;

        public TopicPartition(string topic, int partition)
        {
            _topic = topic;
            _partition = partition;
        }

        public string Topic() => _topic;

        public int Partition() => _partition;

        /// <summary>
        ///     The text of a topic partition, "topic-partition", for example "orders-3".
        /// </summary>
        public static string Format(string topic, int partition) => topic + "-" + partition.ToString(CultureInfo.InvariantCulture);

        public bool Equals(TopicPartition? other) =>
            other is not null && _partition == other._partition && string.Equals(_topic, other._topic, StringComparison.Ordinal);

        public override bool Equals(object? obj) => Equals(obj as TopicPartition);

        public override int GetHashCode() => HashCode.Combine(_topic == null ? 0 : StringComparer.Ordinal.GetHashCode(_topic), _partition);

        public override string ToString() => Format(_topic, _partition);
    }
}
