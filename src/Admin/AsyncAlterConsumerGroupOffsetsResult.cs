using Confluent.Kafka.Common;
using Confluent.Kafka.Internal;
using Confluent.Kafka.Internal.Interop;


namespace Confluent.Kafka.Admin
{
    /// <summary>
    ///     The async result of a AlterConsumerGroupOffsets request.
    /// </summary>
    public sealed class AsyncAlterConsumerGroupOffsetsResult
    {
        /// <summary>
        /// Only the native handle is kept. Every future is fetched from it when asked for, never
        /// stored here.
        /// </summary>
        private readonly SafeAdminResultHandle _native;

        private AsyncAlterConsumerGroupOffsetsResult(SafeAdminResultHandle native)
        {
            _native = native;
        }

        internal SafeAdminResultHandle Native => _native;

        /// <summary>
        ///     Returns a future for the given partition's result.
        /// </summary>
        /// <param name="partition">The partition to select</param>
        /// <returns>The given partition's result</returns>
        public AsyncKafkaFuture PartitionResult(TopicPartition partition)
        {
            // Each call queries the native client again and returns a new wrapper, so two calls
            // for one partition give distinct future objects.
            return AsyncAdminFutures.Of<object>(
                NativeAdminClient.AlterConsumerGroupOffsetsPartitionResult(_native, partition, AdminFlavour.Async));
        }

        /// <summary>
        ///     Returns a future which completes once the entire request has
        ///     finished. If the request failed, the future completes with an
        ///     exception.
        /// </summary>
        /// <returns>
        ///     A future, which can be used to check when the operation is
        ///     complete.
        /// </returns>
        public AsyncKafkaFuture All()
        {
            // The Async flavour is passed here, where AlterConsumerGroupOffsetsResult passes Sync
            // for the same call.
            return AsyncAdminFutures.Of<object>(
                NativeAdminClient.AlterConsumerGroupOffsetsAll(_native, AdminFlavour.Async));
        }

        internal static AsyncAlterConsumerGroupOffsetsResult OfClient(SafeAdminResultHandle native)
        {
            return new AsyncAlterConsumerGroupOffsetsResult(native);
        }
    }
}
