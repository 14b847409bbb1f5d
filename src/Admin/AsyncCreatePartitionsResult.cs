/*
 * Maps each topic in a partition-creation request to an async future and offers one combined
 * future. OfClient produces an ordinal-keyed dictionary of wrapped futures for Values and a list
 * of the raw native futures, which All combines with FutureState.AllOf; the admin result handle is
 * kept for Native.
 */
using System;
using System.Collections.Generic;
using Confluent.Kafka.Common;
using Confluent.Kafka.Internal;
using Confluent.Kafka.Internal.Interop;

namespace Confluent.Kafka.Admin
{
    public sealed class AsyncCreatePartitionsResult
    {
        /// <summary>
        /// Topic names are compared ordinally, so lookups are case-sensitive.
        /// </summary>
        private readonly IReadOnlyDictionary<string, AsyncKafkaFuture> _values;
        private readonly IReadOnlyList<IKafkaFutureImpl> _nativeFutures;
        private readonly SafeAdminResultHandle _native;

        private AsyncCreatePartitionsResult(
            IReadOnlyDictionary<string, AsyncKafkaFuture> values,
            IReadOnlyList<IKafkaFutureImpl> nativeFutures,
            SafeAdminResultHandle native)
        {
            _values = values;
            _nativeFutures = nativeFutures;
            _native = native;
        }

        internal SafeAdminResultHandle Native => _native;

        public IReadOnlyDictionary<string, AsyncKafkaFuture> Values() => _values;

        /// <summary>
        /// All allocates a new combining future on every call.
        /// </summary>
        public AsyncKafkaFuture All() => AsyncAdminFutures.Of(FutureState.AllOf(new AsyncKafkaFutureImpl<object?>(), _nativeFutures));

        internal static AsyncCreatePartitionsResult OfClient((IReadOnlyDictionary<string, IKafkaFutureImpl<object?>> result, SafeAdminResultHandle native) native)
        {
            var values = new Dictionary<string, AsyncKafkaFuture>(native.result.Count, StringComparer.Ordinal);
            var nativeFutures = new List<IKafkaFutureImpl>(native.result.Count);
            // Each topic's native future is both wrapped for Values and kept raw for All.
            foreach (var kvp in native.result)
            {
                values.Add(kvp.Key, AsyncAdminFutures.Of(kvp.Value));
                nativeFutures.Add(kvp.Value);
            }
            return new AsyncCreatePartitionsResult(values, nativeFutures, native.native);
        }
    }
}
