using System;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using Confluent.Kafka.Common;
using Confluent.Kafka.Internal;
using Confluent.Kafka.Internal.Interop;

namespace Confluent.Kafka.Admin
{
    /// <summary>
    /// Result of an elect-leaders admin request. Whole-request futures + an all-partitions future
    /// (no per-item futures or callbacks).
    /// </summary>
    public sealed class ElectLeadersResult
    {
        private readonly IKafkaFutureImpl<IReadOnlyDictionary<TopicPartition, Exception>> _partitions;
        private readonly SafeAdminResultHandle _native;

        private ElectLeadersResult(
            IKafkaFutureImpl<IReadOnlyDictionary<TopicPartition, Exception>> partitions,
            SafeAdminResultHandle native)
        {
            _partitions = partitions;
            _native = native;
        }

        /// <summary>
        /// Get a future for the topic partitions for which a leader election was attempted.
        /// </summary>
        /// <returns>A future to the map of topic partitions to either: null (no error), or <see cref="Exception"/> indicating the result of the election.</returns>
        public KafkaFuture<IReadOnlyDictionary<TopicPartition, Exception>> Partitions()
            => SyncAdminFutures.Of(_partitions);

        /// <returns>A future indicating that all elections succeeded.</returns>
        public KafkaFuture All()
            => SyncAdminFutures.Of<object>(_partitions.ThenApplyFunc(s_firstFailure));

        internal static ElectLeadersResult OfClient(
            (IKafkaFutureImpl<IReadOnlyDictionary<TopicPartition, Exception>> Partitions, SafeAdminResultHandle Native) native)
        {
            // The partitions future is stored as given. Partitions and All both derive from this
            // single future.
            return new ElectLeadersResult(native.Partitions, native.Native);
        }

        /// <summary>
        /// Throws the first election error in the map's order, keeping its original stack trace, so
        /// the future All derives fails with it; gives null when every election succeeded.
        /// </summary>
        internal static object FirstFailure(IReadOnlyDictionary<TopicPartition, Exception> partitions)
        {
            foreach (Exception error in partitions.Values)
            {
                if (error != null)
                {
                    ExceptionDispatchInfo.Capture(error).Throw();
                }
            }
            return null;
        }

        /// <summary>
        /// The delegate is created once and shared by every All call instead of being allocated per
        /// call.
        /// </summary>
        private static readonly Func<IReadOnlyDictionary<TopicPartition, Exception>, object> s_firstFailure = FirstFailure;
    }
}
