using Confluent.Kafka.Common;
using Confluent.Kafka.Internal;
using Confluent.Kafka.Internal.Interop;


namespace Confluent.Kafka.Admin
{
    /// <summary>
    ///     Options for the AlterConsumerGroupOffsets operation.
    /// </summary>
    public sealed class AlterConsumerGroupOffsetsOptions
    {
        internal OptionSetters Setters { get; } = new OptionSetters();

        private int? _timeoutMs;

        /// <summary>
        ///     The overall request timeout. Null = broker default.
        /// </summary>
        public int? TimeoutMs() => _timeoutMs;

        /// <summary>
        ///     The overall request timeout. Null = broker default.
        /// </summary>
        public AlterConsumerGroupOffsetsOptions TimeoutMs(int? timeoutMs)
        {
            this._timeoutMs = timeoutMs;
            // Ran is called even when timeoutMs is null, so clearing the timeout is recorded like
            // any other set.
            Setters.Ran(nameof(TimeoutMs));
            return this;
        }
    }

    /// <summary>
    ///     The result of a AlterConsumerGroupOffsets request.
    /// </summary>
    public sealed class AlterConsumerGroupOffsetsResult
    {
        /// <summary>
        /// No futures are held. Each method asks the native handle for a fresh one.
        /// </summary>
        private readonly SafeAdminResultHandle _native;

        private AlterConsumerGroupOffsetsResult(SafeAdminResultHandle native)
        {
            _native = native;
        }

        internal SafeAdminResultHandle Native => _native;

        /// <summary>
        ///     Returns a future for the given partition's result.
        /// </summary>
        /// <param name="partition">The partition to select</param>
        /// <returns>The given partition's result</returns>
        public KafkaFuture PartitionResult(TopicPartition partition)
        {
            // Each call queries the native handle again with the Sync flavour and wraps a new
            // future. Nothing is cached between calls.
            return SyncAdminFutures.Of<object>(
                NativeAdminClient.AlterConsumerGroupOffsetsPartitionResult(_native, partition, AdminFlavour.Sync));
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
        public KafkaFuture All()
        {
            // This is built by a separate native call on every invocation. It is not derived from
            // futures returned by PartitionResult.
            return SyncAdminFutures.Of<object>(
                NativeAdminClient.AlterConsumerGroupOffsetsAll(_native, AdminFlavour.Sync));
        }

        internal static AlterConsumerGroupOffsetsResult OfClient(SafeAdminResultHandle native)
        {
            return new AlterConsumerGroupOffsetsResult(native);
        }
    }
}
