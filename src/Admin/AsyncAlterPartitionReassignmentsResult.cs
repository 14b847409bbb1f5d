/*
 * Wraps the per-partition futures from a partition-reassignment request so callers get async
 * futures keyed by TopicPartition, plus one combined future. OfClient walks the client's result
 * once and builds two views of the same native futures: a wrapped dictionary returned by Values,
 * and a flat list that All passes to FutureState.AllOf. The admin result handle travels with them
 * and is exposed internally through Native.
 */
using System;
using System.Collections.Generic;
using Confluent.Kafka.Common;
using Confluent.Kafka.Internal;
using Confluent.Kafka.Internal.Interop;

namespace Confluent.Kafka.Admin
{
    public sealed class AsyncAlterPartitionReassignmentsResult
    {
        /// <summary>
        /// Each value wraps the same native future that sits in _nativeFutures, so both views
        /// complete together.
        /// </summary>
        private readonly IReadOnlyDictionary<TopicPartition, AsyncKafkaFuture> _values;
        private readonly IReadOnlyList<IKafkaFutureImpl> _nativeFutures;
        private readonly SafeAdminResultHandle _native;

        private AsyncAlterPartitionReassignmentsResult(
            IReadOnlyDictionary<TopicPartition, AsyncKafkaFuture> values,
            IReadOnlyList<IKafkaFutureImpl> nativeFutures,
            SafeAdminResultHandle native)
        {
            _values = values;
            _nativeFutures = nativeFutures;
            _native = native;
        }

        internal SafeAdminResultHandle Native => _native;

        public IReadOnlyDictionary<TopicPartition, AsyncKafkaFuture> Values() => _values;

        /// <summary>
        /// A new combining future is created on every call, so two calls to All return distinct
        /// futures over the same inputs.
        /// </summary>
        public AsyncKafkaFuture All() => AsyncAdminFutures.Of(FutureState.AllOf(new AsyncKafkaFutureImpl<object?>(), _nativeFutures));

        internal static AsyncAlterPartitionReassignmentsResult OfClient((IReadOnlyDictionary<TopicPartition, IKafkaFutureImpl<object?>> result, SafeAdminResultHandle native) native)
        {
            // Both collections are sized from the result count; keys come from a dictionary, so
            // Add cannot meet a duplicate key.
            var values = new Dictionary<TopicPartition, AsyncKafkaFuture>(native.result.Count);
            var nativeFutures = new List<IKafkaFutureImpl>(native.result.Count);
            foreach (var kvp in native.result)
            {
                values.Add(kvp.Key, AsyncAdminFutures.Of(kvp.Value));
                nativeFutures.Add(kvp.Value);
            }
            return new AsyncAlterPartitionReassignmentsResult(values, nativeFutures, native.native);
        }
    }
}
