/*
 * Exposes ACL deletion results as one typed future per AclBindingFilter, each resolving to that
 * filter's FilterResults, plus a combined future that yields the deleted bindings. OfClient wraps
 * each native future for Values and also keeps the client's dictionary of raw futures itself. All
 * passes those raw futures to DeleteAclsResult.AllOf, which produces the collection of AclBinding.
 */
using System;
using System.Collections.Generic;
using Confluent.Kafka.Common.Acl;
using Confluent.Kafka.Common;
using Confluent.Kafka.Internal;
using Confluent.Kafka.Internal.Interop;

namespace Confluent.Kafka.Admin
{
    public sealed class AsyncDeleteAclsResult
    {
        /// <summary>
        /// Typed wrappers keyed by filter, so callers can read each filter's FilterResults on its
        /// own.
        /// </summary>
        private readonly IReadOnlyDictionary<AclBindingFilter, AsyncKafkaFuture<DeleteAclsResult.FilterResults>> _futures;
        /// <summary>
        /// Holds the very dictionary the client returned, not a copy, and All reads it directly.
        /// </summary>
        private readonly IReadOnlyDictionary<AclBindingFilter, IKafkaFutureImpl<DeleteAclsResult.FilterResults>>? _nativeFutures;
        private readonly SafeAdminResultHandle? _native;

        private AsyncDeleteAclsResult(
            IReadOnlyDictionary<AclBindingFilter, AsyncKafkaFuture<DeleteAclsResult.FilterResults>> futures,
            IReadOnlyDictionary<AclBindingFilter, IKafkaFutureImpl<DeleteAclsResult.FilterResults>>? nativeFutures,
            SafeAdminResultHandle native)
        {
            _futures = futures;
            _nativeFutures = nativeFutures;
            _native = native;
        }

        internal SafeAdminResultHandle Native => _native!;

        public IReadOnlyDictionary<AclBindingFilter, AsyncKafkaFuture<DeleteAclsResult.FilterResults>> Values() => _futures;

        /// <summary>
        /// Each call builds a new combined future from the raw per-filter futures instead of from
        /// the wrapped ones in _futures.
        /// </summary>
        public AsyncKafkaFuture<IReadOnlyCollection<AclBinding>> All() => AsyncAdminFutures.Of(DeleteAclsResult.AllOf(new AsyncKafkaFutureImpl<object?>(), _nativeFutures!));

        internal static AsyncDeleteAclsResult OfClient((IReadOnlyDictionary<AclBindingFilter, IKafkaFutureImpl<DeleteAclsResult.FilterResults>> result, SafeAdminResultHandle native) native)
        {
            var futures = new Dictionary<AclBindingFilter, AsyncKafkaFuture<DeleteAclsResult.FilterResults>>(native.result.Count);
            foreach (var kvp in native.result)
            {
                // The explicit type argument keeps the FilterResults type on each wrapped future,
                // so Values stays strongly typed.
                futures.Add(kvp.Key, AsyncAdminFutures.Of<DeleteAclsResult.FilterResults>(kvp.Value));
            }
            // Only the wrapped dictionary is newly built; the raw result is passed through
            // unchanged.
            return new AsyncDeleteAclsResult(futures, native.result, native.native);
        }
    }
}
