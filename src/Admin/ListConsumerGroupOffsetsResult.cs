using System;
using System.Collections.Generic;
using System.Linq;

using Confluent.Kafka.Common;
using Confluent.Kafka.Consumer;
using Confluent.Kafka.Internal;
using Confluent.Kafka.Internal.Interop;

namespace Confluent.Kafka.Admin
{
    /// <summary>
    ///     The result of the AdminClient listConsumerGroupOffsets call.
    /// </summary>
    public sealed class ListConsumerGroupOffsetsResult
    {
        /// <summary>
        /// Holds one future per requested group id. Entries built by OfClient compare group ids
        /// ordinally.
        /// </summary>
        private readonly IReadOnlyDictionary<string, KafkaFuture<IReadOnlyDictionary<TopicPartition, OffsetAndMetadata>>> _futures;
        private readonly SafeAdminResultHandle _native;

        private ListConsumerGroupOffsetsResult(
            IReadOnlyDictionary<string, KafkaFuture<IReadOnlyDictionary<TopicPartition, OffsetAndMetadata>>> futures,
            SafeAdminResultHandle native)
        {
            _futures = futures;
            _native = native;
        }

        /// <summary>
        /// Return a future which yields a map of topic partitions to OffsetAndMetadata objects.
        /// If any of the requests completes exceptionally, then the future returned
        /// by this method will also complete exceptionally.
        ///
        /// This method is supported only if offset fetches for a single group were requested.
        /// If multiple group offset fetches were requested, then <see cref="PartitionsToOffsetAndMetadata(System.String)" />
        /// must be used instead.
        /// </summary>
        /// <returns>a future which yields a map of topic partitions to OffsetAndMetadata objects</returns>
        /// <exception cref="IllegalStateException">if more than one group offset fetch request was sent</exception>
        public KafkaFuture<IReadOnlyDictionary<TopicPartition, OffsetAndMetadata>> PartitionsToOffsetAndMetadata()
        {
            // Any count other than one throws, including zero groups, not only the multi-group
            // case.
            if (_futures.Count != 1)
            {
                throw new IllegalStateException("Offsets from multiple consumer groups were requested. " +
                    "Use partitionsToOffsetAndMetadata(groupId) instead to get future for a specific group.");
            }

            return _futures.Values.First();
        }

        /// <summary>
        /// If offset fetches for multiple consumer groups were requested, this method can be
        /// used to retrieve the map of topic partitions to OffsetAndMetadata objects for a
        /// specific group. If any of the requests completes exceptionally, then the future
        /// returned by this method will also complete exceptionally.
        /// </summary>
        /// <param name="groupId">The group id of the fetch request for which to return offsets.</param>
        /// <returns>a future which yields a map of topic partitions to OffsetAndMetadata objects</returns>
        /// <exception cref="IllegalArgumentException">if the group id was not included in the original request</exception>
        public KafkaFuture<IReadOnlyDictionary<TopicPartition, OffsetAndMetadata>> PartitionsToOffsetAndMetadata(string groupId)
        {
            // Null is tested first because a dictionary lookup with a null key throws
            // ArgumentNullException. JavaText.ValueOf renders the null for the message.
            if (groupId == null || !_futures.TryGetValue(groupId, out var future))
            {
                throw new IllegalArgumentException($"Offsets for consumer group '{JavaText.ValueOf(groupId)}' were not requested.");
            }

            return future;
        }

        /// <summary>
        /// Return a future which yields all Map&lt;String, Map&lt;TopicPartition, OffsetAndMetadata&gt;&gt; objects,
        /// if requests for all the groups succeed.
        /// If any of the requests fails, then the future returned by this method will also fail
        /// </summary>
        public KafkaFuture<IReadOnlyDictionary<string, IReadOnlyDictionary<TopicPartition, OffsetAndMetadata>>> All()
        {
            // Ordinal comparison matches the dictionary built in OfClient, so group ids that
            // differ only in case stay distinct.
            return SyncAdminFutures.GatherAll(_futures, StringComparer.Ordinal);
        }

        internal static ListConsumerGroupOffsetsResult OfClient((IReadOnlyDictionary<string, IKafkaFutureImpl<IReadOnlyDictionary<TopicPartition, OffsetAndMetadata>>> Futures, SafeAdminResultHandle native) native)
        {
            // Each internal future is wrapped once here. Every later call then returns the same
            // public future for a group.
            return new ListConsumerGroupOffsetsResult(SyncAdminFutures.OfEach(native.Futures, StringComparer.Ordinal), native.native);
        }
    }
}
