using System;
using System.Collections.Generic;
using System.Linq;
using Confluent.Kafka.Common;
using Confluent.Kafka.Internal;
using Confluent.Kafka.Internal.Interop;


namespace Confluent.Kafka.Admin
{
    /// <summary>
    ///     Options for the AlterPartitionReassignments operation.
    /// </summary>
    public sealed class AlterPartitionReassignmentsOptions
    {
        /// <summary>
        /// Each fluent setter reports its own name here after storing its value.
        /// </summary>
        internal OptionSetters Setters { get; } = new OptionSetters();

        private int? _timeoutMs;

        /// <summary>
        ///     The overall request timeout. Null = broker default.
        /// </summary>
        public int? TimeoutMs() => _timeoutMs;

        /// <summary>
        ///     The overall request timeout. Null = broker default.
        /// </summary>
        public AlterPartitionReassignmentsOptions TimeoutMs(int? timeoutMs)
        {
            this._timeoutMs = timeoutMs;
            // This is recorded even when timeoutMs is null.
            Setters.Ran(nameof(TimeoutMs));
            return this;
        }

        /// <summary>
        /// It starts true, so a reassignment that changes the replication factor is allowed unless
        /// the caller turns it off.
        /// </summary>
        private bool _allowReplicationFactorChange = true;

        /// <summary>
        ///     Whether to allow a reassignment that changes the replication
        ///     factor. Default = true.
        /// </summary>
        public bool AllowReplicationFactorChange() => _allowReplicationFactorChange;

        /// <summary>
        ///     Whether to allow a reassignment that changes the replication
        ///     factor. Default = true.
        /// </summary>
        public AlterPartitionReassignmentsOptions AllowReplicationFactorChange(bool allow)
        {
            this._allowReplicationFactorChange = allow;
            // Ran is called whatever the value, including when allow is the default true.
            Setters.Ran(nameof(AllowReplicationFactorChange));
            return this;
        }
    }

    /// <summary>
    ///     The result of a AlterPartitionReassignments request.
    /// </summary>
    public sealed class AlterPartitionReassignmentsResult
    {
        /// <summary>
        /// This class has only the private constructor, used by OfClient. _nativeFutures is
        /// therefore always set, and All() needs no null check.
        /// </summary>
        private readonly IReadOnlyDictionary<TopicPartition, KafkaFuture> _values;
        private readonly System.Collections.Generic.IReadOnlyList<IKafkaFutureImpl> _nativeFutures;
        private readonly SafeAdminResultHandle _native;

        private AlterPartitionReassignmentsResult(
            IReadOnlyDictionary<TopicPartition, KafkaFuture> values,
            System.Collections.Generic.IReadOnlyList<IKafkaFutureImpl> nativeFutures,
            SafeAdminResultHandle native)
        {
            _values = values;
            _nativeFutures = nativeFutures;
            _native = native;
        }

        internal SafeAdminResultHandle Native => _native;

        /// <summary>
        ///     A map from topic partitions to futures which can be used to check
        ///     the status of the reassignment for each partition.
        /// </summary>
        public IReadOnlyDictionary<TopicPartition, KafkaFuture> Values()
        {
            return _values;
        }

        /// <summary>
        ///     Returns a future which completes once the reassignments for
        ///     all partitions have finished. If any of them failed, the
        ///     future completes with an exception.
        /// </summary>
        /// <returns>
        ///     A future, which can be used to check when the operation is
        ///     complete.
        /// </returns>
        public KafkaFuture All()
        {
            // A new combined future is created on every call from the raw native futures.
            return FutureState.AllOf(new KafkaFutureImpl<object>(), _nativeFutures);
        }

        internal static AlterPartitionReassignmentsResult OfClient(
            (IReadOnlyDictionary<TopicPartition, IKafkaFutureImpl<object>> Futures, SafeAdminResultHandle Native) native)
        {
            var values = new Dictionary<TopicPartition, KafkaFuture>(native.Futures.Count);
            var nativeFutures = new System.Collections.Generic.List<IKafkaFutureImpl>(native.Futures.Count);
            // The wrapper map and the raw list are filled together, so they hold the same futures
            // in the same order.
            foreach (var kvp in native.Futures)
            {
                values.Add(kvp.Key, SyncAdminFutures.Of<object>(kvp.Value));
                nativeFutures.Add(kvp.Value);
            }
            return new AlterPartitionReassignmentsResult(values, nativeFutures, native.Native);
        }
    }
}
