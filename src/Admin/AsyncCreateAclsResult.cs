/*
 * Presents the outcome of ACL creation as one async future per AclBinding plus a combined future.
 * OfClient copies the client's result into a dictionary of wrapped futures for Values and a list
 * of the raw native futures for All, which merges them through FutureState.AllOf. The admin result
 * handle is kept for internal use through Native.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Confluent.Kafka.Common.Acl;
using Confluent.Kafka.Common;
using Confluent.Kafka.Internal;
using Confluent.Kafka.Internal.Interop;

namespace Confluent.Kafka.Admin
{
    public sealed class AsyncCreateAclsResult
    {
        /// <summary>
        /// Uses AclBinding's default equality for lookups, because OfClient supplies no comparer.
        /// </summary>
        private readonly IReadOnlyDictionary<AclBinding, AsyncKafkaFuture> _values;
        private readonly IReadOnlyList<IKafkaFutureImpl> _nativeFutures;
        private readonly SafeAdminResultHandle _native;

        private AsyncCreateAclsResult(
            IReadOnlyDictionary<AclBinding, AsyncKafkaFuture> values,
            IReadOnlyList<IKafkaFutureImpl> nativeFutures,
            SafeAdminResultHandle native)
        {
            _values = values;
            _nativeFutures = nativeFutures;
            _native = native;
        }

        internal SafeAdminResultHandle Native => _native;

        public IReadOnlyDictionary<AclBinding, AsyncKafkaFuture> Values() => _values;

        /// <summary>
        /// Each call yields a new combined future built over the same native futures.
        /// </summary>
        public AsyncKafkaFuture All() => AsyncAdminFutures.Of(FutureState.AllOf(new AsyncKafkaFutureImpl<object?>(), _nativeFutures));

        internal static AsyncCreateAclsResult OfClient((IReadOnlyDictionary<AclBinding, IKafkaFutureImpl<object?>> result, SafeAdminResultHandle native) native)
        {
            var values = new Dictionary<AclBinding, AsyncKafkaFuture>(native.result.Count);
            var nativeFutures = new List<IKafkaFutureImpl>(native.result.Count);
            // Wrapped and raw forms of each future are recorded together, keeping Values and All
            // in step.
            foreach (var kvp in native.result)
            {
                values.Add(kvp.Key, AsyncAdminFutures.Of(kvp.Value));
                nativeFutures.Add(kvp.Value);
            }
            return new AsyncCreateAclsResult(values, nativeFutures, native.native);
        }
    }
}
