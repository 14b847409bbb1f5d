/*
 * Holds the future of a config-resource listing together with an optional native result handle,
 * and exposes the resources through All. OfClient builds it from a native call's tuple, while the
 * future-only constructor leaves the handle null.
 */
using System.Collections.Generic;
using Confluent.Kafka.Common;
using Confluent.Kafka.Common.Config;
using Confluent.Kafka.Internal;
using Confluent.Kafka.Internal.Interop;

namespace Confluent.Kafka.Admin
{
    public sealed class AsyncListConfigResourcesResult
    {
        private readonly AsyncKafkaFuture<IReadOnlyCollection<ConfigResource>> _future;

        /// <summary>
        /// This is null when the instance came from the future-only constructor; only the private
        /// constructor, reached through OfClient, sets it.
        /// </summary>
        private readonly SafeAdminResultHandle _native;

        internal AsyncListConfigResourcesResult(AsyncKafkaFuture<IReadOnlyCollection<ConfigResource>> future)
        {
            _future = future;
        }

        private AsyncListConfigResourcesResult(
            AsyncKafkaFuture<IReadOnlyCollection<ConfigResource>> future,
            SafeAdminResultHandle native)
        {
            _future = future;
            _native = native;
        }

        internal SafeAdminResultHandle Native => _native;

        public AsyncKafkaFuture<IReadOnlyCollection<ConfigResource>> All()
        {
            // Identity mapping: ThenApply yields a derived future that completes with the same
            // collection as _future.
            return _future.ThenApply<IReadOnlyCollection<ConfigResource>>(resources => resources);
        }

        internal static AsyncListConfigResourcesResult OfClient(
            (IKafkaFutureImpl<IReadOnlyCollection<ConfigResource>> future, SafeAdminResultHandle native) arg)
            => new(AsyncAdminFutures.Of(arg.future), arg.native);
    }
}
