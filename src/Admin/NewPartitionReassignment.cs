using System;
using System.Collections.Generic;

namespace Confluent.Kafka.Admin
{
    /// <summary>
    /// The replicas a partition is to be reassigned to.
    /// </summary>
    public sealed class NewPartitionReassignment
    {
        private readonly IReadOnlyList<int> _targetReplicas;

        /// <summary>
        /// Creates a reassignment.
        /// </summary>
        /// <param name="targetReplicas">The broker ids of the new replicas, the first being the preferred leader. Must not be null.</param>
        /// <exception cref="ArgumentNullException">If <paramref name="targetReplicas"/> is null.</exception>
        public NewPartitionReassignment(IReadOnlyList<int> targetReplicas)
        {
            _targetReplicas = targetReplicas ?? throw new ArgumentNullException(nameof(targetReplicas));
        }

        /// <summary>
        /// Returns the broker ids of the target replicas.
        /// </summary>
        public IReadOnlyList<int> TargetReplicas() => _targetReplicas;
    }
}
