using Confluent.Kafka.Common;
using Confluent.Kafka.Internal;
using Confluent.Kafka.Internal.Interop;

namespace Confluent.Kafka.Admin
{
    /// <summary>
    /// Result of an expire-delegation-token admin request. A whole-request
    /// <see cref="KafkaFuture{T}"/> of the token's expiry timestamp.
    /// </summary>
    public sealed class ExpireDelegationTokenResult
    {
        private readonly IKafkaFutureImpl<long> _expiryTimestamp;
        private readonly SafeAdminResultHandle _native;

        private ExpireDelegationTokenResult(
            IKafkaFutureImpl<long> expiryTimestamp,
            SafeAdminResultHandle native)
        {
            _expiryTimestamp = expiryTimestamp;
            _native = native;
        }

        /// <summary>
        /// Returns a future which yields expiry timestamp.
        /// </summary>
        public KafkaFuture<long> ExpiryTimestamp()
            => SyncAdminFutures.Of(_expiryTimestamp);

        internal static ExpireDelegationTokenResult OfClient(
            (IKafkaFutureImpl<long> ExpiryTimestamp, SafeAdminResultHandle Native) native)
        {
            // The expiry future is stored as given. ExpiryTimestamp returns that same future on every call.
            return new ExpireDelegationTokenResult(native.ExpiryTimestamp, native.Native);
        }
    }
}
