using System.Collections.Generic;

namespace Confluent.Kafka.Admin
{
    /// <summary>
    /// A request to increase a topic's partitions to a total count, optionally with the replica
    /// assignment of each new partition. Made through <see cref="IncreaseTo(int)"/>.
    /// </summary>
    public sealed class NewPartitions
    {
        private readonly int _totalCount;
        private readonly IReadOnlyList<IReadOnlyList<int>>? _assignments;

        private NewPartitions(int totalCount, IReadOnlyList<IReadOnlyList<int>>? assignments)
        {
            _totalCount = totalCount;
            _assignments = assignments;
        }

        /// <summary>
        /// Increases the partition count to <paramref name="totalCount"/>; the cluster places the
        /// new replicas.
        /// </summary>
        public static NewPartitions IncreaseTo(int totalCount) => new NewPartitions(totalCount, null);

        /// <summary>
        /// Increases the partition count to <paramref name="totalCount"/>, placing the replicas of
        /// the new partitions as given: one list of broker ids per new partition, in partition
        /// order, the first id being the preferred leader.
        /// </summary>
        public static NewPartitions IncreaseTo(int totalCount, IReadOnlyList<IReadOnlyList<int>> newAssignments) =>
            new NewPartitions(totalCount, newAssignments);

        /// <summary>
        /// Returns the total partition count after the increase.
        /// </summary>
        public int TotalCount() => _totalCount;

        /// <summary>
        /// Returns the replica assignments of the new partitions, or null when the cluster places
        /// them.
        /// </summary>
        public IReadOnlyList<IReadOnlyList<int>>? Assignments() => _assignments;
    }
}
