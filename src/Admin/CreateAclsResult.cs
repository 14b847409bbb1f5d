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
        private readonly SafeAdminResultHandle _native;

        private CreateAclsResult(
            IReadOnlyDictionary<AclBinding, KafkaFuture> values,
            SafeAdminResultHandle native)
        {
            _values = values;
            _native = native;
        }

        /// <summary>
        /// A map from ACL bindings to futures which can be used to check the status of the
        /// creation of each binding.
        /// </summary>
        public IReadOnlyDictionary<AclBinding, KafkaFuture> Values() => _values;

        /// <summary>
        /// Each call builds a new combined future.
        /// </summary>
        public KafkaFuture All() => SyncAdminFutures.AllOf(_values.Values);

        internal static CreateAclsResult OfClient((IReadOnlyDictionary<AclBinding, IKafkaFutureImpl<object>> result, SafeAdminResultHandle native) native)
        {
            // AclBinding keys use the type's default equality.
            var values = new Dictionary<AclBinding, KafkaFuture>(native.result.Count);
            foreach (var kvp in native.result)
            {
                values.Add(kvp.Key, SyncAdminFutures.Of(kvp.Value));
            }
            return new CreateAclsResult(values, native.native);
        }
    }
}
