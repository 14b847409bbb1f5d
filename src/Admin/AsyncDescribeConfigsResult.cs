using System.Collections.Generic;
using Confluent.Kafka.Common;
using Confluent.Kafka.Common.Config;
using Confluent.Kafka.Internal;
using Confluent.Kafka.Internal.Interop;

namespace Confluent.Kafka.Admin
{
    /// <summary>
    /// The result of the <see cref="IAdminClient.DescribeConfigsAsync(IEnumerable{ConfigResource}, DescribeConfigsOptions)"/> operation.
    /// </summary>
    public sealed class AsyncDescribeConfigsResult
    {

        /// <summary>
        /// Wrappers are built once in the constructor over the same keys as _nativeValues, so
        /// Values() always returns the same instances.
        /// </summary>
        private readonly IReadOnlyDictionary<ConfigResource, AsyncKafkaFuture<Config>> _futures;

        /// <summary>
        /// Default ConfigResource equality, so keys match through ConfigResource's Equals and
        /// GetHashCode.
        /// </summary>
        private readonly IEqualityComparer<ConfigResource> _comparer;

        /// <summary>
        /// All() gathers from these raw futures, not from the wrappers, into a new
        /// AsyncKafkaFutureImpl created with mayCancel: true.
        /// </summary>
        private readonly IReadOnlyDictionary<ConfigResource, IKafkaFutureImpl<Config>> _nativeValues;

        private readonly Internal.Interop.SafeAdminResultHandle _native;

        /// <summary>
        /// nativeValues must not be null, because its Count is read first.
        /// </summary>
        private AsyncDescribeConfigsResult(IReadOnlyDictionary<ConfigResource, IKafkaFutureImpl<Config>> nativeValues,
            Internal.Interop.SafeAdminResultHandle native)
        {
            var comparer = EqualityComparer<ConfigResource>.Default;
            var futures = new Dictionary<ConfigResource, AsyncKafkaFuture<Config>>(nativeValues.Count, comparer);
            foreach (var entry in nativeValues)
            {
                // Add throws ArgumentException if two keys are equal under the default comparer.
                futures.Add(entry.Key, AsyncAdminFutures.Of(entry.Value));
            }
            this._futures = futures;
            this._comparer = comparer;
            // Kept as given rather than copied.
            this._nativeValues = nativeValues;
            _native = native;
        }

        internal SafeAdminResultHandle Native => _native;

        /// <summary>
        /// Return a <see cref="IReadOnlyDictionary{ConfigResource, KafkaFuture}"/> from configurations resources request.
        /// </summary>
        public IReadOnlyDictionary<ConfigResource, AsyncKafkaFuture<Config>> Values() => _futures;

        /// <summary>
        /// Return a future of all <see cref="ConfigResource"/> and <see cref="Config"/> pairs.
        /// </summary>
        public AsyncKafkaFuture<IReadOnlyDictionary<ConfigResource, Config>> All()
            => AsyncAdminFutures.Of(
                FutureState.GatherAll<ConfigResource, Config>(
                    new AsyncKafkaFutureImpl<object>(mayCancel: true),
                    _nativeValues,
                    _comparer));

        internal static AsyncDescribeConfigsResult OfClient((IReadOnlyDictionary<ConfigResource, IKafkaFutureImpl<Config>> futures,
            SafeAdminResultHandle handle) native)
            => new AsyncDescribeConfigsResult(native.futures, native.handle);
    }
}
