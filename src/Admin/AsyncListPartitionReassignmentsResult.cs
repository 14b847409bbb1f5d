/*
 * Holds the outcome of listing partition reassignments as one internal future of a
 * partition-to-reassignment map, together with a native result handle. OfClient unpacks a tuple
 * into the private constructor, and Reassignments hands the stored future to callers through
 * AsyncAdminFutures.Of.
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
    public sealed class AsyncListPartitionReassignmentsResult
    {
        private readonly IKafkaFutureImpl<IReadOnlyDictionary<TopicPartition, PartitionReassignment>> _reassignments;
        /// <summary>
        /// Kept only so internal code can read it through Native.
        /// </summary>
        private readonly SafeAdminResultHandle _native;

        private AsyncListPartitionReassignmentsResult(
            IKafkaFutureImpl<IReadOnlyDictionary<TopicPartition, PartitionReassignment>> reassignments,
            SafeAdminResultHandle native)
        {
            _reassignments = reassignments;
            _native = native;
        }

        internal SafeAdminResultHandle Native { get { return _native; } }

        /// <summary>
        /// Wraps the stored internal future on each call rather than caching a public one.
        /// </summary>
        public AsyncKafkaFuture<IReadOnlyDictionary<TopicPartition, PartitionReassignment>> Reassignments()
        {
            return AsyncAdminFutures.Of(_reassignments);
        }

        /// <summary>
        /// The only way to build an instance; tuple members are stored without null checks.
        /// </summary>
        internal static AsyncListPartitionReassignmentsResult OfClient(
            (IKafkaFutureImpl<IReadOnlyDictionary<TopicPartition, PartitionReassignment>> reassignments, SafeAdminResultHandle native) native)
        {
            return new AsyncListPartitionReassignmentsResult(native.reassignments, native.native);
        }
    }
}
