using System;
using System.Collections.Generic;
using Confluent.Kafka.Common;
using Confluent.Kafka.Internal;
using Confluent.Kafka.Internal.Interop;

namespace Confluent.Kafka.Admin
{
    /// <summary>
    /// The result of the <see cref="IAsyncAdminClient.DeleteRecordsAsync(IEnumerable{TopicPartitionOffset}, DeleteRecordsOptions)"/> operation.
    /// </summary>
    public sealed class AsyncDeleteRecordsResult
    {
        /// <summary>
        /// Keyed by TopicPartition using its default equality.
        /// </summary>
        private readonly IReadOnlyDictionary<TopicPartition, AsyncKafkaFuture<DeletedRecords>> _futures;
        /// <summary>
        /// Null when built through the public constructor, which All() uses to choose its path.
        /// With it null, All() combines the wrapped futures. Otherwise it combines these raw
        /// futures into a new AsyncKafkaFutureImpl created with mayCancel: true.
        /// </summary>
        private readonly IReadOnlyList<IKafkaFutureImpl> _nativeFutures;
        private readonly SafeAdminResultHandle _native;

        /// <summary>
        /// Initializes a new <see cref="AsyncDeleteRecordsResult"/> class.
        /// </summary>
        /// <param name="futures">A <see cref="IReadOnlyDictionary{TopicPartition, KafkaFuture}"/> the futures should match the topic partitions.</param>
        public AsyncDeleteRecordsResult(IReadOnlyDictionary<TopicPartition, AsyncKafkaFuture<DeletedRecords>> futures)
        {
            if (futures is null)
            {
                throw new ArgumentNullException(nameof(futures));
            }
            // Copies the input, so later changes to the caller's map do not reach this result.
            // Values are not checked for null.
            var dict = new Dictionary<TopicPartition, AsyncKafkaFuture<DeletedRecords>>(futures.Count);
            foreach (var kvp in futures)
            {
                // Dictionary.Add would also reject a null key. Checking first gives a message that
                // names the futures argument.
                if (kvp.Key is null)
                {
                    throw new ArgumentNullException(nameof(futures), "futures must not contain null");
                }
                dict.Add(kvp.Key, kvp.Value);
            }
            this._futures = dict;
        }

        /// <summary>
        /// The parameter is named lowWatermarks but is stored as _futures, which is what
        /// LowWatermarks() returns.
        /// </summary>
        private AsyncDeleteRecordsResult(
            IReadOnlyDictionary<TopicPartition, AsyncKafkaFuture<DeletedRecords>> lowWatermarks,
            IReadOnlyList<IKafkaFutureImpl> nativeFutures,
            SafeAdminResultHandle native)
        {
            _futures = lowWatermarks;
            _nativeFutures = nativeFutures;
            _native = native;
        }

        internal SafeAdminResultHandle Native => _native;

        /// <summary>
        /// Returns a <see cref="IReadOnlyDictionary{TopicPartition, KafkaFuture}"/> from partition finished deletion requests.
        /// </summary>
        public IReadOnlyDictionary<TopicPartition, AsyncKafkaFuture<DeletedRecords>> LowWatermarks() => _futures;

        /// <summary>
        /// Return a future which succeeds only if all the records deletions succeed.
        /// </summary>
        public AsyncKafkaFuture All()
            => _nativeFutures == null
            ? AsyncAdminFutures.AllOf(_futures.Values)
            : AsyncAdminFutures.Of(FutureState.AllOf(new AsyncKafkaFutureImpl<object>(mayCancel: true), _nativeFutures));

        internal static AsyncDeleteRecordsResult OfClient((
            IReadOnlyDictionary<TopicPartition, IKafkaFutureImpl<DeletedRecords>> futures,
            SafeAdminResultHandle handle) native)
        {
            // Both collections are filled from the same entries in the same order. Each raw future
            // therefore appears once as a wrapper and once in the list.
            var futures = new Dictionary<TopicPartition, AsyncKafkaFuture<DeletedRecords>>(native.futures.Count);
            var nativeFutures = new List<IKafkaFutureImpl>(native.futures.Count);
            foreach (var entry in native.futures)
            {
                futures.Add(entry.Key, AsyncAdminFutures.Of(entry.Value));
                nativeFutures.Add(entry.Value);
            }
            return new AsyncDeleteRecordsResult(futures, nativeFutures, native.handle);
        }
    }
}
