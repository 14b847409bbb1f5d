using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Confluent.Kafka.Admin;
using Confluent.Kafka.Common;

namespace Confluent.Kafka.Internal.Interop
{
    /// <summary>
    ///     Copies a native <c>PartitionReassignments</c> handle out element by element as a managed dictionary, and a
    ///     native <c>PartitionReassignment</c> handle out as managed partition-reassignment data.
    /// </summary>
    /// <remarks>
    ///     The dictionary maps a topic-partition key to its reassignment data; each list's replica integers copy out by
    ///     pointer read.
    /// </remarks>
    internal static class PartitionReassignmentMarshal
    {
        /// <summary>
        ///     Copies a native partition-reassignment map out: its entries in map order, the key being a borrowed topic-partition and the value a
        ///     borrowed partition-reassignment handle, each copied out without destroying the source.
        /// </summary>
        internal static IReadOnlyDictionary<TopicPartition, PartitionReassignment> CopyOutReassignments(IntPtr reassignments)
        {
            IntPtr outErr = IntPtr.Zero;
            int size = NativeMethods.MapSize(reassignments, ref outErr);
            KafkaException.ThrowIfFfiFailed(ref outErr);
            // Keys and values are not null-checked, and neither borrowed handle is destroyed here.
            var result = new Dictionary<TopicPartition, PartitionReassignment>(size);
            for (int i = 0; i < size; ++i)
            {
                IntPtr keyPtr = NativeMethods.MapKey(reassignments, i, ref outErr);
                KafkaException.ThrowIfFfiFailed(ref outErr);
                IntPtr valuePtr = NativeMethods.MapValue(reassignments, i, ref outErr);
                KafkaException.ThrowIfFfiFailed(ref outErr);
                // A repeated key keeps the reassignment from the later index.
                result[TopicPartitionListMarshal.CopyOutElement(keyPtr)] = CopyOut(valuePtr);
            }

            return result;
        }

        /// <summary>
        ///     Copies the current replicas, the adding replicas and the removing replicas lists of a borrowed native
        ///     partition-reassignment handle out as three lists of managed integers, leaving the handle with its owning
        ///     reassignments map.
        /// </summary>
        /// <remarks>
        ///     Each accessor returns a caller-owned list handle holding the replicas as 32-bit integers; the copy-out
        ///     reads them by pointer read and destroys the handle afterwards.
        /// </remarks>
        internal static PartitionReassignment CopyOut(IntPtr reassignment)
        {
            // The three lists are read in constructor order: current, then adding, then removing.
            // Each list handle is destroyed before the next one is requested.
            return new PartitionReassignment(
                ReadList(reassignment, NativeMethods.PartitionReassignmentReplicas),
                ReadList(reassignment, NativeMethods.PartitionReassignmentAddingReplicas),
                ReadList(reassignment, NativeMethods.PartitionReassignmentRemovingReplicas));
        }

        private static List<int> ReadList(IntPtr reassignment, ReplicaList accessor)
        {
            IntPtr outErr = IntPtr.Zero;
            // The returned list handle is owned here and destroyed in the finally block below.
            IntPtr replicas = accessor(reassignment, ref outErr);
            KafkaException.ThrowIfFfiFailed(ref outErr);
            try
            {
                int size = NativeMethods.ListSize(replicas, ref outErr);
                KafkaException.ThrowIfFfiFailed(ref outErr);
                var result = new List<int>(size);
                for (int index = 0; index < size; ++index)
                {
                    IntPtr elementPtr = NativeMethods.ListGet(replicas, index, ref outErr);
                    KafkaException.ThrowIfFfiFailed(ref outErr);
                    // Each element pointer addresses one 32-bit integer, which is read directly
                    // without taking ownership.
                    result.Add(Marshal.ReadInt32(elementPtr));
                }

                return result;
            }
            finally
            {
                // The list is destroyed on every path. A destroy failure is released, not raised,
                // so it cannot replace an exception from the read loop.
                IntPtr destroyError = IntPtr.Zero;
                NativeMethods.ListDestroy(replicas, ref destroyError);
                if (destroyError != IntPtr.Zero)
                {
                    NativeMethods.ErrorDestroy(destroyError);
                }
            }
        }

        private delegate IntPtr ReplicaList(IntPtr reassignment, ref IntPtr outErr);
    }
}
