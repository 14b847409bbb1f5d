/*
 * Maps each group id to a future of that group's classic-group description. The public constructor
 * copies the caller's dictionary into an ordinal-keyed one and rejects null. OfClient wraps the
 * raw per-group futures and keeps the native handle. All waits on every per-group future, then
 * builds one dictionary of descriptions by reading each finished future.
 */
using System;
using System.Collections.Generic;
using Confluent.Kafka.Common;
using Confluent.Kafka.Internal;
using Confluent.Kafka.Internal.Interop;

namespace Confluent.Kafka.Admin
{
    /// <summary>
    /// The result of the <see cref="IAsyncAdminClient.DescribeClassicGroupsAsync(IEnumerable{string}, DescribeClassicGroupsOptions)"/> operation.
    /// </summary>
    public sealed class AsyncDescribeClassicGroupsResult
    {
        private readonly IReadOnlyDictionary<string, AsyncKafkaFuture<ClassicGroupDescription>> _futures;

        private readonly SafeAdminResultHandle _native;

        /// <summary>
        /// Initializes a new <see cref="AsyncDescribeClassicGroupsResult"/> class.
        /// </summary>
        /// <param name="futures">A <see cref="IReadOnlyDictionary{String, KafkaFuture}"/> of description futures keyed by group id.</param>
        public AsyncDescribeClassicGroupsResult(IReadOnlyDictionary<string, AsyncKafkaFuture<ClassicGroupDescription>> futures)
        {
            if (futures == null)
            {
                throw new ArgumentNullException(nameof(futures));
            }

            // Copies the entries into a new dictionary so later changes to the caller's dictionary
            // do not reach this result, and group ids compare ordinally.
            var dict = new Dictionary<string, AsyncKafkaFuture<ClassicGroupDescription>>(futures.Count, StringComparer.Ordinal);
            foreach (var entry in futures)
            {
                dict.Add(entry.Key, entry.Value);
            }

            this._futures = dict;
        }

        private AsyncDescribeClassicGroupsResult(
            IReadOnlyDictionary<string, AsyncKafkaFuture<ClassicGroupDescription>> futures,
            SafeAdminResultHandle native)
        {
            _futures = futures;
            _native = native;
        }

        internal SafeAdminResultHandle Native => _native;

        /// <summary>
        /// Return a <see cref="IReadOnlyDictionary{String, KafkaFuture}"/> of description futures keyed by group id.
        /// </summary>
        public IReadOnlyDictionary<string, AsyncKafkaFuture<ClassicGroupDescription>> DescribedGroups() => _futures;

        /// <summary>
        /// Return a future which yields all group descriptions keyed by group id if all the group descriptions succeed.
        /// </summary>
        public AsyncKafkaFuture<IReadOnlyDictionary<string, ClassicGroupDescription>> All()
        {
            // Captured in a local so the continuation below reads the same dictionary whose values
            // were combined.
            var futures = this._futures;
            // The array is sized to the entry count and filled in the dictionary's value order;
            // only the futures are needed here, because the keys are picked up again in the
            // continuation.
            var valuesArray = new AsyncKafkaFuture<ClassicGroupDescription>[futures.Count];
            var i = 0;
            foreach (var entry in futures.Values)
            {
                valuesArray[i++] = entry;
            }

            // The mapping runs as a continuation of the combined future, so by then every
            // per-group future has completed and its result can be read without waiting.
            return AsyncKafkaFuture.AllOf(valuesArray).ThenApply<IReadOnlyDictionary<string, ClassicGroupDescription>>(() =>
            {
                var descriptions
                    = new Dictionary<string, ClassicGroupDescription>(futures.Count, StringComparer.Ordinal);
                foreach (var entry in futures)
                {
                    // Each description goes in under the same ordinal group id it had in _futures,
                    // so the returned dictionary has exactly the keys of DescribedGroups().
                    descriptions.Add(entry.Key, AsyncAdminFutures.Engine(entry.Value).GetNowUnwrapped(null));
                }
                return descriptions;
            });
        }

        /// <summary>
        /// Item1 maps group ids to raw futures and Item2 is the native handle. Each raw future is
        /// wrapped once here, so DescribedGroups() returns the same wrappers on every call.
        /// </summary>
        internal static AsyncDescribeClassicGroupsResult OfClient((IReadOnlyDictionary<string, IKafkaFutureImpl<ClassicGroupDescription>>, SafeAdminResultHandle) native)
        {
            var futuresBuilder = new Dictionary<string, AsyncKafkaFuture<ClassicGroupDescription>>(native.Item1.Count, StringComparer.Ordinal);
            foreach (var entry in native.Item1)
            {
                futuresBuilder.Add(entry.Key, AsyncAdminFutures.Of(entry.Value));
            }

            // The private constructor stores the freshly built dictionary directly, without the
            // copy or null check of the public one.
            return new AsyncDescribeClassicGroupsResult(futuresBuilder, native.Item2);
        }
    }
}
