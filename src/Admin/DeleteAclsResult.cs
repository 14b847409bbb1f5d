using System;
using System.Collections.Generic;
using System.Linq;
using Confluent.Kafka.Common;
using Confluent.Kafka.Common.Acl;
using Confluent.Kafka.Common.Errors;
using Confluent.Kafka.Internal;
using Confluent.Kafka.Internal.Interop;

namespace Confluent.Kafka.Admin
{
    /// <summary>
    ///   Result of a DeleteAcls request.
    /// </summary>
    public sealed class DeleteAclsResult
    {
        /// <summary>
        /// Keys use AclBindingFilter's own equality, since OfClient passes no comparer.
        /// </summary>
        private readonly IReadOnlyDictionary<AclBindingFilter, KafkaFuture<FilterResults>> _values;

        // Retained native futures, one per filter, for All() (see below).
        private readonly IReadOnlyDictionary<AclBindingFilter, IKafkaFutureImpl<FilterResults>> _nativeFutures;

        // Retained native result, exposed through Native.
        private readonly SafeAdminResultHandle _native;

        private DeleteAclsResult(
            IReadOnlyDictionary<AclBindingFilter, KafkaFuture<FilterResults>> values,
            IReadOnlyDictionary<AclBindingFilter, IKafkaFutureImpl<FilterResults>> nativeFutures,
            SafeAdminResultHandle native)
        {
            _values = values;
            _nativeFutures = nativeFutures;
            _native = native;
        }

        /// <summary>
        ///   The retained native deleteAcls result, or null.
        /// </summary>
        internal SafeAdminResultHandle Native
        {
            get { return _native; }
        }

        /// <summary>
        ///   A map from request filter to futures which can be used to check the status of
        ///   individual deletions.
        /// </summary>
        public IReadOnlyDictionary<AclBindingFilter, KafkaFuture<FilterResults>> Values()
        {
            return _values;
        }

        /// <summary>
        ///   Returns a future that yields all AclBindings that were deleted by the request.
        /// </summary>
        public KafkaFuture<IReadOnlyCollection<AclBinding>> All()
        {
            // The future yields the deleted bindings of every filter, flattened into one
            // collection.
            return SyncAdminFutures.Of<IReadOnlyCollection<AclBinding>>(
                AllOf(new KafkaFutureImpl<object>(true), _nativeFutures));
        }

        // Completes once every per-filter future has settled; the gather carries the filter keys
        // (which is why it is generic over the key) and completes the given future.
        internal static IKafkaFutureImpl<IReadOnlyCollection<AclBinding>> AllOf(
            IKafkaFutureImpl<object> all,
            IReadOnlyDictionary<AclBindingFilter, IKafkaFutureImpl<FilterResults>> futures)
        {
            // The filter keys are matched with default equality. Once everything resolves, the
            // keyed outcomes are flattened into one list of bindings.
            return FutureState.GatherAll(all, futures, EqualityComparer<AclBindingFilter>.Default)
                .ThenApplyFunc(resolved => AclBindings(futures.Keys, resolved));
        }

        // Assembles the public deleteAcls result over the futures the DeleteAcls method retained.
        internal static DeleteAclsResult OfClient(
            (IReadOnlyDictionary<AclBindingFilter, IKafkaFutureImpl<FilterResults>> Futures, SafeAdminResultHandle Result) native)
        {
            // With no comparer, AclBindingFilter's Equals and GetHashCode decide whether two
            // filters are the same key.
            var values = new Dictionary<AclBindingFilter, KafkaFuture<FilterResults>>(native.Futures.Count);
            foreach (var entry in native.Futures)
            {
                values.Add(entry.Key, SyncAdminFutures.Of(entry.Value));
            }
            // The caller's map is kept as is, not copied, and later serves as the gather input for
            // All().
            return new DeleteAclsResult(values, native.Futures, native.Result);
        }

        /// <summary>
        ///   Expands the per-filter results in request order, throwing the first per-filter
        ///   exception in that order. Every gathered outcome is present by the time this runs.
        /// </summary>
        private static IReadOnlyCollection<AclBinding> AclBindings(
            IEnumerable<AclBindingFilter> filters,
            IReadOnlyDictionary<AclBindingFilter, FilterResults> resolved)
        {
            var bindings = new List<AclBinding>();
            // Output order follows the key enumeration of the map passed to AllOf.
            foreach (var filter in filters)
            {
                // Every filter must appear in resolved, or the indexer throws
                // KeyNotFoundException.
                foreach (var result in resolved[filter].Values())
                {
                    ApiException exception = result.Exception();
                    if (exception != null)
                    {
                        // The first failure in filter order ends the expansion, and the bindings
                        // collected so far are dropped.
                        throw exception;
                    }
                    // Binding() is null when no ACL matched a filter, so the list can hold null
                    // entries.
                    bindings.Add(result.Binding());
                }
            }
            return bindings;
        }

        /// <summary>
        ///   The result of deleting an ACL binding: the deleted binding, or null if no ACL matched
        ///   the filter, and the error if the deletion failed.
        /// </summary>
        public sealed class FilterResult
        {
            private readonly AclBinding _binding;
            private readonly ApiException _exception;

            /// <summary>
            /// Neither argument is checked, so either may be null.
            /// </summary>
            internal FilterResult(AclBinding binding, ApiException exception)
            {
                _binding = binding;
                _exception = exception;
            }

            /// <returns>
            ///   The deleted binding, or null if no ACL matched the filter.
            /// </returns>
            public AclBinding Binding()
            {
                return _binding;
            }

            /// <returns>
            ///   The error thrown while deleting a binding, or null if successful.
            /// </returns>
            public ApiException Exception()
            {
                return _exception;
            }
        }

        /// <summary>
        ///   The result of deleting all ACL bindings matching a filter.
        /// </summary>
        public sealed class FilterResults
        {
            private readonly IReadOnlyList<FilterResult> _values;

            internal FilterResults(IReadOnlyList<FilterResult> values)
            {
                // The list is stored as given, not copied.
                _values = values;
            }

            /// <returns>
            ///   The individual ACL deletion results.
            /// </returns>
            public IReadOnlyList<FilterResult> Values()
            {
                return _values;
            }
        }
    }
}
