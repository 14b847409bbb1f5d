using System.Collections.Generic;

using Confluent.Kafka.Common;

using Confluent.Kafka.Internal;
using Confluent.Kafka.Internal.Interop;

namespace Confluent.Kafka.Admin
{
    /// <summary>
    ///     The result of the AdminClient listTopics call.
    /// </summary>
    public sealed class ListTopicsResult
    {
        private readonly KafkaFuture<IReadOnlyDictionary<string, TopicListing>> _future;

        // Keeps the native result alive while this instance is reachable.
        private readonly SafeAdminResultHandle _native;

        /// <summary>
        ///     Initializes a new instance of the <see cref="ListTopicsResult"/> class.
        /// </summary>
        /// <param name="future">KafkaFuture</param>
        /// <param name="native">native pointer</param>
        internal ListTopicsResult(KafkaFuture<IReadOnlyDictionary<string, TopicListing>> future, SafeAdminResultHandle native = null)
        {
            _future = future;
            _native = native;
        }

        /// <summary>
        ///  Gets a future which yields a map of topic names to listings.
        /// </summary>
        /// <returns> KafkaFuture</returns>
        public KafkaFuture<IReadOnlyDictionary<string, TopicListing>> NamesToListings()
        {
            return _future;
        }
        /// <summary>
        ///  Gets a future which yields the topic listings.
        /// </summary>
        /// <returns> KafkaFuture</returns>
        public KafkaFuture<IReadOnlyCollection<TopicListing>> Listings()
        {
            // Copies the values into a new list once the map arrives, so the result is a snapshot
            // and is not tied to the map. Its order is the map's enumeration order.
            return _future.ThenApply(new KafkaFuture.BaseFunction<IReadOnlyDictionary<string, TopicListing>, IReadOnlyCollection<TopicListing>>(
                    map => new List<TopicListing>(map.Values)));
        }
        /// <summary>
        ///  Gets a future which yields the topic names.
        /// </summary>
        /// <returns> KafkaFuture</returns>
        public KafkaFuture<IReadOnlyCollection<string>> Names()
        {
            // Copies the keys the same way, so names and listings share one enumeration order.
            return _future.ThenApply(new KafkaFuture.BaseFunction<IReadOnlyDictionary<string, TopicListing>, IReadOnlyCollection<string>>(
                    map => new List<string>(map.Keys)));
        }
    }
}
