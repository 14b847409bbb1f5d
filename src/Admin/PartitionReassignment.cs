using System.Collections.Generic;

namespace Confluent.Kafka.Admin
{
    /// <summary>
    /// A partition reassignment in progress: the current replica set, and the replicas being added
    /// and removed.
    /// </summary>
    public sealed class PartitionReassignment
    {
        private readonly IReadOnlyList<int> _replicas;
        private readonly IReadOnlyList<int> _addingReplicas;
        private readonly IReadOnlyList<int> _removingReplicas;

        /// <summary>
        /// Creates a reassignment.
        /// </summary>
        public PartitionReassignment(IReadOnlyList<int> replicas, IReadOnlyList<int> addingReplicas, IReadOnlyList<int> removingReplicas)
        {
            _replicas = replicas;
            _addingReplicas = addingReplicas;
            _removingReplicas = removingReplicas;
        }

        /// <summary>
        /// Returns the broker ids of the current replica set, including those being added or removed.
        /// </summary>
        public IReadOnlyList<int> Replicas() => _replicas;

        /// <summary>
        /// Returns the broker ids of the replicas being added.
        /// </summary>
        public IReadOnlyList<int> AddingReplicas() => _addingReplicas;

        /// <summary>
        /// Returns the broker ids of the replicas being removed.
        /// </summary>
        public IReadOnlyList<int> RemovingReplicas() => _removingReplicas;
    }
}
