/*
 * Exposes the per-replica futures of a replica log-directory move as async futures keyed by
 * TopicPartitionReplica, along with a combined future. OfClient builds the keyed dictionary for
 * Values and a parallel list of the same native futures, which All merges through
 * FutureState.AllOf. The admin result handle is held next to them so internal callers can reach it
 * through Native.
 */
using System;
using System.Collections.Generic;
using Confluent.Kafka.Common;
using Confluent.Kafka.Internal;
using Confluent.Kafka.Internal.Interop;

namespace Confluent.Kafka.Admin
{
    public sealed class AsyncAlterReplicaLogDirsResult
    {
        /// <summary>
        /// Keyed by TopicPartitionReplica using that type's own equality, since no comparer is
        /// given when OfClient builds it.
        /// </summary>
        private readonly IReadOnlyDictionary<TopicPartitionReplica, AsyncKafkaFuture> _values;
        private readonly IReadOnlyList<IKafkaFutureImpl> _nativeFutures;
        private readonly SafeAdminResultHandle _native;

        private AsyncAlterReplicaLogDirsResult(
            IReadOnlyDictionary<TopicPartitionReplica, AsyncKafkaFuture> values,
            IReadOnlyList<IKafkaFutureImpl> nativeFutures,
            SafeAdminResultHandle native)
        {
            _values = values;
            _nativeFutures = nativeFutures;
            _native = native;
        }

        internal SafeAdminResultHandle Native => _native;

        public IReadOnlyDictionary<TopicPartitionReplica, AsyncKafkaFuture> Values() => _values;

        /// <summary>
        /// All builds a fresh combining future on each call rather than caching one.
        /// </summary>
        public AsyncKafkaFuture All() => AsyncAdminFutures.Of(FutureState.AllOf(new AsyncKafkaFutureImpl<object?>(), _nativeFutures));

        internal static AsyncAlterReplicaLogDirsResult OfClient((IReadOnlyDictionary<TopicPartitionReplica, IKafkaFutureImpl<object?>> result, SafeAdminResultHandle native) native)
        {
            var values = new Dictionary<TopicPartitionReplica, AsyncKafkaFuture>(native.result.Count);
            var nativeFutures = new List<IKafkaFutureImpl>(native.result.Count);
            // One pass fills both collections in the same enumeration order, with each native
            // future wrapped for Values and also kept unwrapped for All.
            foreach (var kvp in native.result)
            {
                values.Add(kvp.Key, AsyncAdminFutures.Of(kvp.Value));
                nativeFutures.Add(kvp.Value);
            }
            return new AsyncAlterReplicaLogDirsResult(values, nativeFutures, native.native);
        }
    }
}
