using System;
using System.Collections.Generic;
using Confluent.Kafka.Common;
using Confluent.Kafka.Internal;
using Confluent.Kafka.Internal.Interop;

namespace Confluent.Kafka.Admin
{
    /// <summary>
    ///   Result of a DeleteRecords request.
    /// </summary>
    public sealed class DeleteRecordsResult
    {
        /// <summary>
        /// Keys use TopicPartition's own equality, since no comparer is given.
        /// </summary>
        private readonly IReadOnlyDictionary<TopicPartition, KafkaFuture<DeletedRecords>> _futures;

        // Retained native futures, one per topic partition, for All() (see below).
        private readonly IReadOnlyList<IKafkaFutureImpl> _nativeFutures;

        // Retained native result, exposed through Native.
        private readonly SafeAdminResultHandle _native;

        /// <param name="futures">
        ///   A map from topic partition to the future which can be used to obtain the result of
        ///   delete records operation.
        /// </param>
        public DeleteRecordsResult(IReadOnlyDictionary<TopicPartition, KafkaFuture<DeletedRecords>> futures)
        {
            if (futures == null)
            {
                throw new ArgumentNullException("futures");
            }
            // The map is copied so later changes to the caller's map do not show here. Null keys
            // are rejected, but null values are kept.
            var copy = new Dictionary<TopicPartition, KafkaFuture<DeletedRecords>>(futures.Count);
            foreach(var entry in futures)
            {
                // Checked before Add so the exception names futures rather than the dictionary's
                // key parameter.
                if (entry.Key == null)
                {
                    throw new ArgumentNullException("futures", "futures must not contain null");
                }
                copy.Add(entry.Key, entry.Value);
            }
            _futures = copy;
        }

        private DeleteRecordsResult(
            IReadOnlyDictionary<TopicPartition, KafkaFuture<DeletedRecords>> lowWatermarks,
            IReadOnlyList<IKafkaFutureImpl> nativeFutures,
            SafeAdminResultHandle native)
        {
            // _nativeFutures is null only on the public constructor path, and All() branches on
            // that.
            _futures = lowWatermarks;
            _nativeFutures = nativeFutures;
            _native = native;
        }

        /// <summary>
        ///   The retained native deleteRecords result, or null.
        /// </summary>
        internal SafeAdminResultHandle Native
        {
            get { return _native; }
        }

        /// <summary>
        ///   Returns a map from topic partition to the future which can be used to obtain the low
        ///   watermark of a topic partition.
        /// </summary>
        public IReadOnlyDictionary<TopicPartition, KafkaFuture<DeletedRecords>> LowWatermarks()
        {
            return _futures;
        }

        /// <summary>
        ///   Return a future that success when all deletions have completed.
        /// </summary>
        public KafkaFuture All()
        {
            // Without native futures the public futures are combined; otherwise a new pending
            // future is completed once every per-partition native future has settled.
            if (_nativeFutures == null)
            {
                // The public constructor path gathers the public per-partition futures instead.
                return SyncAdminFutures.AllOf(_futures.Values);
            }
            return FutureState.AllOf(new KafkaFutureImpl<object>(true), _nativeFutures);
        }

        // Assembles the public deleteRecords result over the per-partition futures the method
        // retained.
        internal static DeleteRecordsResult OfClient(
            (IReadOnlyDictionary<TopicPartition, IKafkaFutureImpl<DeletedRecords>> Futures, SafeAdminResultHandle Result) native)
        {
            var values = new Dictionary<TopicPartition, KafkaFuture<DeletedRecords>>(native.Futures.Count);
            var nativeFutures = new List<IKafkaFutureImpl>(native.Futures.Count);
            // Both collections are filled in one pass, so they hold the same futures in the same
            // order.
            foreach (var entry in native.Futures)
            {
                values.Add(entry.Key, SyncAdminFutures.Of(entry.Value));
                nativeFutures.Add(entry.Value);
            }
            return new DeleteRecordsResult(values, nativeFutures, native.Result);
        }
    }
}
