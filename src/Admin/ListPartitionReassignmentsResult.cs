/*
 * Holds the pending result of a partition reassignments listing and the native admin result
 * handle. The client builds it only through OfClient, which unpacks a tuple into the private
 * constructor. Reassignments hands that one future to callers through SyncAdminFutures.Of.
 */
using System.Collections.Generic;

using Confluent.Kafka.Common;
using Confluent.Kafka.Internal;
using Confluent.Kafka.Internal.Interop;

namespace Confluent.Kafka.Admin
{
    /// <summary>
    /// The result of the list partition reassignments operation.
    /// </summary>
    public sealed class ListPartitionReassignmentsResult
    {
        private readonly IKafkaFutureImpl<IReadOnlyDictionary<TopicPartition, PartitionReassignment>> _reassignments;
        /// <summary>
        /// Holding this reference stops the handle from being finalized while this result is
        /// reachable. This class never reads it.
        /// </summary>
        private readonly SafeAdminResultHandle _native;

        private ListPartitionReassignmentsResult(
            IKafkaFutureImpl<IReadOnlyDictionary<TopicPartition, PartitionReassignment>> reassignments,
            SafeAdminResultHandle native)
        {
            _reassignments = reassignments;
            _native = native;
        }

        /// <summary>
        /// Each call passes the same stored future to SyncAdminFutures.Of.
        /// </summary>
        public KafkaFuture<IReadOnlyDictionary<TopicPartition, PartitionReassignment>> Reassignments()
        {
            return SyncAdminFutures.Of(_reassignments);
        }

        internal static ListPartitionReassignmentsResult OfClient(
            (IKafkaFutureImpl<IReadOnlyDictionary<TopicPartition, PartitionReassignment>> reassignments, SafeAdminResultHandle native) native)
        {
            // Both tuple fields are stored as given, with no null checks.
            return new ListPartitionReassignmentsResult(native.reassignments, native.native);
        }
    }
}
