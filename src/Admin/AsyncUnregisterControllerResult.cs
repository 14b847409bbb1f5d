using Confluent.Kafka.Common;
using Confluent.Kafka.Internal;
using Confluent.Kafka.Internal.Interop;


namespace Confluent.Kafka.Admin
{
    /// <summary>
    ///     The async result of an UnregisterController request.
    /// </summary>
    public sealed class AsyncUnregisterControllerResult
    {
        /// <summary>
        /// There is one future for the whole request, with no per-item entries.
        /// </summary>
        private readonly IKafkaFutureImpl<object> _future;
        private readonly SafeAdminResultHandle _native;

        private AsyncUnregisterControllerResult(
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
        public AsyncKafkaFuture All()
        {
            // The single future is wrapped and passed to AllOf as a one-element array, so the
            // combined future covers only this operation. A new wrapper is built on each call.
            return AsyncKafkaFuture.AllOf<object>(new[] { AsyncAdminFutures.Of<object>(_future) });
        }

        internal static AsyncUnregisterControllerResult OfClient(
            (IKafkaFutureImpl<object> Future, SafeAdminResultHandle Native) native)
        {
            return new AsyncUnregisterControllerResult(native.Future, native.Native);
        }
    }
}
