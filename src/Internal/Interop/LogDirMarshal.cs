/*
 * Copies the results of describing log directories out of native handles into managed objects, and
 * creates and destroys native replica handles. Each native getter reports failure through a ref
 * error slot, which is checked with ThrowIfFfiFailed right after the call and before the next call
 * reuses it. CopyOutDescriptions walks a native map by index and hands each value to
 * CopyOutDescription. That method reads the directory's error and sizes, then uses
 * CopyOutReplicaInfos to copy the embedded replica map and destroy it straight away.
 * DestroyReplica releases a handle such as the one NewReplica returns.
 */
using System;
using System.Collections.Generic;
using Confluent.Kafka.Admin;
using Confluent.Kafka.Common;
using Confluent.Kafka.Common.Errors;

namespace Confluent.Kafka.Internal.Interop
{
    /// <summary>
    ///     The one-directional copy-outs for the log-dir types that only <c>DescribeLogDirs</c>
    ///     produces. The directories' path keys use <see cref="StringComparer.Ordinal"/>, and each
    ///     directory's broker error is its own exception, not the broker-level one.
    /// </summary>
    internal static class LogDirMarshal
    {
        /// <summary>
        /// The topic is pinned as UTF-8 only for the duration of the native call.
        /// </summary>
        internal static nint NewReplica(TopicPartitionReplica replica)
        {
            nint outErr = IntPtr.Zero;
            nint handle;
            using (Utf8Marshal.PinnedUtf8String topic = Utf8Marshal.Pin(replica.Topic()))
            {
                handle = NativeMethods.TopicPartitionReplicaNew(topic.Pointer, replica.Partition(), replica.BrokerId(), ref outErr);
            }

            // The check comes after the using block, so the topic is unpinned even when creation
            // failed and this throws.
            KafkaException.ThrowIfFfiFailed(ref outErr);
            return handle;
        }

        internal static void DestroyReplica(nint replica)
        {
            // A zero handle is a no-op, so callers can release a replica they never created.
            if (replica == IntPtr.Zero) return;

            nint outErr = IntPtr.Zero;
            NativeMethods.TopicPartitionReplicaDestroy(replica, ref outErr);
            // An error raised while destroying is freed and dropped rather than thrown, so
            // releasing a replica never throws for a native failure.
            if (outErr != IntPtr.Zero) NativeMethods.ErrorDestroy(outErr);
        }

        /// <summary>
        /// The three fields are read one at a time, each checked before the next call, into a new
        /// managed value that does not depend on the handle.
        /// </summary>
        internal static TopicPartitionReplica CopyOutReplica(nint replica)
        {
            nint outErr = IntPtr.Zero;
            string topic = Utf8Marshal.PtrToString(NativeMethods.TopicPartitionReplicaTopic(replica, ref outErr));
            KafkaException.ThrowIfFfiFailed(ref outErr);
            int partition = NativeMethods.TopicPartitionReplicaPartition(replica, ref outErr);
            KafkaException.ThrowIfFfiFailed(ref outErr);
            int brokerId = NativeMethods.TopicPartitionReplicaBrokerId(replica, ref outErr);
            KafkaException.ThrowIfFfiFailed(ref outErr);

            // A null topic pointer becomes an empty string, so the managed replica always has a
            // non-null topic.
            return new TopicPartitionReplica(topic ?? string.Empty, partition, brokerId);
        }

        /// <summary>
        /// Copies the map without destroying it. A null key becomes the empty string, and if two
        /// entries have the same key, the later index overwrites the earlier one, so the result can
        /// have fewer entries than size.
        /// </summary>
        internal static IReadOnlyDictionary<string, LogDirDescription> CopyOutDescriptions(nint descriptions)
        {
            nint outErr = IntPtr.Zero;
            int size = NativeMethods.MapSize(descriptions, ref outErr);
            KafkaException.ThrowIfFfiFailed(ref outErr);

            // A negative size would make the Dictionary constructor throw
            // ArgumentOutOfRangeException before any entry is read.
            var result = new Dictionary<string, LogDirDescription>(size, StringComparer.Ordinal);

            for (int i = 0; i < size; i++)
            {
                nint key = NativeMethods.MapKey(descriptions, i, ref outErr);
                KafkaException.ThrowIfFfiFailed(ref outErr);
                nint description = NativeMethods.MapValue(descriptions, i, ref outErr);
                KafkaException.ThrowIfFfiFailed(ref outErr);

                result[Utf8Marshal.PtrToString(key) ?? string.Empty] = CopyOutDescription(description);
            }

            return result;
        }

        /// <summary>One directory's description, as handed by the log-dir result.</summary>
        internal static LogDirDescription CopyOutDescription(nint description)
        {
            nint outErr = IntPtr.Zero;

            // The broker error belongs to this directory and is separate from any broker-level
            // failure, which would arrive through outErr.
            nint brokerError = NativeMethods.LogDirDescriptionErrorOf(description, ref outErr);
            KafkaException.ThrowIfFfiFailed(ref outErr);
            // destroy: false leaves the native error where it is, because this code only reads it.
            Exception directoryError = KafkaException.FromFfiError(brokerError, destroy: false);
            // A null result means the directory has no error. A converted error that is not an
            // ApiException is thrown rather than stored, so the cast below only ever sees null or
            // an ApiException.
            if (directoryError != null && directoryError is not ApiException) throw directoryError;

            long totalBytes = NativeMethods.LogDirDescriptionTotalBytesOf(description, ref outErr);
            KafkaException.ThrowIfFfiFailed(ref outErr);

            long usableBytes = NativeMethods.LogDirDescriptionUsableBytesOf(description, ref outErr);
            KafkaException.ThrowIfFfiFailed(ref outErr);

            // Any nonzero value counts as cordoned.
            bool isCordoned = NativeMethods.LogDirDescriptionIsCordonedOf(description, ref outErr) != 0;
            KafkaException.ThrowIfFfiFailed(ref outErr);

            return new LogDirDescription(
                apiException: (ApiException)directoryError,
                replicaInfos: CopyOutReplicaInfos(description),
                totalBytes: totalBytes,
                usableBytes: usableBytes,
                isCordoned: isCordoned);
        }

        /// <summary>One replica's directory information — the created <c>rd_kafka_ReplicaLogDirInfo_t *</c>.</summary>
        internal static DescribeReplicaLogDirsResult.ReplicaLogDirInfo CopyOutReplicaLogDirInfo(nint info)
        {
            // A zero handle gives null instead of a ReplicaLogDirInfo.
            if (info == IntPtr.Zero) return null;

            nint outErr = IntPtr.Zero;
            // Unlike the other copy-outs here, a null directory string is kept as null, not turned
            // into an empty string.
            string currentLogDir = Utf8Marshal.PtrToString(NativeMethods.ReplicaLogDirInfoCurrentReplicaLogDirOf(info, ref outErr));
            KafkaException.ThrowIfFfiFailed(ref outErr);
            long currentOffsetLag = NativeMethods.ReplicaLogDirInfoCurrentReplicaOffsetLagOf(info, ref outErr);
            KafkaException.ThrowIfFfiFailed(ref outErr);
            string futureLogDir = Utf8Marshal.PtrToString(NativeMethods.ReplicaLogDirInfoFutureReplicaLogDirOf(info, ref outErr));
            KafkaException.ThrowIfFfiFailed(ref outErr);
            long futureOffsetLag = NativeMethods.ReplicaLogDirInfoFutureReplicaOffsetLagOf(info, ref outErr);
            KafkaException.ThrowIfFfiFailed(ref outErr);
            return new DescribeReplicaLogDirsResult.ReplicaLogDirInfo(
                currentReplicaLogDir: currentLogDir,
                currentReplicaOffsetLag: currentOffsetLag,
                futureReplicaLogDir: futureLogDir,
                futureReplicaOffsetLag: futureOffsetLag);
        }

        /// <summary>
        ///     Destroys the embedded map as soon as it has been read, so its keys and values follow
        ///     promptly rather than waiting on the descriptions' collection.
        /// </summary>
        private static Dictionary<TopicPartition, ReplicaInfo> CopyOutReplicaInfos(nint description)
        {
            nint outErr = IntPtr.Zero;
            // If getting the map fails, the try has not been entered yet, so no destroy is
            // attempted on a handle that was never obtained.
            nint map = NativeMethods.LogDirDescriptionReplicaInfos(description, ref outErr);
            KafkaException.ThrowIfFfiFailed(ref outErr);

            try
            {
                int size = NativeMethods.MapSize(map, ref outErr);
                KafkaException.ThrowIfFfiFailed(ref outErr);

                var result = new Dictionary<TopicPartition, ReplicaInfo>(size);
                for (int i = 0; i < size; i++)
                {
                    nint key = NativeMethods.MapKey(map, i, ref outErr);
                    KafkaException.ThrowIfFfiFailed(ref outErr);
                    nint info = NativeMethods.MapValue(map, i, ref outErr);
                    KafkaException.ThrowIfFfiFailed(ref outErr);

                    // Named size_ so it does not clash with the map's entry count, size, declared
                    // above in the same scope.
                    long size_ = NativeMethods.ReplicaInfoSize(info, ref outErr);
                    KafkaException.ThrowIfFfiFailed(ref outErr);
                    long offsetLag = NativeMethods.ReplicaInfoOffsetLag(info, ref outErr);
                    KafkaException.ThrowIfFfiFailed(ref outErr);
                    bool isFuture = NativeMethods.ReplicaInfoIsFuture(info, ref outErr) != 0;
                    KafkaException.ThrowIfFfiFailed(ref outErr);

                    // The native key is turned into a managed partition by
                    // TopicPartitionListMarshal.CopyOutElement, and a repeated partition
                    // overwrites the earlier value.
                    result[TopicPartitionListMarshal.CopyOutElement(key)] = new ReplicaInfo(size_, offsetLag, isFuture);
                }

                return result;
            }
            finally
            {
                // A separate error slot keeps cleanup apart from the loop's outErr. A destroy
                // error is freed and dropped, so it cannot replace an exception that is already on
                // its way out.
                nint cleanupErr = IntPtr.Zero;
                NativeMethods.MapDestroy(map, ref cleanupErr);
                if (cleanupErr != IntPtr.Zero) NativeMethods.ErrorDestroy(cleanupErr);
            }
        }
    }
}
