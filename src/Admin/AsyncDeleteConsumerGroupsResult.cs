using System;
using System.Collections.Generic;
using System.Linq;
using Confluent.Kafka.Common;
using Confluent.Kafka.Internal;
using Confluent.Kafka.Internal.Interop;

namespace Confluent.Kafka.Admin
{
    /// <summary>
    /// The result of the <see cref="IAsyncAdminClient.DeleteConsumerGroupsAsync(IEnumerable{string}, DeleteConsumerGroupsOptions)"/> operation.
    /// </summary>
    public sealed class AsyncDeleteConsumerGroupsResult
    {
        /// <summary>
        /// Keys are group ids. OfClient builds this map with ordinal comparison, so "Group-A" and
        /// "group-a" are separate keys. The internal constructor keeps the caller's map as given,
        /// along with its comparer.
        /// </summary>
        private readonly IReadOnlyDictionary<string, AsyncKafkaFuture> _deletedGroups;

        /// <summary>
        /// Stays null when the result comes from the internal constructor; only OfClient supplies a
        /// handle.
        /// </summary>
        private readonly SafeAdminResultHandle _native;

        /// <summary>
        /// Initializes a new <see cref="AsyncDeleteConsumerGroupsResult"/> class.
        /// </summary>
        /// <param name="deletedGroups">A <see cref="IReadOnlyDictionary{String, KafkaFuture}"/> of futures keyed by group id.</param>
        internal AsyncDeleteConsumerGroupsResult(IReadOnlyDictionary<string, AsyncKafkaFuture> deletedGroups)
        {
            // Only this constructor rejects null; the private one stores whatever it is given.
            if (deletedGroups is null)
            {
                throw new ArgumentNullException(nameof(deletedGroups));
            }

            this._deletedGroups = deletedGroups;
        }

        private AsyncDeleteConsumerGroupsResult(
            IReadOnlyDictionary<string, AsyncKafkaFuture> deletedGroups,
            SafeAdminResultHandle native)
        {
            _deletedGroups = deletedGroups;
            _native = native;
        }

        internal SafeAdminResultHandle Native => _native;

        /// <summary>
        /// Returns a <see cref="IReadOnlyDictionary{String, KafkaFuture}"/> of deletion futures keyed by group id.
        /// </summary>
        public IReadOnlyDictionary<string, AsyncKafkaFuture> DeletedGroups() => _deletedGroups;

        /// <summary>
        /// Return a future which succeeds only if all the consumer group deletions succeed.
        /// </summary>
        public AsyncKafkaFuture All()
        {
            // Copies the futures in the map's enumeration order. An empty map gives a zero-length
            // array.
            var deletedGroups = new AsyncKafkaFuture[_deletedGroups.Count];
            var index = 0;
            foreach (var future in _deletedGroups.Values)
            {
                deletedGroups[index++] = future;
            }
            return AsyncKafkaFuture.AllOf(deletedGroups);
        }

        /// <summary>
        /// The one place a handle is attached. Each native future is wrapped once here, so
        /// DeletedGroups() returns the same wrappers on every call.
        /// </summary>
        internal static AsyncDeleteConsumerGroupsResult OfClient((
            IReadOnlyDictionary<string, IKafkaFutureImpl<object>> futures,
            SafeAdminResultHandle handle) native)
        {
            var valuesBuilder = new Dictionary<string, AsyncKafkaFuture>(native.futures.Count, StringComparer.Ordinal);
            foreach (var entry in native.futures)
            {
                // Add throws ArgumentException if two source keys are equal under ordinal
                // comparison.
                valuesBuilder.Add(entry.Key, AsyncAdminFutures.Of(entry.Value));
            }

            return new AsyncDeleteConsumerGroupsResult(valuesBuilder, native.handle);
        }
    }
}
