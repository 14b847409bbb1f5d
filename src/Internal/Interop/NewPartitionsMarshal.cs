/*
 * Turns a managed partition-increase request into a native new-partitions handle, and releases
 * such handles. Build takes one of two paths: a plain increase to the total count, or an increase
 * that also carries per-partition replica lists made of pointers into one pinned int array. The
 * temporary lists and the pin are released in a finally block whether building succeeds or throws.
 * The cleanup helpers destroy any error a native destroy reports instead of raising it.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Confluent.Kafka.Admin;
using Confluent.Kafka.Common;

namespace Confluent.Kafka.Internal.Interop
{
    /// <summary>
    ///     Builds a native opaque new-partitions handle from a managed <see cref="NewPartitions"/>, with optional explicit
    ///     replica assignments.
    /// </summary>
    /// <remarks>
    ///     Explicit assignments are built as one native replica list per new partition, collected in an outer native
    ///     list; an absent assignment set builds a plain increase. The lists are destroyed once the handle is built.
    /// </remarks>
    internal static class NewPartitionsMarshal
    {
        internal static bool HasAssignments(NewPartitions partitions)
        {
            return partitions.Assignments() != null;
        }

        internal static IntPtr Build(NewPartitions partitions)
        {
            IntPtr outErr = IntPtr.Zero;
            // A null assignment set takes the plain path, so no list or pin is created.
            if (!HasAssignments(partitions))
            {
                IntPtr plain = NativeMethods.NewPartitionsIncreaseTo(partitions.TotalCount(), ref outErr);
                KafkaException.ThrowIfFfiFailed(ref outErr);
                return plain;
            }

            IReadOnlyList<IReadOnlyList<int>> assignments = partitions.Assignments();
            // The total sizes one flat array for every replica, e.g. assignments [[1,2],[3]] give
            // 3 slots holding 1, 2, 3.
            int replicaCount = 0;
            foreach (IReadOnlyList<int> assignment in assignments)
            {
                replicaCount += assignment.Count;
            }

            // The int replica values must stay pinned while the native function reads them.
            int[] replicas = new int[replicaCount];
            GCHandle replicasHandle = GCHandle.Alloc(replicas, GCHandleType.Pinned);
            var nestedAssignments = new List<IntPtr>(assignments.Count);
            IntPtr outerAssignments = IntPtr.Zero;
            try
            {
                IntPtr replicasPtr = replicasHandle.AddrOfPinnedObject();

                outerAssignments = NativeMethods.ListNew(ref outErr);
                KafkaException.ThrowIfFfiFailed(ref outErr);

                // The index runs across all partitions, so with [[1,2],[3]] the first list gets
                // byte offsets 0 and 4 and the second gets offset 8.
                int index = 0;
                foreach (IReadOnlyList<int> assignment in assignments)
                {
                    IntPtr nestedAssignment = NativeMethods.ListNew(ref outErr);
                    KafkaException.ThrowIfFfiFailed(ref outErr);
                    // The list is recorded right after creation, so the finally block destroys it
                    // even if a later add throws.
                    nestedAssignments.Add(nestedAssignment);

                    foreach (int replica in assignment)
                    {
                        replicas[index] = replica;
                        // The native list receives the address of the pinned slot, not the value
                        // itself, so the slot is filled first.
                        NativeMethods.ListAdd(nestedAssignment, IntPtr.Add(replicasPtr, index * sizeof(int)), ref outErr);
                        KafkaException.ThrowIfFfiFailed(ref outErr);
                        ++index;
                    }

                    NativeMethods.ListAdd(outerAssignments, nestedAssignment, ref outErr);
                    KafkaException.ThrowIfFfiFailed(ref outErr);
                }

                IntPtr assigned =
                    NativeMethods.NewPartitionsIncreaseToWithNewAssignments(partitions.TotalCount(), outerAssignments, ref outErr);
                KafkaException.ThrowIfFfiFailed(ref outErr);
                return assigned;
            }
            finally
            {
                // If ListNew failed, the handle is still zero and DestroyList skips it; only the
                // nested lists created so far are in the collection.
                DestroyList(outerAssignments);
                foreach (IntPtr nestedAssignment in nestedAssignments)
                {
                    DestroyList(nestedAssignment);
                }

                // The pin is freed last, after every list that points into the array is destroyed.
                replicasHandle.Free();
            }
        }

        internal static void Destroy(IntPtr native)
        {
            if (native == IntPtr.Zero)
            {
                return;
            }

            IntPtr destroyError = IntPtr.Zero;
            NativeMethods.NewPartitionsDestroy(native, ref destroyError);
            // A failure to destroy the handle is released, not thrown.
            ReleaseError(destroyError);
        }

        private static void DestroyList(IntPtr list)
        {
            if (list == IntPtr.Zero)
            {
                return;
            }

            IntPtr destroyError = IntPtr.Zero;
            NativeMethods.ListDestroy(list, ref destroyError);
            ReleaseError(destroyError);
        }

        private static void ReleaseError(IntPtr error)
        {
            if (error != IntPtr.Zero)
            {
                NativeMethods.ErrorDestroy(error);
            }
        }
    }
}
