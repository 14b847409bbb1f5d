/*
 * Immutable value type for one replica of a partition, identified by topic name, partition number
 * and broker id. Equality, hashing and the string form all use exactly those three values, so
 * equal replicas behave as the same key in dictionaries and sets.
 */
using System;
using System.Globalization;

namespace Confluent.Kafka.Common
{
    /// <summary>
    ///     A replica of a topic partition on one broker. Equal when topic, partition and broker are equal.
    /// </summary>
    public sealed class TopicPartitionReplica : IEquatable<TopicPartitionReplica>
    {
        private readonly string _topic;
        private readonly int _partition;
        private readonly int _brokerId;

        public TopicPartitionReplica(string topic, int partition, int brokerId)
        {
            _topic = topic;
            _partition = partition;
            _brokerId = brokerId;
        }

        public string Topic() => _topic;

        public int Partition() => _partition;

        public int BrokerId() => _brokerId;

        /// <summary>
        /// Compares the two ints first and then the topic names ordinally, which is case-sensitive;
        /// two null topics count as equal.
        /// </summary>
        public bool Equals(TopicPartitionReplica? other) =>
            other is not null && _partition == other._partition && _brokerId == other._brokerId
            && string.Equals(_topic, other._topic, StringComparison.Ordinal);

        /// <summary>
        /// The as cast turns null or any other type into null, so the typed Equals returns false.
        /// </summary>
        public override bool Equals(object? obj) => Equals(obj as TopicPartitionReplica);

        /// <summary>
        /// Hashes the topic with the same ordinal comparer that Equals uses, so equal replicas get
        /// equal hashes; a null topic contributes 0.
        /// </summary>
        public override int GetHashCode() => HashCode.Combine(_topic == null ? 0 : StringComparer.Ordinal.GetHashCode(_topic), _partition, _brokerId);

        /// <summary>
        ///     "topic-partition-brokerId", for example "orders-3-1".
        /// </summary>
        public override string ToString() =>
            TopicPartition.Format(_topic, _partition) + "-" + _brokerId.ToString(CultureInfo.InvariantCulture);
    }
}
