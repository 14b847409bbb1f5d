/*
 * Holds the outcome of an ACL describe request as one raw future of matching bindings plus the
 * native result handle. It can only be built through OfClient, because the constructor is private,
 * and Values wraps the raw future each time it is called.
 */
using System.Collections.Generic;
using Confluent.Kafka.Common;
using Confluent.Kafka.Common.Acl;
using Confluent.Kafka.Internal;
using Confluent.Kafka.Internal.Interop;

namespace Confluent.Kafka.Admin
{
    /// <summary>
    /// The result of the <see cref="IAsyncAdminClient.DescribeAclsAsync(AclBindingFilter, DescribeAclsOptions)"/> operation.
    /// </summary>
    public sealed class AsyncDescribeAclsResult
    {
        /// <summary>
        /// Stored unwrapped; Values() passes it to AsyncAdminFutures.Of on every call instead of
        /// keeping a wrapper.
        /// </summary>
        private readonly IKafkaFutureImpl<IReadOnlyCollection<AclBinding>> _values;
        private readonly SafeAdminResultHandle _native;

        private AsyncDescribeAclsResult(
            IKafkaFutureImpl<IReadOnlyCollection<AclBinding>> values,
            SafeAdminResultHandle native)
        {
            this._values = values;
            _native = native;
        }

        internal SafeAdminResultHandle Native => _native;

        /// <summary>
        /// Return a future which yields the matching <see cref="AclBinding"/> entries.
        /// </summary>
        public AsyncKafkaFuture<IReadOnlyCollection<AclBinding>> Values() => AsyncAdminFutures.Of(_values);

        /// <summary>
        /// The tuple elements are unnamed, so Item1 must be the bindings future and Item2 the
        /// handle.
        /// </summary>
        internal static AsyncDescribeAclsResult OfClient((IKafkaFutureImpl<IReadOnlyCollection<AclBinding>>, SafeAdminResultHandle) native)
            => new AsyncDescribeAclsResult(native.Item1, native.Item2);
    }
}
