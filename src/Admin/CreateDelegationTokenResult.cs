/*
 * Holds the client's future for a created delegation token together with its native result handle.
 * OfClient unpacks the client's tuple into the private constructor, and DelegationToken wraps the
 * stored future through SyncAdminFutures.Of each time it is called.
 */
using Confluent.Kafka.Common.Security.Token.Delegation;
using Confluent.Kafka.Common;
using Confluent.Kafka.Internal;
using Confluent.Kafka.Internal.Interop;

namespace Confluent.Kafka.Admin
{
    public sealed class CreateDelegationTokenResult
    {
        private readonly IKafkaFutureImpl<DelegationToken> _token;
        private readonly SafeAdminResultHandle _native;

        private CreateDelegationTokenResult(IKafkaFutureImpl<DelegationToken> token, SafeAdminResultHandle native)
        {
            _token = token;
            _native = native;
        }

        /// <summary>
        /// Returns a future which yields the created token.
        /// </summary>
        public KafkaFuture<DelegationToken> DelegationToken() => SyncAdminFutures.Of(_token);

        /// <summary>
        /// Both tuple parts are stored as given; the token future is wrapped only later, in
        /// DelegationToken.
        /// </summary>
        internal static CreateDelegationTokenResult OfClient((IKafkaFutureImpl<DelegationToken> token, SafeAdminResultHandle native) native)
        {
            return new CreateDelegationTokenResult(native.token, native.native);
        }
    }
}
