using System;
using System.Collections.Generic;
using Confluent.Kafka.Admin;
using Confluent.Kafka.Common;

namespace Confluent.Kafka.Internal.Interop
{
    /// <summary>
    ///     Copies the transaction descriptions of a describe-transactions result out as managed
    ///     <see cref="TransactionDescription"/> values.
    /// </summary>
    internal static class TransactionDescriptionMarshal
    {
        /// <summary>
        ///     Copies one borrowed description out. A negative start time means the transaction has
        ///     not started and becomes null. The partition list is owned by the caller and destroyed
        ///     once copied.
        /// </summary>
        internal static TransactionDescription CopyOut(IntPtr description)
        {
            IntPtr error = IntPtr.Zero;
            int coordinatorId = NativeMethods.TransactionDescriptionCoordinatorId(description, ref error);
            KafkaException.ThrowIfFfiFailed(ref error);
            IntPtr statePtr = NativeMethods.TransactionDescriptionState(description, ref error);
            KafkaException.ThrowIfFfiFailed(ref error);
            long producerId = NativeMethods.TransactionDescriptionProducerId(description, ref error);
            KafkaException.ThrowIfFfiFailed(ref error);
            int producerEpoch = NativeMethods.TransactionDescriptionProducerEpoch(description, ref error);
            KafkaException.ThrowIfFfiFailed(ref error);
            long transactionTimeoutMs = NativeMethods.TransactionDescriptionTransactionTimeoutMs(description, ref error);
            KafkaException.ThrowIfFfiFailed(ref error);
            long transactionStartTimeMs = NativeMethods.TransactionDescriptionTransactionStartTimeMs(description, ref error);
            KafkaException.ThrowIfFfiFailed(ref error);
            IntPtr topicPartitionsHandle = NativeMethods.TransactionDescriptionTopicPartitions(description, ref error);
            KafkaException.ThrowIfFfiFailed(ref error);
            IReadOnlyCollection<TopicPartition> topicPartitions = topicPartitionsHandle == IntPtr.Zero
                ? Array.Empty<TopicPartition>()
                : TopicPartitionListMarshal.CopyOutAndDestroy(topicPartitionsHandle);

            return new TransactionDescription(
                coordinatorId,
                TransactionMarshal.StateFrom(statePtr),
                producerId,
                producerEpoch,
                transactionTimeoutMs,
                transactionStartTimeMs < 0 ? (long?)null : transactionStartTimeMs,
                topicPartitions);
        }
    }
}
