using Confluent.Kafka.Common.Security.Token.Delegation;
using Confluent.Kafka.Common;
using Confluent.Kafka.Internal;
using Confluent.Kafka.Internal.Interop;

namespace Confluent.Kafka.Admin
{
    /// <summary>
    /// Holds the single future for a created delegation token together with the admin result
    /// handle, and hands the token out as an async future.
    /// </summary>
    public sealed class AsyncCreateDelegationTokenResult
    {
        private readonly IKafkaFutureImpl<DelegationToken> _token;
        private readonly SafeAdminResultHandle _native;

        private AsyncCreateDelegationTokenResult(IKafkaFutureImpl<DelegationToken> token, SafeAdminResultHandle native)
        {
            _token = token;
            _native = native;
        }

        internal SafeAdminResultHandle Native => _native;

        /// <summary>
        /// Each call wraps the same stored future again, so all returned futures resolve to the
        /// same token.
        /// </summary>
        public AsyncKafkaFuture<DelegationToken> DelegationToken() => AsyncAdminFutures.Of(_token);

        internal static AsyncCreateDelegationTokenResult OfClient((IKafkaFutureImpl<DelegationToken> token, SafeAdminResultHandle native) native)
        {
            return new AsyncCreateDelegationTokenResult(native.token, native.native);
        }
    }
}
