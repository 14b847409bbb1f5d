using Confluent.Kafka.Admin;
using Confluent.Kafka.Common;

namespace Confluent.Kafka.Internal.Interop
{
    // Pulls list-offsets' per-partition result out of the native handle.
    // leader_epoch is the raw int with -1 = "not present"; the public
    // ListOffsetsResultInfo takes it as int? (null when absent).
    internal static class ListOffsetsResultInfoMarshal
    {
        /// <summary>
        /// Only exactly -1 becomes null. Other negative epochs are passed on unchanged.
        /// </summary>
        private const int NoLeaderEpoch = -1;

        internal static ListOffsetsResult.ListOffsetsResultInfo CopyOut(System.IntPtr info)
        {
            System.IntPtr error = System.IntPtr.Zero;
            long offset = NativeMethods.ListOffsetsResultInfoOffset(info, ref error);
            KafkaException.ThrowIfFfiFailed(ref error);
            long timestamp = NativeMethods.ListOffsetsResultInfoTimestamp(info, ref error);
            KafkaException.ThrowIfFfiFailed(ref error);
            int leaderEpochRaw = NativeMethods.ListOffsetsResultInfoLeaderEpoch(info, ref error);
            KafkaException.ThrowIfFfiFailed(ref error);
            // Offset and timestamp are passed raw, with no sentinel mapping. Only the leader epoch
            // is turned into a nullable value.
            return new ListOffsetsResult.ListOffsetsResultInfo(
                offset,
                timestamp,
                leaderEpochRaw == NoLeaderEpoch ? (int?)null : leaderEpochRaw);
        }
    }
}
