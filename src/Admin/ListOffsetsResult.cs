using System;
using System.Collections.Generic;
using System.Globalization;

using Confluent.Kafka.Common;
using Confluent.Kafka.Internal;
using Confluent.Kafka.Internal.Interop;

namespace Confluent.Kafka.Admin
{
    /// <summary>
    /// The result of the AdminClient ListOffsets. This is the result returned by AdminClient.ListOffsets.
    /// </summary>
    public sealed class ListOffsetsResult
    {
        /// <summary>
        /// Filled by both constructors.
        /// </summary>
        private readonly IReadOnlyDictionary<TopicPartition, KafkaFuture<ListOffsetsResultInfo>> _futures;
        private readonly SafeAdminResultHandle _native;

        /// <summary>
        /// Initializes a new instance of the <see cref="ListOffsetsResult"/> class.
        /// </summary>
        /// <param name="futures">A dictionary of <see cref="TopicPartition"/> to <see cref="KafkaFuture{T}"/> containing the results of the ListOffsets operation. The futures can later be completed and returned by calling <see cref="PartitionResult(TopicPartition)"/></param>
        public ListOffsetsResult(IReadOnlyDictionary<TopicPartition, KafkaFuture<ListOffsetsResultInfo>> futures)
        {
            if (futures == null)
            {
                throw new ArgumentNullException(nameof(futures));
            }

            // Defensive copy: later changes to the caller's dictionary do not reach this result.
            // The copy uses TopicPartition's default equality whatever comparer the caller used.
            var copy = new Dictionary<TopicPartition, KafkaFuture<ListOffsetsResultInfo>>(futures.Count);

            foreach (var entry in futures)
            {
                // Guards against custom dictionary types that allow a null key.
                if (entry.Key is null)
                {
                    throw new ArgumentNullException(nameof(futures), $"{nameof(futures)} must not contain null");
                }

                // Add throws if two keys are equal under the default equality, which is possible
                // when the caller's dictionary used another comparer. Null values are accepted.
                copy.Add(entry.Key, entry.Value);
            }

            _futures = copy;
        }

        private ListOffsetsResult(
            IReadOnlyDictionary<TopicPartition, KafkaFuture<ListOffsetsResultInfo>> futures,
            SafeAdminResultHandle native)
        {
            _futures = futures;
            _native = native;
        }

        /// <summary>
        /// Return the future for the given TopicPartition
        /// <para>
        /// The future will complete once a <see cref="ListOffsetsResultInfo"/> is yielded.
        /// If the request fails for a given partition, that specific future will fail
        /// </para>
        /// </summary>
        /// <param name="partition">The TopicPartition that corresponds to the future to return</param>
        /// <returns>
        /// A future which completes when the relevant offset is yielded
        /// </returns>
        public KafkaFuture<ListOffsetsResultInfo> PartitionResult(TopicPartition partition)
        {
            // A null partition, a missing key and a null future all give the same "not attempted"
            // error.
            if (partition == null ||
                !_futures.TryGetValue(partition, out var future) ||
                future is null)
            {
                throw new IllegalArgumentException(string.Format(CultureInfo.InvariantCulture, "List Offsets for partition \"{0}\" was not attempted", JavaText.ValueOf(partition)));
            }

            return future;
        }

        /// <summary>
        /// Return a future that yields a map from TopicPartition to ListOffsetsResultInfo.
        /// <para>
        /// If any of the constituent futures fails, the returned future also completes with that
        /// error.
        /// </para>
        /// </summary>
        public KafkaFuture<IReadOnlyDictionary<TopicPartition, ListOffsetsResultInfo>> All()
        {
            return SyncAdminFutures.GatherAll(_futures, EqualityComparer<TopicPartition>.Default);
        }

        internal static ListOffsetsResult OfClient((IReadOnlyDictionary<TopicPartition, IKafkaFutureImpl<ListOffsetsResultInfo>> Futures, SafeAdminResultHandle Native) native)
        {
            return new ListOffsetsResult(SyncAdminFutures.OfEach(native.Futures), native.Native);
        }

        /// <summary>
        /// The offset found for one partition.
        /// </summary>
        public sealed class ListOffsetsResultInfo
        {
            private readonly long _offset;
            private readonly long _timestamp;
            private readonly int? _leaderEpoch;

            /// <param name="offset">The offset found.</param>
            /// <param name="timestamp">The timestamp of the record at that offset.</param>
            /// <param name="leaderEpoch">The leader epoch of the record at that offset, or null if unknown.</param>
            public ListOffsetsResultInfo(long offset, long timestamp, int? leaderEpoch)
            {
                _offset = offset;
                _timestamp = timestamp;
                _leaderEpoch = leaderEpoch;
            }

            /// <returns>The offset found.</returns>
            public long Offset() => _offset;

            /// <returns>The timestamp of the record at that offset.</returns>
            public long Timestamp() => _timestamp;

            /// <returns>The leader epoch of the record at that offset, or null if unknown.</returns>
            public int? LeaderEpoch() => _leaderEpoch;
        }
    }
}
