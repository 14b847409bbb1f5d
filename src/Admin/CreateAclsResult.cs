using System.Collections.Generic;
using Confluent.Kafka.Common.Acl;
using Confluent.Kafka.Common;
using Confluent.Kafka.Internal;
using Confluent.Kafka.Internal.Interop;

namespace Confluent.Kafka.Admin
{
    /// <summary>
    /// Holds one future per ACL binding in a create request, together with the native result
    /// handle.
    /// </summary>
    public sealed class CreateAclsResult
    {
        private readonly IReadOnlyDictionary<AclBinding, KafkaFuture> _values;
        private readonly IReadOnlyList<IKafkaFutureImpl> _nativeFutures;
        private readonly SafeAdminResultHandle _native;

        private CreateAclsResult(
            IReadOnlyDictionary<AclBinding, KafkaFuture> values,
            IReadOnlyList<IKafkaFutureImpl> nativeFutures,
            SafeAdminResultHandle native)
        {
            _values = values;
            _nativeFutures = nativeFutures;
            _native = native;
        }

        /// <summary>
        /// A map from ACL bindings to futures which can be used to check the status of the
        /// creation of each binding.
        /// </summary>
        public IReadOnlyDictionary<AclBinding, KafkaFuture> Values() => _values;

        /// <summary>
        /// Each call builds a new combined future over the raw native futures, not over the wrapped
        /// ones.
        /// </summary>
        public KafkaFuture All() => FutureState.AllOf(new KafkaFutureImpl<object>(true), _nativeFutures);

        internal static CreateAclsResult OfClient((IReadOnlyDictionary<AclBinding, IKafkaFutureImpl<object>> result, SafeAdminResultHandle native) native)
        {
            // AclBinding keys use the type's default equality. nativeFutures is filled in the same
            // pass, so it holds the same futures.
            var values = new Dictionary<AclBinding, KafkaFuture>(native.result.Count);
            var nativeFutures = new List<IKafkaFutureImpl>(native.result.Count);
            foreach (var kvp in native.result)
            {
                values.Add(kvp.Key, SyncAdminFutures.Of(kvp.Value));
                nativeFutures.Add(kvp.Value);
            }
            return new CreateAclsResult(values, nativeFutures, native.native);
        }
    }
}
