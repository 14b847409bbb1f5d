using System.Collections.Generic;

namespace Confluent.Kafka.Admin
{
    /// <summary>
    /// A topic to create: its name and either a partition count with a replication factor, or an
    /// explicit replica assignment per partition; optionally with topic configs.
    /// </summary>
    public sealed class NewTopic
    {
        private readonly string _name;
        private readonly int _numPartitions;
        private readonly short _replicationFactor;
        private readonly IReadOnlyDictionary<int, IReadOnlyList<int>>? _replicasAssignments;
        private IReadOnlyDictionary<string, string>? _configs;

        /// <summary>
        /// A topic with the given number of partitions, each with the given number of replicas.
        /// </summary>
        /// <param name="name">The topic name.</param>
        /// <param name="numPartitions">The number of partitions.</param>
        /// <param name="replicationFactor">The number of replicas of each partition.</param>
        public NewTopic(string name, int numPartitions, short replicationFactor)
        {
            _name = name;
            _numPartitions = numPartitions;
            _replicationFactor = replicationFactor;
        }

        /// <summary>
        /// A topic with an explicit replica assignment: partition number to the ids of the brokers
        /// that hold its replicas, the first being the preferred leader.
        /// <see cref="NumPartitions"/> and <see cref="ReplicationFactor"/> then return -1.
        /// </summary>
        /// <param name="name">The topic name.</param>
        /// <param name="replicasAssignments">Partition number to replica broker ids.</param>
        public NewTopic(string name, IReadOnlyDictionary<int, IReadOnlyList<int>> replicasAssignments)
        {
            _name = name;
            _numPartitions = -1;
            _replicationFactor = -1;
            _replicasAssignments = replicasAssignments;
        }

        /// <summary>
        /// Returns the topic name.
        /// </summary>
        public string Name() => _name;

        /// <summary>
        /// Returns the number of partitions, or -1 when the topic has a replica assignment.
        /// </summary>
        public int NumPartitions() => _numPartitions;

        /// <summary>
        /// Returns the replication factor, or -1 when the topic has a replica assignment.
        /// </summary>
        public short ReplicationFactor() => _replicationFactor;

        /// <summary>
        /// Returns the replica assignment, or null when the topic is given by counts.
        /// </summary>
        public IReadOnlyDictionary<int, IReadOnlyList<int>>? ReplicasAssignments() => _replicasAssignments;

        /// <summary>
        /// Sets the topic configs (config name to value); returns this for chaining.
        /// </summary>
        public NewTopic Configs(IReadOnlyDictionary<string, string>? configs)
        {
            _configs = configs;
            return this;
        }

        /// <summary>
        /// Returns the topic configs, or null when none were set.
        /// </summary>
        public IReadOnlyDictionary<string, string>? Configs() => _configs;
    }
}
