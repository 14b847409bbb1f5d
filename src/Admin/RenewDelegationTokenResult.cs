using Confluent.Kafka.Common;
using Confluent.Kafka.Internal;
using Confluent.Kafka.Internal.Interop;

namespace Confluent.Kafka.Admin
{
    /// <summary>
    /// Result of a renew-delegation-token admin request. A whole-request
    /// <see cref="KafkaFuture{T}"/> of the token's new expiry timestamp.
    /// </summary>
    public sealed class RenewDelegationTokenResult
    {
        private readonly IKafkaFutureImpl<long> _expiryTimestamp;
        private readonly SafeAdminResultHandle _native;

        private RenewDelegationTokenResult(
            IKafkaFutureImpl<long> expiryTimestamp,
            SafeAdminResultHandle native)
        {
            _expiryTimestamp = expiryTimestamp;
            _native = native;
        }

        /// <summary>
        /// Returns a future which yields the new expiry timestamp.
        /// </summary>
        public KafkaFuture<long> ExpiryTimestamp()
            => SyncAdminFutures.Of(_expiryTimestamp);

        internal static RenewDelegationTokenResult OfClient(
            (IKafkaFutureImpl<long> ExpiryTimestamp, SafeAdminResultHandle Native) native)
        {
            // The expiry future is stored as given. ExpiryTimestamp returns that same future on every call.
            return new RenewDelegationTokenResult(native.ExpiryTimestamp, native.Native);
        }
    }
}
