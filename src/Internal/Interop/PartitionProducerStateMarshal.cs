using System;
using System.Collections.Generic;
using Confluent.Kafka.Admin;
using Confluent.Kafka.Common;

namespace Confluent.Kafka.Internal.Interop
{
    /// <summary>
    ///     Copies one native <c>PartitionProducerState</c> out and builds one managed <see cref="ProducerState"/> from
    ///     each native producer state it lists.
    /// </summary>
    internal static class PartitionProducerStateMarshal
    {
        /// <summary>
        ///     Copies a native partition-producer state out: its optional list handle of active producer states
        ///     (absent meaning no states, which the copy-out reports as an empty list, in order).
        /// </summary>
        internal static DescribeProducersResult.PartitionProducerState CopyOut(IntPtr state)
        {
            // A null state maps to an empty producer list rather than a null result.
            if (state == IntPtr.Zero)
            {
                return new DescribeProducersResult.PartitionProducerState(new List<ProducerState>());
            }

            IntPtr outErr = IntPtr.Zero;
            IntPtr list = NativeMethods.PartitionProducerStateActiveProducers(state, ref outErr);
            KafkaException.ThrowIfFfiFailed(ref outErr);
            try
            {
                var activeProducers = new List<ProducerState>();
                // A null list handle means no active producers and leaves the list empty.
                if (list != IntPtr.Zero)
                {
                    int size = NativeMethods.ListSize(list, ref outErr);
                    KafkaException.ThrowIfFfiFailed(ref outErr);
                    // Clamping guards against a negative size, because a negative Capacity throws
                    // ArgumentOutOfRangeException. The loop then does not run.
                    activeProducers.Capacity = Math.Max(size, 0);
                    for (int i = 0; i < size; i++)
                    {
                        IntPtr element = NativeMethods.ListGet(list, i, ref outErr);
                        KafkaException.ThrowIfFfiFailed(ref outErr);
                        // Unlike the node and partition-info copies, a null element is not
                        // skipped. CopyOutProducer throws on it.
                        activeProducers.Add(CopyOutProducer(element));
                    }
                }

                return new DescribeProducersResult.PartitionProducerState(activeProducers);
            }
            finally
            {
                // The list is destroyed on every path. DestroyList releases destroy failures
                // instead of raising them, so cleanup cannot replace an exception from the copy.
                DestroyList(list);
            }
        }

        /// <summary>
        ///     Copies one native producer state out: the producer identifier and epoch, the last sequence, the last
        ///     timestamp, and the coordinator epoch and current transaction start offset, each mapped to an absent
        ///     optional when negative.
        /// </summary>
        internal static ProducerState CopyOutProducer(IntPtr producer)
        {
            if (producer == IntPtr.Zero)
            {
                throw new InvalidOperationException("The admin result produced no producer state.");
            }

            IntPtr outErr = IntPtr.Zero;
            long producerId = NativeMethods.ProducerStateProducerId(producer, ref outErr);
            KafkaException.ThrowIfFfiFailed(ref outErr);
            int producerEpoch = NativeMethods.ProducerStateProducerEpoch(producer, ref outErr);
            KafkaException.ThrowIfFfiFailed(ref outErr);
            int lastSequence = NativeMethods.ProducerStateLastSequence(producer, ref outErr);
            KafkaException.ThrowIfFfiFailed(ref outErr);
            long lastTimestamp = NativeMethods.ProducerStateLastTimestamp(producer, ref outErr);
            KafkaException.ThrowIfFfiFailed(ref outErr);
            int coordinatorEpoch = NativeMethods.ProducerStateCoordinatorEpoch(producer, ref outErr);
            KafkaException.ThrowIfFfiFailed(ref outErr);
            long transactionStartOffset = NativeMethods.ProducerStateCurrentTransactionStartOffset(producer, ref outErr);
            KafkaException.ThrowIfFfiFailed(ref outErr);

            return new ProducerState(
                producerId,
                producerEpoch,
                lastSequence,
                lastTimestamp,
                coordinatorEpoch >= 0 ? coordinatorEpoch : (int?)null,
                transactionStartOffset >= 0 ? transactionStartOffset : (long?)null);
        }

        private static void DestroyList(IntPtr list)
        {
            if (list == IntPtr.Zero)
            {
                return;
            }

            IntPtr destroyError = IntPtr.Zero;
            NativeMethods.ListDestroy(list, ref destroyError);
            if (destroyError != IntPtr.Zero)
            {
                NativeMethods.ErrorDestroy(destroyError);
            }
        }
    }
}
