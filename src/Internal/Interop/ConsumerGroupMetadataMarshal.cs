/*
 * Reads a native consumer group metadata handle into a managed ConsumerGroupMetadataImpl that also
 * keeps the handle. The handle is wrapped before any read, so a failed read disposes it; on
 * success, ownership passes to the returned object. A null group or member id becomes the empty
 * string, while a null group instance id stays null.
 */
using System;
using Confluent.Kafka.Common;
namespace Confluent.Kafka.Internal.Interop
{
    internal static class ConsumerGroupMetadataMarshal
    {
        internal static ConsumerGroupMetadataImpl CopyOutAndKeep(IntPtr metadata)
        {
            var handle = new SafeConsumerGroupMetadataHandle(metadata);
            try
            {
                IntPtr outErr = IntPtr.Zero;
                string groupId = Utf8Marshal.PtrToString(NativeMethods.ConsumerGroupMetadataGroupId(metadata, ref outErr))
                    ?? string.Empty;
                KafkaException.ThrowIfFfiFailed(ref outErr);
                int generationId = NativeMethods.ConsumerGroupMetadataGenerationId(metadata, ref outErr);
                KafkaException.ThrowIfFfiFailed(ref outErr);
                string memberId = Utf8Marshal.PtrToString(NativeMethods.ConsumerGroupMetadataMemberId(metadata, ref outErr))
                    ?? string.Empty;
                KafkaException.ThrowIfFfiFailed(ref outErr);
                string? groupInstanceId = Utf8Marshal.PtrToString(NativeMethods.ConsumerGroupMetadataGroupInstanceId(metadata, ref outErr));
                KafkaException.ThrowIfFfiFailed(ref outErr);
                return new ConsumerGroupMetadataImpl(groupId, generationId, memberId, groupInstanceId, handle);
            }
            catch
            {
                handle.Dispose();
                throw;
            }
        }
    }
}
