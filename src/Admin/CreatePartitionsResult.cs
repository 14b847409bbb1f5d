using System;
using System.Collections.Generic;
using System.Linq;
using Confluent.Kafka.Common;
using Confluent.Kafka.Internal;
using Confluent.Kafka.Internal.Interop;

namespace Confluent.Kafka.Admin
{
    /// <summary>
    ///   Result of a CreatePartitions request.
    /// </summary>
    public sealed class CreatePartitionsResult
    {
        /// <summary>
        /// Keys are topic names compared ordinally. Each value wraps the same native future that
        /// _nativeFutures holds for that topic.
        /// </summary>
        private readonly IReadOnlyDictionary<string, KafkaFuture> _values;

        // Retained native futures, one per topic, for All() (see below).
        private readonly IReadOnlyList<IKafkaFutureImpl> _nativeFutures;

        // Retained native result, exposed through Native.
        private readonly SafeAdminResultHandle _native;

        private CreatePartitionsResult(
            IReadOnlyDictionary<string, KafkaFuture> values,
            IReadOnlyList<IKafkaFutureImpl> nativeFutures,
            SafeAdminResultHandle native)
        {
            _values = values;
            _nativeFutures = nativeFutures;
            _native = native;
        }

        /// <summary>
        ///   The retained native createPartitions result, or null.
        /// </summary>
        internal SafeAdminResultHandle Native
        {
            get { return _native; }
        }

        /// <summary>
        ///   A dictionary from topic name to future indicating success.
        /// </summary>
        public IReadOnlyDictionary<string, KafkaFuture> Values()
        {
            return _values;
        }

        /// <summary>
        ///   A future that completes when all the topics' partitions have been created.
        /// </summary>
        public KafkaFuture All()
        {
            // The first argument is a new pending future that AllOf completes once every per-topic
            // future has settled.
            return FutureState.AllOf(new KafkaFutureImpl<object>(true), _nativeFutures);
        }

        // Assembles the public createPartitions result over the futures the CreatePartitions method
        // retained.
        internal static CreatePartitionsResult OfClient((IReadOnlyDictionary<string, IKafkaFutureImpl<object>> Futures, SafeAdminResultHandle Result) native)
        {
            // Ordinal comparison means topic names match by exact characters, whatever the current
            // culture.
            var values = new Dictionary<string, KafkaFuture>(native.Futures.Count, StringComparer.Ordinal);
            var nativeFutures = new List<IKafkaFutureImpl>(native.Futures.Count);
            // Both collections are filled in one pass, so values and nativeFutures hold the same
            // futures in the same enumeration order.
            foreach (var entry in native.Futures)
            {
                values.Add(entry.Key, SyncAdminFutures.Of(entry.Value));
                nativeFutures.Add(entry.Value);
            }
            return new CreatePartitionsResult(values, nativeFutures, native.Result);
        }
    }
}
