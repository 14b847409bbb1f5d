using System;
using System.Collections.Generic;
using Confluent.Kafka.Common;
using Confluent.Kafka.Internal;
using Confluent.Kafka.Internal.Interop;

namespace Confluent.Kafka.Admin
{
    /// <summary>
    ///   Result of a DeleteConsumerGroups request.
    /// </summary>
    public sealed class DeleteConsumerGroupsResult
    {
        private readonly IReadOnlyDictionary<string, KafkaFuture> _deletedGroups;

        // Retained native result, exposed through Native.
        private readonly SafeAdminResultHandle _native;

        /// <summary>
        /// Null is rejected on this path. The private constructor performs no check.
        /// </summary>
        internal DeleteConsumerGroupsResult(IReadOnlyDictionary<string, KafkaFuture> deletedGroups)
        {
            if (deletedGroups == null)
            {
                throw new ArgumentNullException("deletedGroups");
            }
            _deletedGroups = deletedGroups;
        }

        /// <summary>
        /// No null check here, because OfClient always passes a dictionary it has just built.
        /// </summary>
        private DeleteConsumerGroupsResult(IReadOnlyDictionary<string, KafkaFuture> deletedGroups, SafeAdminResultHandle native)
        {
            _deletedGroups = deletedGroups;
            _native = native;
        }

        /// <summary>
        ///   The retained native deleteConsumerGroups result, or null.
        /// </summary>
        internal SafeAdminResultHandle Native
        {
            get { return _native; }
        }

        /// <summary>
        ///   A dictionary from string to KafkaFuture containing individual results for deleted
        ///   groups.
        /// </summary>
        public IReadOnlyDictionary<string, KafkaFuture> DeletedGroups()
        {
            return _deletedGroups;
        }

        /// <summary>
        ///   A future that completes when all groups are deleted.
        /// </summary>
        public KafkaFuture All()
        {
            // The values are snapshotted into an array sized to the map. An empty map gives an
            // empty array.
            var futures = new KafkaFuture[_deletedGroups.Count];
            int i = 0;
            foreach (var future in _deletedGroups.Values)
            {
                futures[i++] = future;
            }
            return KafkaFuture.AllOf(futures);
        }

        // Assembles the public deleteConsumerGroups result over the futures the DeleteConsumerGroups
        // method retained.
        internal static DeleteConsumerGroupsResult OfClient((IReadOnlyDictionary<string, IKafkaFutureImpl<object>> Futures, SafeAdminResultHandle Result) native)
        {
            // Group ids are keyed by exact characters, independent of culture.
            var values = new Dictionary<string, KafkaFuture>(native.Futures.Count, System.StringComparer.Ordinal);
            foreach (var entry in native.Futures)
            {
                values.Add(entry.Key, SyncAdminFutures.Of(entry.Value));
            }
            return new DeleteConsumerGroupsResult(values, native.Result);
        }
    }
}
