/*
 * Keeps only the admin result handle of a consumer-group offset deletion and builds futures from
 * it when asked. PartitionResult and All each call NativeAdminClient with the handle and the Async
 * flavour, so nothing is cached and every call produces a new future.
 */
using Confluent.Kafka.Common;
using Confluent.Kafka.Internal;
using Confluent.Kafka.Internal.Interop;

namespace Confluent.Kafka.Admin
{
    public sealed class AsyncDeleteConsumerGroupOffsetsResult
    {
        private readonly SafeAdminResultHandle _native;

        private AsyncDeleteConsumerGroupOffsetsResult(SafeAdminResultHandle native)
        {
            _native = native;
        }

        internal SafeAdminResultHandle Native => _native;

        /// <summary>
        /// The partition's outcome is read from the handle each time this is called, so repeated
        /// calls for one partition return separate futures.
        /// </summary>
        public AsyncKafkaFuture PartitionResult(TopicPartition partition) => AsyncAdminFutures.Of(NativeAdminClient.DeleteConsumerGroupOffsetsPartitionResult(_native, partition, AdminFlavour.Async));

        public AsyncKafkaFuture All() => AsyncAdminFutures.Of(NativeAdminClient.DeleteConsumerGroupOffsetsAll(_native, AdminFlavour.Async));

        internal static AsyncDeleteConsumerGroupOffsetsResult OfClient(SafeAdminResultHandle native)
        {
            return new AsyncDeleteConsumerGroupOffsetsResult(native);
        }
    }
}
