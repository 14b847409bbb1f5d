using System;
using System.Collections.Generic;
using System.Linq;
using Confluent.Kafka.Common;
using Confluent.Kafka.Internal;
using Confluent.Kafka.Internal.Interop;


namespace Confluent.Kafka.Admin
{
    /// <summary>
    ///     Options for the AlterReplicaLogDirs operation.
    /// </summary>
    public sealed class AlterReplicaLogDirsOptions
    {
        internal OptionSetters Setters { get; } = new OptionSetters();

        private int? _timeoutMs;

        /// <summary>
        ///     The overall request timeout. Null = broker default.
        /// </summary>
        public int? TimeoutMs() => _timeoutMs;

        /// <summary>
        ///     The overall request timeout. Null = broker default.
        /// </summary>
        public AlterReplicaLogDirsOptions TimeoutMs(int? timeoutMs)
        {
            this._timeoutMs = timeoutMs;
            // This is recorded even when timeoutMs is null.
            Setters.Ran(nameof(TimeoutMs));
            return this;
        }
    }

    /// <summary>
    ///     The result of a AlterReplicaLogDirs request.
    /// </summary>
    public sealed class AlterReplicaLogDirsResult
    {
        private readonly IReadOnlyDictionary<TopicPartitionReplica, KafkaFuture> _values;
        private readonly System.Collections.Generic.IReadOnlyList<IKafkaFutureImpl> _nativeFutures;
        private readonly SafeAdminResultHandle _native;

        /// <summary>
        /// This leaves _nativeFutures and _native null. All() then falls back to combining the
        /// futures in _values, and Native returns null.
        /// </summary>
        internal AlterReplicaLogDirsResult(IReadOnlyDictionary<TopicPartitionReplica, KafkaFuture> values)
        {
            _values = values;
        }

        private AlterReplicaLogDirsResult(
            IReadOnlyDictionary<TopicPartitionReplica, KafkaFuture> values,
            System.Collections.Generic.IReadOnlyList<IKafkaFutureImpl> nativeFutures,
            SafeAdminResultHandle native)
        {
            _values = values;
            _nativeFutures = nativeFutures;
            _native = native;
        }

        internal SafeAdminResultHandle Native => _native;

        /// <summary>
        ///     A map of replicas to futures which can be used to check the
        ///     status of the reassignments.
        /// </summary>
        public IReadOnlyDictionary<TopicPartitionReplica, KafkaFuture> Values()
        {
            return _values;
        }

        /// <summary>
        ///     Returns a future which completes once the requests for all
        ///     replicas have finished. If any of them failed, the future
        ///     completes with an exception.
        /// </summary>
        /// <returns>
        ///     A future, which can be used to check when the operation is
        ///     complete.
        /// </returns>
        public KafkaFuture All()
        {
            // This is null only after the single-argument constructor, because OfClient always
            // passes a list.
            if (_nativeFutures == null)
            {
                return SyncAdminFutures.AllOf(_values.Values);
            }

            // A new combined future is built on every call from the raw native futures, not from
            // the wrappers.
            return FutureState.AllOf(new KafkaFutureImpl<object>(), _nativeFutures);
        }

        internal static AlterReplicaLogDirsResult OfClient(
            (IReadOnlyDictionary<TopicPartitionReplica, IKafkaFutureImpl<object>> Futures, SafeAdminResultHandle Native) native)
        {
            var values = new Dictionary<TopicPartitionReplica, KafkaFuture>(native.Futures.Count);
            var nativeFutures = new System.Collections.Generic.List<IKafkaFutureImpl>(native.Futures.Count);
            // Both collections are filled in one pass. Each raw future in the list is the one its
            // map entry wraps, and capacity is preset to the item count.
            foreach (var kvp in native.Futures)
            {
                values.Add(kvp.Key, SyncAdminFutures.Of<object>(kvp.Value));
                nativeFutures.Add(kvp.Value);
            }
            return new AlterReplicaLogDirsResult(values, nativeFutures, native.Native);
        }
    }
}
