using Confluent.Kafka.Common;
using Confluent.Kafka.Internal;
using Confluent.Kafka.Internal.Interop;

namespace Confluent.Kafka.Admin
{
    /// <summary>
    ///     The result of a ForceTerminateTransaction request.
    /// </summary>
    public sealed class TerminateTransactionResult
    {
        /// <summary>
        /// There is one future for the whole request, with no per-item entries.
        /// </summary>
        private readonly IKafkaFutureImpl<object> _future;
        private readonly SafeAdminResultHandle _native;

        private TerminateTransactionResult(
            IKafkaFutureImpl<object> future,
            SafeAdminResultHandle native)
        {
            _future = future;
            _native = native;
        }

        /// <summary>
        ///     Returns the future which can be used to check whether the
        ///     request completed successfully.
        /// </summary>
        public KafkaFuture Result()
        {
            // The single future is passed to AllOf alone, so the combined future covers only this
            // operation. A new one is built on each call.
            return KafkaFuture.AllOf(SyncAdminFutures.Of(_future));
        }

        internal static TerminateTransactionResult OfClient(
            (IKafkaFutureImpl<object> Future, SafeAdminResultHandle Native) native)
        {
            return new TerminateTransactionResult(native.Future, native.Native);
        }
    }
}
