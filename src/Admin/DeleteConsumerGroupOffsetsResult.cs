using Confluent.Kafka.Common;
using Confluent.Kafka.Internal;
using Confluent.Kafka.Internal.Interop;

namespace Confluent.Kafka.Admin
{
    /// <summary>
    ///   Result of a DeleteConsumerGroupOffsets request.
    /// </summary>
    public sealed class DeleteConsumerGroupOffsetsResult
    {
        // Retained native result, exposed through Native.
        private readonly SafeAdminResultHandle _native;

        /// <summary>
        /// Only the handle is held. Per-partition and combined futures are derived from it on
        /// demand.
        /// </summary>
        private DeleteConsumerGroupOffsetsResult(SafeAdminResultHandle native)
        {
            _native = native;
        }

        /// <summary>
        ///   The retained native deleteConsumerGroupOffsets result, or null.
        /// </summary>
        internal SafeAdminResultHandle Native
        {
            get { return _native; }
        }

        /// <summary>
        ///   Returns a future which indicates whether the offset deletion for the partition
        ///   succeeded or failed.
        /// </summary>
        public KafkaFuture PartitionResult(TopicPartition partition)
        {
            // Nothing is cached, so each call asks for a new future for the partition from the
            // retained handle.
            return SyncAdminFutures.Of<object>(
                NativeAdminClient.DeleteConsumerGroupOffsetsPartitionResult(_native, partition, AdminFlavour.Sync));
        }

        /// <summary>
        ///   Returns a future that yields when the deletion is fully propagated and applied to
        ///   all brokers, or if an error occurs.
        /// </summary>
        public KafkaFuture All()
        {
            // Like PartitionResult, this is derived from the handle again on every call.
            return SyncAdminFutures.Of<object>(
                NativeAdminClient.DeleteConsumerGroupOffsetsAll(_native, AdminFlavour.Sync));
        }

        // Assembles the public deleteConsumerGroupOffsets result over the token the
        // DeleteConsumerGroupOffsets method retained. The per-partition futures resolve later,
        // when a PartitionResult is awaited.
        internal static DeleteConsumerGroupOffsetsResult OfClient(SafeAdminResultHandle native)
        {
            // No futures are built here. They resolve when a PartitionResult is awaited.
            return new DeleteConsumerGroupOffsetsResult(native);
        }
    }
}
