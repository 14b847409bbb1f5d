using Confluent.Kafka.Common;
using Confluent.Kafka.Internal;
using Confluent.Kafka.Internal.Interop;

namespace Confluent.Kafka.Admin
{
    /// <summary>
    /// Result of an end-to-end-asynchronous renew-delegation-token admin request. A
    /// whole-request <see cref="AsyncKafkaFuture{T}"/> of the token's new expiry timestamp.
    /// </summary>
    public sealed class AsyncRenewDelegationTokenResult
    {
        private readonly IKafkaFutureImpl<long> _expiryTimestamp;
        private readonly SafeAdminResultHandle _native;

        private AsyncRenewDelegationTokenResult(
            IKafkaFutureImpl<long> expiryTimestamp,
            SafeAdminResultHandle native)
        {
            _expiryTimestamp = expiryTimestamp;
            _native = native;
        }

        /// <summary>
        /// Returns a future which yields the new expiry timestamp.
        /// </summary>
        public AsyncKafkaFuture<long> ExpiryTimestamp()
            => AsyncAdminFutures.Of(_expiryTimestamp);

        internal static AsyncRenewDelegationTokenResult OfClient(
            (IKafkaFutureImpl<long> ExpiryTimestamp, SafeAdminResultHandle Native) native)
        {
            // The expiry future is stored as given. ExpiryTimestamp returns that same future on every call.
            return new AsyncRenewDelegationTokenResult(native.ExpiryTimestamp, native.Native);
        }
    }
}
