/*
 * Declares the native entry points for the consumer. A consumer is created from a config and key
 * and value deserializers, or as a mock, and is then viewed as a consumer; that view, wrapped in a
 * SafeConsumerHandle, is what the operations take, while the creation and destroy functions take
 * bare pointers. Most operations come in three forms: a blocking _err form with an error slot, a
 * _cb form that reports once through a delegate and opaque value, and a ConsumerHandle form on the
 * reentrancy handle from ConsumerGetHandle, for calls made from inside a callback. Queued
 * callbacks are announced through the notify hook, run by ConsumerExecuteCallbacks, and answered
 * through ConsumerSetCallbackResult by callback id.
 */
using System;
using System.Runtime.InteropServices;

namespace Confluent.Kafka.Internal.Interop
{
    /// <summary>
    ///     Bindings for the consumer of the native client core: creation and teardown, subscriptions, assignment,
    ///     positions, polls and their records, commits, offset and metadata queries, the reentrancy handle used
    ///     inside callbacks, close options, and the mock consumer.
    /// </summary>
    internal static partial class NativeMethods
    {
        /// <summary>Configuration and client creation and teardown: the consumer class, its consumer view, the mock class and the reentrancy handle.</summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_consumer_ConsumerConfig_new_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr ConsumerConfigNew(IntPtr configs, ref IntPtr outErr);

        /// <summary>
        /// Releases a config made by ConsumerConfigNew, which takes all of its settings as the
        /// single configs pointer.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_consumer_ConsumerConfig_destroy_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void ConsumerConfigDestroy(IntPtr config, ref IntPtr outErr);

        /// <summary>
        /// Takes the config and the key and value deserializers as bare pointers and returns the
        /// consumer class object. The operations below need the consumer view from
        /// KafkaConsumerAsConsumer, not this pointer.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_consumer_KafkaConsumer_new_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr KafkaConsumerNew(IntPtr config, IntPtr keyDeserializer, IntPtr valueDeserializer, ref IntPtr outErr);

        /// <summary>
        /// Turns the class pointer into the consumer view that the SafeConsumerHandle-typed
        /// operations take. MockConsumerAsConsumer does the same for the mock, which is why real
        /// and mock consumers share every operation here.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_consumer_KafkaConsumer_asConsumer_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr KafkaConsumerAsConsumer(IntPtr kafkaConsumer, ref IntPtr outErr);

        /// <summary>
        /// Takes the class pointer from KafkaConsumerNew, not the view from
        /// KafkaConsumerAsConsumer.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_consumer_KafkaConsumer_destroy_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void KafkaConsumerDestroy(IntPtr kafkaConsumer, ref IntPtr outErr);

        /// <summary>
        /// autoOffsetReset crosses as a pointer, so the caller supplies a native object or text for
        /// it rather than a managed enum.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_consumer_MockConsumer_new_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr MockConsumerNew(IntPtr autoOffsetReset, ref IntPtr outErr);

        /// <summary>
        /// A mock needs both pointers kept: the mock hooks at the end of this file take the class
        /// pointer, while the consumer operations take the view returned here.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_consumer_MockConsumer_asConsumer_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr MockConsumerAsConsumer(IntPtr mock, ref IntPtr outErr);

        /// <summary>
        /// Takes the class pointer from MockConsumerNew, not its consumer view.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_consumer_MockConsumer_destroy_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void MockConsumerDestroy(IntPtr mock, ref IntPtr outErr);

        /// <summary>
        /// The marshaler builds the SafeConsumerReentrancyHandle itself and stores the returned
        /// pointer in it. The consumer goes in as a SafeConsumerHandle, so the marshaler keeps a
        /// reference on it for the duration of the call.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_consumer_Consumer_getHandle_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern SafeConsumerReentrancyHandle ConsumerGetHandle(SafeConsumerHandle consumer, ref IntPtr outErr);

        /// <summary>
        /// Takes the bare pointer that a reentrancy handle wraps.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_consumer_ConsumerHandle_destroy_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void ConsumerHandleDestroy(IntPtr handle, ref IntPtr outErr);

        /// <summary>Callback plumbing: the pump's notify hook, running queued callbacks, callback outcomes, and the listener and commit-callback objects.</summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_consumer_Consumer_setCallbacksNotify_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void ConsumerSetCallbacksNotify(SafeConsumerHandle consumer, CompletionThread.NotifyCallback notify, IntPtr opaque, ref IntPtr outErr);

        /// <summary>
        /// Runs the consumer's queued callbacks and returns an int. The notify hook registered with
        /// ConsumerSetCallbacksNotify only announces that there is work, so the thread it wakes is
        /// expected to call this. The notify delegate must stay reachable for the consumer's whole
        /// life, because the native side keeps only its function pointer.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_consumer_Consumer_executeCallbacks_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int ConsumerExecuteCallbacks(SafeConsumerHandle consumer, ref IntPtr outErr);

        /// <summary>
        /// Answers one pending callback, chosen by callbackId, with a result pointer and an error
        /// pointer. The consumer crosses as a bare pointer rather than a SafeConsumerHandle, so no
        /// handle reference is taken around this call.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_consumer_Consumer_setCallbackResult_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void ConsumerSetCallbackResult(IntPtr consumer, long callbackId, IntPtr result, IntPtr error, ref IntPtr outErr);

        /// <summary>
        /// Builds a native listener whose three methods are delegates called with self. The native
        /// side keeps only their function pointers, so all three delegates must stay reachable for
        /// as long as any subscription using this listener can fire them.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_consumer_ConsumerRebalanceListener_new_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr ConsumerRebalanceListenerNew(IntPtr self, ConsumerRebalanceListenerMethod onPartitionsRevoked, ConsumerRebalanceListenerMethod onPartitionsAssigned, ConsumerRebalanceListenerMethod onPartitionsLost, ref IntPtr outErr);

        /// <summary>
        /// Takes the bare pointer from ConsumerRebalanceListenerNew.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_consumer_ConsumerRebalanceListener_destroy_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void ConsumerRebalanceListenerDestroy(IntPtr listener, ref IntPtr outErr);

        /// <summary>
        /// Same pattern with a single delegate: onComplete must stay reachable until every commit
        /// given this callback object has completed.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_consumer_OffsetCommitCallback_new_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr OffsetCommitCallbackNew(IntPtr self, OffsetCommitCallbackOnComplete onComplete, ref IntPtr outErr);

        [DllImport("confluent_kafka", EntryPoint = "kafka_consumer_OffsetCommitCallback_destroy_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void OffsetCommitCallbackDestroy(IntPtr callback, ref IntPtr outErr);

        /// <summary>Consumer operations on the consumer view that block on the calling thread.</summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_consumer_Consumer_subscribeWithTopics_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void ConsumerSubscribeWithTopics(SafeConsumerHandle consumer, IntPtr topics, ref IntPtr outErr);

        /// <summary>
        /// Same as ConsumerSubscribeWithTopics, plus a listener from ConsumerRebalanceListenerNew
        /// whose delegates are then called back from native code.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_consumer_Consumer_subscribeWithTopicsListener_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void ConsumerSubscribeWithTopicsListener(SafeConsumerHandle consumer, IntPtr topics, IntPtr listener, ref IntPtr outErr);

        /// <summary>
        /// Subscribes by pattern instead of by a topic collection.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_consumer_Consumer_subscribeWithPattern_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void ConsumerSubscribeWithPattern(SafeConsumerHandle consumer, IntPtr pattern, ref IntPtr outErr);

        /// <summary>
        /// Pattern subscription with a listener, pairing the same way as the topic form.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_consumer_Consumer_subscribeWithPatternListener_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void ConsumerSubscribeWithPatternListener(SafeConsumerHandle consumer, IntPtr pattern, IntPtr listener, ref IntPtr outErr);

        [DllImport("confluent_kafka", EntryPoint = "kafka_consumer_Consumer_unsubscribe_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void ConsumerUnsubscribe(SafeConsumerHandle consumer, ref IntPtr outErr);

        /// <summary>
        /// Returns the current subscription as one pointer.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_consumer_Consumer_subscription_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr ConsumerSubscription(SafeConsumerHandle consumer, ref IntPtr outErr);

        /// <summary>
        /// Assigns the given partitions directly, as opposed to the subscribe calls above.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_consumer_Consumer_assign_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void ConsumerAssign(SafeConsumerHandle consumer, IntPtr partitions, ref IntPtr outErr);

        [DllImport("confluent_kafka", EntryPoint = "kafka_consumer_Consumer_assignment_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr ConsumerAssignment(SafeConsumerHandle consumer, ref IntPtr outErr);

        /// <summary>
        /// ConsumerPause and ConsumerResume take the same kind of partition collection;
        /// ConsumerPaused reports the set currently paused.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_consumer_Consumer_pause_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void ConsumerPause(SafeConsumerHandle consumer, IntPtr partitions, ref IntPtr outErr);

        [DllImport("confluent_kafka", EntryPoint = "kafka_consumer_Consumer_resume_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void ConsumerResume(SafeConsumerHandle consumer, IntPtr partitions, ref IntPtr outErr);

        [DllImport("confluent_kafka", EntryPoint = "kafka_consumer_Consumer_paused_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr ConsumerPaused(SafeConsumerHandle consumer, ref IntPtr outErr);

        /// <summary>
        /// Moves one partition to a bare 64-bit offset.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_consumer_Consumer_seekWithOffset_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void ConsumerSeekWithOffset(SafeConsumerHandle consumer, IntPtr partition, long offset, ref IntPtr outErr);

        /// <summary>
        /// Takes the target as an OffsetAndMetadata, which also carries a leader epoch (-1 for
        /// none) and metadata text, instead of a bare offset.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_consumer_Consumer_seekWithOffsetAndMetadata_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void ConsumerSeekWithOffsetAndMetadata(SafeConsumerHandle consumer, IntPtr partition, IntPtr offsetAndMetadata, ref IntPtr outErr);

        /// <summary>
        /// Takes a collection of partitions rather than a single partition, unlike the offset
        /// seeks.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_consumer_Consumer_seekToBeginning_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void ConsumerSeekToBeginning(SafeConsumerHandle consumer, IntPtr partitions, ref IntPtr outErr);

        [DllImport("confluent_kafka", EntryPoint = "kafka_consumer_Consumer_seekToEnd_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void ConsumerSeekToEnd(SafeConsumerHandle consumer, IntPtr partitions, ref IntPtr outErr);

        /// <summary>
        /// Returns the position directly as a long. A failed call still returns some value, so the
        /// error slot decides whether the number can be used.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_consumer_Consumer_position_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern long ConsumerPosition(SafeConsumerHandle consumer, IntPtr partition, ref IntPtr outErr);

        /// <summary>
        /// The timeout is a 64-bit millisecond count, so 5000 means five seconds. Every WithTimeout
        /// form in this file takes it the same way, while the untimed forms leave the wait to the
        /// native side.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_consumer_Consumer_positionWithTimeout_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern long ConsumerPositionWithTimeout(SafeConsumerHandle consumer, IntPtr partition, long timeoutMs, ref IntPtr outErr);

        /// <summary>
        /// Returns a one-byte flag alongside the out lag, matching the optional-scalar shape of
        /// ConsumerCurrentLagCb; the flag says whether lag holds a value.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_consumer_Consumer_currentLag_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern sbyte ConsumerCurrentLag(SafeConsumerHandle consumer, IntPtr partition, out long lag, ref IntPtr outErr);

        /// <summary>
        /// Returns a batch of records, read through the ConsumerRecords functions and released with
        /// ConsumerRecordsDestroy; the timeout is in milliseconds, as elsewhere.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_consumer_Consumer_poll_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr ConsumerPoll(SafeConsumerHandle consumer, long timeoutMs, ref IntPtr outErr);

        /// <summary>
        /// Commits without naming offsets; the WithOffsets forms below pass an explicit offsets
        /// pointer instead.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_consumer_Consumer_commitSync_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void ConsumerCommitSync(SafeConsumerHandle consumer, ref IntPtr outErr);

        [DllImport("confluent_kafka", EntryPoint = "kafka_consumer_Consumer_commitSyncWithTimeout_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void ConsumerCommitSyncWithTimeout(SafeConsumerHandle consumer, long timeoutMs, ref IntPtr outErr);

        [DllImport("confluent_kafka", EntryPoint = "kafka_consumer_Consumer_commitSyncWithOffsets_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void ConsumerCommitSyncWithOffsets(SafeConsumerHandle consumer, IntPtr offsets, ref IntPtr outErr);

        [DllImport("confluent_kafka", EntryPoint = "kafka_consumer_Consumer_commitSyncWithOffsetsTimeout_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void ConsumerCommitSyncWithOffsetsTimeout(SafeConsumerHandle consumer, IntPtr offsets, long timeoutMs, ref IntPtr outErr);

        /// <summary>
        /// Starts a commit with no completion callback object.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_consumer_Consumer_commitAsync_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void ConsumerCommitAsync(SafeConsumerHandle consumer, ref IntPtr outErr);

        /// <summary>
        /// callback is an object from OffsetCommitCallbackNew, not a delegate, so the delegate held
        /// inside that object is what must stay reachable.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_consumer_Consumer_commitAsyncWithCallback_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void ConsumerCommitAsyncWithCallback(SafeConsumerHandle consumer, IntPtr callback, ref IntPtr outErr);

        [DllImport("confluent_kafka", EntryPoint = "kafka_consumer_Consumer_commitAsyncWithOffsetsCallback_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void ConsumerCommitAsyncWithOffsetsCallback(SafeConsumerHandle consumer, IntPtr offsets, IntPtr callback, ref IntPtr outErr);

        /// <summary>
        /// Looks up committed offsets for a collection of partitions and returns them as one new
        /// result pointer.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_consumer_Consumer_committed_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr ConsumerCommitted(SafeConsumerHandle consumer, IntPtr partitions, ref IntPtr outErr);

        [DllImport("confluent_kafka", EntryPoint = "kafka_consumer_Consumer_committedWithTimeout_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr ConsumerCommittedWithTimeout(SafeConsumerHandle consumer, IntPtr partitions, long timeoutMs, ref IntPtr outErr);

        /// <summary>
        /// The beginning and end offset lookups share one shape: a partition collection goes in,
        /// one result pointer comes out, and the WithTimeout forms add a timeout.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_consumer_Consumer_beginningOffsets_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr ConsumerBeginningOffsets(SafeConsumerHandle consumer, IntPtr partitions, ref IntPtr outErr);

        [DllImport("confluent_kafka", EntryPoint = "kafka_consumer_Consumer_beginningOffsetsWithTimeout_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr ConsumerBeginningOffsetsWithTimeout(SafeConsumerHandle consumer, IntPtr partitions, long timeoutMs, ref IntPtr outErr);

        [DllImport("confluent_kafka", EntryPoint = "kafka_consumer_Consumer_endOffsets_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr ConsumerEndOffsets(SafeConsumerHandle consumer, IntPtr partitions, ref IntPtr outErr);

        [DllImport("confluent_kafka", EntryPoint = "kafka_consumer_Consumer_endOffsetsWithTimeout_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr ConsumerEndOffsetsWithTimeout(SafeConsumerHandle consumer, IntPtr partitions, long timeoutMs, ref IntPtr outErr);

        /// <summary>
        /// timestampsToSearch is passed as a single pointer; each result found is read with the
        /// OffsetAndTimestamp accessors near the end of this file.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_consumer_Consumer_offsetsForTimes_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr ConsumerOffsetsForTimes(SafeConsumerHandle consumer, IntPtr timestampsToSearch, ref IntPtr outErr);

        [DllImport("confluent_kafka", EntryPoint = "kafka_consumer_Consumer_offsetsForTimesWithTimeout_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr ConsumerOffsetsForTimesWithTimeout(SafeConsumerHandle consumer, IntPtr timestampsToSearch, long timeoutMs, ref IntPtr outErr);

        /// <summary>
        /// topic crosses as a bare text pointer, and the partition details come back in one result
        /// pointer, read with the PartitionInfo accessors.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_consumer_Consumer_partitionsFor_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr ConsumerPartitionsFor(SafeConsumerHandle consumer, IntPtr topic, ref IntPtr outErr);

        [DllImport("confluent_kafka", EntryPoint = "kafka_consumer_Consumer_partitionsForWithTimeout_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr ConsumerPartitionsForWithTimeout(SafeConsumerHandle consumer, IntPtr topic, long timeoutMs, ref IntPtr outErr);

        /// <summary>
        /// Returns all topics the consumer can list in one result pointer.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_consumer_Consumer_listTopics_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr ConsumerListTopics(SafeConsumerHandle consumer, ref IntPtr outErr);

        [DllImport("confluent_kafka", EntryPoint = "kafka_consumer_Consumer_listTopicsWithTimeout_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr ConsumerListTopicsWithTimeout(SafeConsumerHandle consumer, long timeoutMs, ref IntPtr outErr);

        /// <summary>
        /// Returns the consumer's group metadata, read with the ConsumerGroupMetadata accessors and
        /// released with ConsumerGroupMetadataDestroy.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_consumer_Consumer_groupMetadata_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr ConsumerGroupMetadata(SafeConsumerHandle consumer, ref IntPtr outErr);

        /// <summary>
        /// Returns a metrics view, walked with MetricsViewIterator and released with
        /// MetricsViewDestroy.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_consumer_Consumer_metrics_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr ConsumerMetrics(SafeConsumerHandle consumer, ref IntPtr outErr);

        /// <summary>
        /// The same call is also available on the reentrancy handle, as ConsumerHandleWakeup.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_consumer_Consumer_wakeup_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void ConsumerWakeup(SafeConsumerHandle consumer, ref IntPtr outErr);

        /// <summary>
        /// ConsumerEnforceRebalanceWithReason is the same call with an added reason text pointer.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_consumer_Consumer_enforceRebalance_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void ConsumerEnforceRebalance(SafeConsumerHandle consumer, ref IntPtr outErr);

        [DllImport("confluent_kafka", EntryPoint = "kafka_consumer_Consumer_enforceRebalanceWithReason_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void ConsumerEnforceRebalanceWithReason(SafeConsumerHandle consumer, IntPtr reason, ref IntPtr outErr);

        /// <summary>
        /// Closes with default behaviour; ConsumerCloseWithOptions takes an options object built
        /// with the CloseOptions functions below.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_consumer_Consumer_close_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void ConsumerClose(SafeConsumerHandle consumer, ref IntPtr outErr);

        [DllImport("confluent_kafka", EntryPoint = "kafka_consumer_Consumer_closeWithOptions_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void ConsumerCloseWithOptions(SafeConsumerHandle consumer, IntPtr options, ref IntPtr outErr);

        /// <summary>Close options: the static group membership operation tokens and the options object.</summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_consumer_CloseOptions_leaveGroup_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr CloseOptionsLeaveGroup(ref IntPtr outErr);

        /// <summary>
        /// One of three operation tokens, together with CloseOptionsLeaveGroup and
        /// CloseOptionsDefault; any of them can be passed to CloseOptionsWithOperation.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_consumer_CloseOptions_remainInGroup_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr CloseOptionsRemainInGroup(ref IntPtr outErr);

        [DllImport("confluent_kafka", EntryPoint = "kafka_consumer_CloseOptions_default_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr CloseOptionsDefault(ref IntPtr outErr);

        /// <summary>
        /// Builds an options object from one operation token; CloseOptionsWithTimeout then sets its
        /// timeout in place, since that call returns nothing.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_consumer_CloseOptions_withOperation_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr CloseOptionsWithOperation(IntPtr operation, ref IntPtr outErr);

        /// <summary>
        /// Changes the options object it is given. Pass the result to ConsumerCloseWithOptions and
        /// release it with CloseOptionsDestroy.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_consumer_CloseOptions_withTimeout_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void CloseOptionsWithTimeout(IntPtr options, long timeoutMs, ref IntPtr outErr);

        [DllImport("confluent_kafka", EntryPoint = "kafka_consumer_CloseOptions_destroy_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void CloseOptionsDestroy(IntPtr options, ref IntPtr outErr);

        /// <summary>Consumer operations that report once through the callback, with the opaque, instead of an error slot.</summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_consumer_Consumer_subscribeWithTopicsCb_cb", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void ConsumerSubscribeWithTopicsCb(SafeConsumerHandle consumer, IntPtr topics, ConsumerVoidCallback callback, IntPtr opaque);

        /// <summary>
        /// Every _cb form has no error slot, so a failure reaches the caller only through callback.
        /// The delegate is marshaled to a native function pointer, so it must stay reachable until
        /// it has been called; a delegate made inline and stored nowhere may be collected first.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_consumer_Consumer_subscribeWithTopicsListenerCb_cb", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void ConsumerSubscribeWithTopicsListenerCb(SafeConsumerHandle consumer, IntPtr topics, IntPtr listener, ConsumerVoidCallback callback, IntPtr opaque);

        [DllImport("confluent_kafka", EntryPoint = "kafka_consumer_Consumer_subscribeWithPatternCb_cb", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void ConsumerSubscribeWithPatternCb(SafeConsumerHandle consumer, IntPtr pattern, ConsumerVoidCallback callback, IntPtr opaque);

        [DllImport("confluent_kafka", EntryPoint = "kafka_consumer_Consumer_subscribeWithPatternListenerCb_cb", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void ConsumerSubscribeWithPatternListenerCb(SafeConsumerHandle consumer, IntPtr pattern, IntPtr listener, ConsumerVoidCallback callback, IntPtr opaque);

        [DllImport("confluent_kafka", EntryPoint = "kafka_consumer_Consumer_unsubscribeCb_cb", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void ConsumerUnsubscribeCb(SafeConsumerHandle consumer, ConsumerVoidCallback callback, IntPtr opaque);

        [DllImport("confluent_kafka", EntryPoint = "kafka_consumer_Consumer_assignCb_cb", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void ConsumerAssignCb(SafeConsumerHandle consumer, IntPtr partitions, ConsumerVoidCallback callback, IntPtr opaque);

        [DllImport("confluent_kafka", EntryPoint = "kafka_consumer_Consumer_pauseCb_cb", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void ConsumerPauseCb(SafeConsumerHandle consumer, IntPtr partitions, ConsumerVoidCallback callback, IntPtr opaque);

        [DllImport("confluent_kafka", EntryPoint = "kafka_consumer_Consumer_resumeCb_cb", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void ConsumerResumeCb(SafeConsumerHandle consumer, IntPtr partitions, ConsumerVoidCallback callback, IntPtr opaque);

        /// <summary>
        /// Carries the offset as a bare long, like ConsumerSeekWithOffset.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_consumer_Consumer_seekWithOffsetCb_cb", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void ConsumerSeekWithOffsetCb(SafeConsumerHandle consumer, IntPtr partition, long offset, ConsumerVoidCallback callback, IntPtr opaque);

        [DllImport("confluent_kafka", EntryPoint = "kafka_consumer_Consumer_seekWithOffsetAndMetadataCb_cb", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void ConsumerSeekWithOffsetAndMetadataCb(SafeConsumerHandle consumer, IntPtr partition, IntPtr offsetAndMetadata, ConsumerVoidCallback callback, IntPtr opaque);

        [DllImport("confluent_kafka", EntryPoint = "kafka_consumer_Consumer_seekToBeginningCb_cb", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void ConsumerSeekToBeginningCb(SafeConsumerHandle consumer, IntPtr partitions, ConsumerVoidCallback callback, IntPtr opaque);

        [DllImport("confluent_kafka", EntryPoint = "kafka_consumer_Consumer_seekToEndCb_cb", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void ConsumerSeekToEndCb(SafeConsumerHandle consumer, IntPtr partitions, ConsumerVoidCallback callback, IntPtr opaque);

        /// <summary>
        /// Reports through a ConsumerOptionalScalarCallback, the callback form of the flag-and-lag
        /// pair that ConsumerCurrentLag returns.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_consumer_Consumer_currentLagCb_cb", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void ConsumerCurrentLagCb(SafeConsumerHandle consumer, IntPtr partition, ConsumerOptionalScalarCallback callback, IntPtr opaque);

        /// <summary>
        /// Reports the records pointer through a ConsumerPointerCallback. Operations with a pointer
        /// result use that delegate type, and those with no result use ConsumerVoidCallback.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_consumer_Consumer_pollCb_cb", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void ConsumerPollCb(SafeConsumerHandle consumer, long timeoutMs, ConsumerPointerCallback callback, IntPtr opaque);

        [DllImport("confluent_kafka", EntryPoint = "kafka_consumer_Consumer_commitAsyncCb_cb", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void ConsumerCommitAsyncCb(SafeConsumerHandle consumer, ConsumerVoidCallback callback, IntPtr opaque);

        /// <summary>
        /// Takes two callbacks of different kinds: commitCallback is an object from
        /// OffsetCommitCallbackNew, while callback is the delegate through which this call reports.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_consumer_Consumer_commitAsyncWithCallbackCb_cb", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void ConsumerCommitAsyncWithCallbackCb(SafeConsumerHandle consumer, IntPtr commitCallback, ConsumerVoidCallback callback, IntPtr opaque);

        [DllImport("confluent_kafka", EntryPoint = "kafka_consumer_Consumer_commitAsyncWithOffsetsCallbackCb_cb", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void ConsumerCommitAsyncWithOffsetsCallbackCb(SafeConsumerHandle consumer, IntPtr offsets, IntPtr commitCallback, ConsumerVoidCallback callback, IntPtr opaque);

        [DllImport("confluent_kafka", EntryPoint = "kafka_consumer_Consumer_beginningOffsetsCb_cb", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void ConsumerBeginningOffsetsCb(SafeConsumerHandle consumer, IntPtr partitions, ConsumerPointerCallback callback, IntPtr opaque);

        [DllImport("confluent_kafka", EntryPoint = "kafka_consumer_Consumer_beginningOffsetsWithTimeoutCb_cb", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void ConsumerBeginningOffsetsWithTimeoutCb(SafeConsumerHandle consumer, IntPtr partitions, long timeoutMs, ConsumerPointerCallback callback, IntPtr opaque);

        [DllImport("confluent_kafka", EntryPoint = "kafka_consumer_Consumer_endOffsetsCb_cb", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void ConsumerEndOffsetsCb(SafeConsumerHandle consumer, IntPtr partitions, ConsumerPointerCallback callback, IntPtr opaque);

        [DllImport("confluent_kafka", EntryPoint = "kafka_consumer_Consumer_endOffsetsWithTimeoutCb_cb", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void ConsumerEndOffsetsWithTimeoutCb(SafeConsumerHandle consumer, IntPtr partitions, long timeoutMs, ConsumerPointerCallback callback, IntPtr opaque);

        [DllImport("confluent_kafka", EntryPoint = "kafka_consumer_Consumer_partitionsForCb_cb", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void ConsumerPartitionsForCb(SafeConsumerHandle consumer, IntPtr topic, ConsumerPointerCallback callback, IntPtr opaque);

        [DllImport("confluent_kafka", EntryPoint = "kafka_consumer_Consumer_partitionsForWithTimeoutCb_cb", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void ConsumerPartitionsForWithTimeoutCb(SafeConsumerHandle consumer, IntPtr topic, long timeoutMs, ConsumerPointerCallback callback, IntPtr opaque);

        [DllImport("confluent_kafka", EntryPoint = "kafka_consumer_Consumer_listTopicsCb_cb", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void ConsumerListTopicsCb(SafeConsumerHandle consumer, ConsumerPointerCallback callback, IntPtr opaque);

        [DllImport("confluent_kafka", EntryPoint = "kafka_consumer_Consumer_listTopicsWithTimeoutCb_cb", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void ConsumerListTopicsWithTimeoutCb(SafeConsumerHandle consumer, long timeoutMs, ConsumerPointerCallback callback, IntPtr opaque);

        /// <summary>
        /// Close reports through the same void callback shape as the other _cb forms.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_consumer_Consumer_closeCb_cb", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void ConsumerCloseCb(SafeConsumerHandle consumer, ConsumerVoidCallback callback, IntPtr opaque);

        [DllImport("confluent_kafka", EntryPoint = "kafka_consumer_Consumer_closeWithOptionsCb_cb", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void ConsumerCloseWithOptionsCb(SafeConsumerHandle consumer, IntPtr options, ConsumerVoidCallback callback, IntPtr opaque);

        /// <summary>
        /// Takes the bare mock class pointer rather than a SafeConsumerHandle, as all the mock
        /// hooks do.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_consumer_MockConsumer_rebalanceCb_cb", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void MockConsumerRebalanceCb(IntPtr mock, IntPtr partitions, ConsumerVoidCallback callback, IntPtr opaque);

        /// <summary>
        /// Same as MockConsumerRebalanceCb in shape, reporting once through its delegate.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_consumer_MockConsumer_losePartitionsCb_cb", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void MockConsumerLosePartitionsCb(IntPtr mock, IntPtr partitions, ConsumerVoidCallback callback, IntPtr opaque);

        /// <summary>The reentrancy handle: the same operations, made from inside a callback while the outer call is still running.</summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_consumer_ConsumerHandle_wakeup_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void ConsumerHandleWakeup(SafeConsumerReentrancyHandle handle, ref IntPtr outErr);

        /// <summary>
        /// The handle offers no subscribe, unsubscribe, assign, poll or close, so those calls can
        /// only be made through the consumer view. Every call here passes the
        /// SafeConsumerReentrancyHandle, which the marshaler keeps referenced for the duration of
        /// the call.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_consumer_ConsumerHandle_assignment_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr ConsumerHandleAssignment(SafeConsumerReentrancyHandle handle, ref IntPtr outErr);

        [DllImport("confluent_kafka", EntryPoint = "kafka_consumer_ConsumerHandle_paused_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr ConsumerHandlePaused(SafeConsumerReentrancyHandle handle, ref IntPtr outErr);

        /// <summary>
        /// Pause and resume on the handle take the same partition collection as ConsumerPause and
        /// ConsumerResume.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_consumer_ConsumerHandle_pause_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void ConsumerHandlePause(SafeConsumerReentrancyHandle handle, IntPtr partitions, ref IntPtr outErr);

        [DllImport("confluent_kafka", EntryPoint = "kafka_consumer_ConsumerHandle_resume_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void ConsumerHandleResume(SafeConsumerReentrancyHandle handle, IntPtr partitions, ref IntPtr outErr);

        [DllImport("confluent_kafka", EntryPoint = "kafka_consumer_ConsumerHandle_seekToBeginning_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void ConsumerHandleSeekToBeginning(SafeConsumerReentrancyHandle handle, IntPtr partitions, ref IntPtr outErr);

        [DllImport("confluent_kafka", EntryPoint = "kafka_consumer_ConsumerHandle_seekToEnd_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void ConsumerHandleSeekToEnd(SafeConsumerReentrancyHandle handle, IntPtr partitions, ref IntPtr outErr);

        /// <summary>
        /// Same argument order as ConsumerSeekWithOffset, with the handle in place of the consumer.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_consumer_ConsumerHandle_seekWithOffset_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void ConsumerHandleSeekWithOffset(SafeConsumerReentrancyHandle handle, IntPtr partition, long offset, ref IntPtr outErr);

        [DllImport("confluent_kafka", EntryPoint = "kafka_consumer_ConsumerHandle_seekWithOffsetAndMetadata_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void ConsumerHandleSeekWithOffsetAndMetadata(SafeConsumerReentrancyHandle handle, IntPtr partition, IntPtr offsetAndMetadata, ref IntPtr outErr);

        /// <summary>
        /// Returns a long directly; as with ConsumerPosition, check the error slot before using it.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_consumer_ConsumerHandle_position_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern long ConsumerHandlePosition(SafeConsumerReentrancyHandle handle, IntPtr partition, ref IntPtr outErr);

        [DllImport("confluent_kafka", EntryPoint = "kafka_consumer_ConsumerHandle_positionWithTimeout_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern long ConsumerHandlePositionWithTimeout(SafeConsumerReentrancyHandle handle, IntPtr partition, long timeoutMs, ref IntPtr outErr);

        /// <summary>
        /// Same flag-and-out-lag pair as ConsumerCurrentLag.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_consumer_ConsumerHandle_currentLag_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern sbyte ConsumerHandleCurrentLag(SafeConsumerReentrancyHandle handle, IntPtr partition, out long lag, ref IntPtr outErr);

        /// <summary>
        /// Committed-offset and offset lookups on the handle match their consumer view counterparts
        /// one for one, including the WithTimeout forms.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_consumer_ConsumerHandle_committed_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr ConsumerHandleCommitted(SafeConsumerReentrancyHandle handle, IntPtr partitions, ref IntPtr outErr);

        [DllImport("confluent_kafka", EntryPoint = "kafka_consumer_ConsumerHandle_committedWithTimeout_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr ConsumerHandleCommittedWithTimeout(SafeConsumerReentrancyHandle handle, IntPtr partitions, long timeoutMs, ref IntPtr outErr);

        [DllImport("confluent_kafka", EntryPoint = "kafka_consumer_ConsumerHandle_beginningOffsets_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr ConsumerHandleBeginningOffsets(SafeConsumerReentrancyHandle handle, IntPtr partitions, ref IntPtr outErr);

        [DllImport("confluent_kafka", EntryPoint = "kafka_consumer_ConsumerHandle_beginningOffsetsWithTimeout_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr ConsumerHandleBeginningOffsetsWithTimeout(SafeConsumerReentrancyHandle handle, IntPtr partitions, long timeoutMs, ref IntPtr outErr);

        [DllImport("confluent_kafka", EntryPoint = "kafka_consumer_ConsumerHandle_endOffsets_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr ConsumerHandleEndOffsets(SafeConsumerReentrancyHandle handle, IntPtr partitions, ref IntPtr outErr);

        [DllImport("confluent_kafka", EntryPoint = "kafka_consumer_ConsumerHandle_endOffsetsWithTimeout_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr ConsumerHandleEndOffsetsWithTimeout(SafeConsumerReentrancyHandle handle, IntPtr partitions, long timeoutMs, ref IntPtr outErr);

        [DllImport("confluent_kafka", EntryPoint = "kafka_consumer_ConsumerHandle_offsetsForTimes_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr ConsumerHandleOffsetsForTimes(SafeConsumerReentrancyHandle handle, IntPtr timestampsToSearch, ref IntPtr outErr);

        [DllImport("confluent_kafka", EntryPoint = "kafka_consumer_ConsumerHandle_offsetsForTimesWithTimeout_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr ConsumerHandleOffsetsForTimesWithTimeout(SafeConsumerReentrancyHandle handle, IntPtr timestampsToSearch, long timeoutMs, ref IntPtr outErr);

        [DllImport("confluent_kafka", EntryPoint = "kafka_consumer_ConsumerHandle_partitionsFor_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr ConsumerHandlePartitionsFor(SafeConsumerReentrancyHandle handle, IntPtr topic, ref IntPtr outErr);

        [DllImport("confluent_kafka", EntryPoint = "kafka_consumer_ConsumerHandle_partitionsForWithTimeout_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr ConsumerHandlePartitionsForWithTimeout(SafeConsumerReentrancyHandle handle, IntPtr topic, long timeoutMs, ref IntPtr outErr);

        [DllImport("confluent_kafka", EntryPoint = "kafka_consumer_ConsumerHandle_listTopics_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr ConsumerHandleListTopics(SafeConsumerReentrancyHandle handle, ref IntPtr outErr);

        [DllImport("confluent_kafka", EntryPoint = "kafka_consumer_ConsumerHandle_listTopicsWithTimeout_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr ConsumerHandleListTopicsWithTimeout(SafeConsumerReentrancyHandle handle, long timeoutMs, ref IntPtr outErr);

        [DllImport("confluent_kafka", EntryPoint = "kafka_consumer_ConsumerHandle_groupMetadata_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr ConsumerHandleGroupMetadata(SafeConsumerReentrancyHandle handle, ref IntPtr outErr);

        /// <summary>
        /// The commit forms on the handle match the consumer view's commitSync and commitAsync
        /// forms one for one.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_consumer_ConsumerHandle_commitSync_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void ConsumerHandleCommitSync(SafeConsumerReentrancyHandle handle, ref IntPtr outErr);

        [DllImport("confluent_kafka", EntryPoint = "kafka_consumer_ConsumerHandle_commitSyncWithTimeout_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void ConsumerHandleCommitSyncWithTimeout(SafeConsumerReentrancyHandle handle, long timeoutMs, ref IntPtr outErr);

        [DllImport("confluent_kafka", EntryPoint = "kafka_consumer_ConsumerHandle_commitSyncWithOffsets_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void ConsumerHandleCommitSyncWithOffsets(SafeConsumerReentrancyHandle handle, IntPtr offsets, ref IntPtr outErr);

        [DllImport("confluent_kafka", EntryPoint = "kafka_consumer_ConsumerHandle_commitSyncWithOffsetsTimeout_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void ConsumerHandleCommitSyncWithOffsetsTimeout(SafeConsumerReentrancyHandle handle, IntPtr offsets, long timeoutMs, ref IntPtr outErr);

        [DllImport("confluent_kafka", EntryPoint = "kafka_consumer_ConsumerHandle_commitAsync_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void ConsumerHandleCommitAsync(SafeConsumerReentrancyHandle handle, ref IntPtr outErr);

        /// <summary>
        /// callback is an object from OffsetCommitCallbackNew, as in
        /// ConsumerCommitAsyncWithCallback.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_consumer_ConsumerHandle_commitAsyncWithCallback_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void ConsumerHandleCommitAsyncWithCallback(SafeConsumerReentrancyHandle handle, IntPtr callback, ref IntPtr outErr);

        [DllImport("confluent_kafka", EntryPoint = "kafka_consumer_ConsumerHandle_commitAsyncWithOffsetsCallback_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void ConsumerHandleCommitAsyncWithOffsetsCallback(SafeConsumerReentrancyHandle handle, IntPtr offsets, IntPtr callback, ref IntPtr outErr);

        /// <summary>A poll's batch of records and the fields of each record; headers and timestamp types as read from a record.</summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_consumer_ConsumerRecords_count_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int ConsumerRecordsCount(IntPtr records, ref IntPtr outErr);

        /// <summary>
        /// Partitions present in the batch; ConsumerRecordsRecordsWithPartition then gives the
        /// records for one of them.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_consumer_ConsumerRecords_partitions_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr ConsumerRecordsPartitions(IntPtr records, ref IntPtr outErr);

        /// <summary>
        /// Records of one partition from the batch; each is read with the ConsumerRecord accessors
        /// below.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_consumer_ConsumerRecords_recordsWithPartition_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr ConsumerRecordsRecordsWithPartition(IntPtr records, IntPtr partition, ref IntPtr outErr);

        /// <summary>
        /// Returns the batch's next offsets as one pointer.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_consumer_ConsumerRecords_nextOffsets_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr ConsumerRecordsNextOffsets(IntPtr records, ref IntPtr outErr);

        /// <summary>
        /// Releases a batch returned by ConsumerPoll.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_consumer_ConsumerRecords_destroy_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void ConsumerRecordsDestroy(IntPtr records, ref IntPtr outErr);

        /// <summary>
        /// Offset within its partition, as a 64-bit value.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_consumer_ConsumerRecord_offset_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern long ConsumerRecordOffset(IntPtr record, ref IntPtr outErr);

        /// <summary>
        /// The timestamp is a long; what it measures is given by ConsumerRecordTimestampType.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_consumer_ConsumerRecord_timestamp_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern long ConsumerRecordTimestamp(IntPtr record, ref IntPtr outErr);

        /// <summary>
        /// Returns a timestamp-type token, which TimestampTypeEnum turns into an int.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_consumer_ConsumerRecord_timestampType_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr ConsumerRecordTimestampType(IntPtr record, ref IntPtr outErr);

        /// <summary>
        /// Key as a pointer; its form follows the key deserializer given to KafkaConsumerNew.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_consumer_ConsumerRecord_key_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr ConsumerRecordKey(IntPtr record, ref IntPtr outErr);

        [DllImport("confluent_kafka", EntryPoint = "kafka_consumer_ConsumerRecord_value_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr ConsumerRecordValue(IntPtr record, ref IntPtr outErr);

        /// <summary>
        /// Headers as one pointer; each header is read through RecordHeaderAsHeader, HeaderKey and
        /// HeaderValue.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_consumer_ConsumerRecord_headers_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr ConsumerRecordHeaders(IntPtr record, ref IntPtr outErr);

        /// <summary>
        /// Serialized key size as an int; ConsumerRecordSerializedValueSize gives the value's.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_consumer_ConsumerRecord_serializedKeySize_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int ConsumerRecordSerializedKeySize(IntPtr record, ref IntPtr outErr);

        [DllImport("confluent_kafka", EntryPoint = "kafka_consumer_ConsumerRecord_serializedValueSize_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int ConsumerRecordSerializedValueSize(IntPtr record, ref IntPtr outErr);

        /// <summary>
        /// Leader epoch as an int.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_consumer_ConsumerRecord_leaderEpoch_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int ConsumerRecordLeaderEpoch(IntPtr record, ref IntPtr outErr);

        /// <summary>
        /// The delivery count is a 16-bit short, matching the short passed to
        /// ConsumerRecordOptionsBuilderSetDeliveryCount.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_consumer_ConsumerRecord_deliveryCount_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern short ConsumerRecordDeliveryCount(IntPtr record, ref IntPtr outErr);

        [DllImport("confluent_kafka", EntryPoint = "kafka_consumer_TimestampType_createTime_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr TimestampTypeCreateTime(ref IntPtr outErr);

        /// <summary>
        /// The timestamp-type tokens; TimestampTypeEnum on one of them gives the int to compare
        /// with the type read from a record.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_consumer_TimestampType_logAppendTime_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr TimestampTypeLogAppendTime(ref IntPtr outErr);

        [DllImport("confluent_kafka", EntryPoint = "kafka_consumer_TimestampType_noTimestampType_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr TimestampTypeNoTimestampType(ref IntPtr outErr);

        /// <summary>
        /// Maps a token to an int. For example, the result for a record's type is compared with the
        /// result for TimestampTypeCreateTime to tell whether the record carries create time.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_consumer_TimestampType__enum_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int TimestampTypeEnum(IntPtr timestampType, ref IntPtr outErr);

        /// <summary>
        /// Turns a record header into the header form that HeaderKey and HeaderValue read.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_consumer_RecordHeader_asHeader_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr RecordHeaderAsHeader(IntPtr recordHeader, ref IntPtr outErr);

        [DllImport("confluent_kafka", EntryPoint = "kafka_consumer_Header_key_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr HeaderKey(IntPtr header, ref IntPtr outErr);

        /// <summary>
        /// Returns a KafkaBytes struct by value, so its managed layout has to match what the native
        /// function returns.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_consumer_Header_value_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern KafkaBytes HeaderValue(IntPtr header, ref IntPtr outErr);

        /// <summary>Building consumer records for the mock: the options builder, the options, and the record.</summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_consumer_ConsumerRecordOptionsBuilder_new_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr ConsumerRecordOptionsBuilderNew(ref IntPtr outErr);

        /// <summary>
        /// The build sequence is ConsumerRecordOptionsBuilderNew, any of the setters,
        /// ConsumerRecordOptionsBuilderBuild, then ConsumerRecordOptionsBuilderDestroy; setters
        /// change the builder in place and return nothing.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_consumer_ConsumerRecordOptionsBuilder_setTopic_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void ConsumerRecordOptionsBuilderSetTopic(IntPtr builder, IntPtr topic, ref IntPtr outErr);

        [DllImport("confluent_kafka", EntryPoint = "kafka_consumer_ConsumerRecordOptionsBuilder_setPartition_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void ConsumerRecordOptionsBuilderSetPartition(IntPtr builder, int partition, ref IntPtr outErr);

        [DllImport("confluent_kafka", EntryPoint = "kafka_consumer_ConsumerRecordOptionsBuilder_setOffset_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void ConsumerRecordOptionsBuilderSetOffset(IntPtr builder, long offset, ref IntPtr outErr);

        /// <summary>
        /// The timestamp is a long, the same type ConsumerRecordTimestamp returns.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_consumer_ConsumerRecordOptionsBuilder_setTimestamp_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void ConsumerRecordOptionsBuilderSetTimestamp(IntPtr builder, long timestamp, ref IntPtr outErr);

        /// <summary>
        /// timestampType is a token from one of the TimestampType getters above.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_consumer_ConsumerRecordOptionsBuilder_setTimestampType_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void ConsumerRecordOptionsBuilderSetTimestampType(IntPtr builder, IntPtr timestampType, ref IntPtr outErr);

        [DllImport("confluent_kafka", EntryPoint = "kafka_consumer_ConsumerRecordOptionsBuilder_setSerializedKeySize_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void ConsumerRecordOptionsBuilderSetSerializedKeySize(IntPtr builder, int serializedKeySize, ref IntPtr outErr);

        [DllImport("confluent_kafka", EntryPoint = "kafka_consumer_ConsumerRecordOptionsBuilder_setSerializedValueSize_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void ConsumerRecordOptionsBuilderSetSerializedValueSize(IntPtr builder, int serializedValueSize, ref IntPtr outErr);

        [DllImport("confluent_kafka", EntryPoint = "kafka_consumer_ConsumerRecordOptionsBuilder_setKey_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void ConsumerRecordOptionsBuilderSetKey(IntPtr builder, IntPtr key, ref IntPtr outErr);

        [DllImport("confluent_kafka", EntryPoint = "kafka_consumer_ConsumerRecordOptionsBuilder_setValue_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void ConsumerRecordOptionsBuilderSetValue(IntPtr builder, IntPtr value, ref IntPtr outErr);

        [DllImport("confluent_kafka", EntryPoint = "kafka_consumer_ConsumerRecordOptionsBuilder_setLeaderEpoch_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void ConsumerRecordOptionsBuilderSetLeaderEpoch(IntPtr builder, int leaderEpoch, ref IntPtr outErr);

        /// <summary>
        /// The delivery count is a short, the same width ConsumerRecordDeliveryCount returns.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_consumer_ConsumerRecordOptionsBuilder_setDeliveryCount_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void ConsumerRecordOptionsBuilderSetDeliveryCount(IntPtr builder, short deliveryCount, ref IntPtr outErr);

        [DllImport("confluent_kafka", EntryPoint = "kafka_consumer_ConsumerRecordOptionsBuilder_setHeaders_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void ConsumerRecordOptionsBuilderSetHeaders(IntPtr builder, IntPtr headers, ref IntPtr outErr);

        /// <summary>
        /// The builder and the built options are released separately, with
        /// ConsumerRecordOptionsBuilderDestroy and ConsumerRecordOptionsDestroy.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_consumer_ConsumerRecordOptionsBuilder_build_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr ConsumerRecordOptionsBuilderBuild(IntPtr builder, ref IntPtr outErr);

        [DllImport("confluent_kafka", EntryPoint = "kafka_consumer_ConsumerRecordOptionsBuilder_destroy_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void ConsumerRecordOptionsBuilderDestroy(IntPtr builder, ref IntPtr outErr);

        [DllImport("confluent_kafka", EntryPoint = "kafka_consumer_ConsumerRecordOptions_destroy_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void ConsumerRecordOptionsDestroy(IntPtr options, ref IntPtr outErr);

        /// <summary>
        /// Makes a record from built options; that record can then go to MockConsumerAddRecord.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_consumer_ConsumerRecord_withOptions_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr ConsumerRecordWithOptions(IntPtr options, ref IntPtr outErr);

        /// <summary>
        /// A shorter route to a record, with only topic, partition, offset, key and value.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_consumer_ConsumerRecord_new_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr ConsumerRecordNew(IntPtr topic, int partition, long offset, IntPtr key, IntPtr value, ref IntPtr outErr);

        /// <summary>
        /// Releases a record made by ConsumerRecordWithOptions or ConsumerRecordNew.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_consumer_ConsumerRecord_destroy_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void ConsumerRecordDestroy(IntPtr record, ref IntPtr outErr);

        /// <summary>Consumer group metadata: the consumer's snapshot, and metadata backed by managed getters.</summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_consumer_ConsumerGroupMetadata_new_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr ConsumerGroupMetadataNew(IntPtr self, ConsumerGroupMetadataStringGetter groupId, ConsumerGroupMetadataIntGetter generationId, ConsumerGroupMetadataStringGetter memberId, ConsumerGroupMetadataStringGetter groupInstanceId, ref IntPtr outErr);

        /// <summary>
        /// For metadata built by ConsumerGroupMetadataNew, the managed getters given there back
        /// these reads, so those delegates must stay reachable while the metadata object exists.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_consumer_ConsumerGroupMetadata_groupId_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr ConsumerGroupMetadataGroupId(IntPtr metadata, ref IntPtr outErr);

        /// <summary>
        /// The generation id as an int.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_consumer_ConsumerGroupMetadata_generationId_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int ConsumerGroupMetadataGenerationId(IntPtr metadata, ref IntPtr outErr);

        [DllImport("confluent_kafka", EntryPoint = "kafka_consumer_ConsumerGroupMetadata_memberId_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr ConsumerGroupMetadataMemberId(IntPtr metadata, ref IntPtr outErr);

        [DllImport("confluent_kafka", EntryPoint = "kafka_consumer_ConsumerGroupMetadata_groupInstanceId_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr ConsumerGroupMetadataGroupInstanceId(IntPtr metadata, ref IntPtr outErr);

        /// <summary>
        /// Releases group metadata, such as that returned by ConsumerGroupMetadata.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_consumer_ConsumerGroupMetadata_destroy_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void ConsumerGroupMetadataDestroy(IntPtr metadata, ref IntPtr outErr);

        /// <summary>Offset and timestamp results of an offsets-for-times lookup.</summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_consumer_OffsetAndTimestamp_offset_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern long OffsetAndTimestampOffset(IntPtr offsetAndTimestamp, ref IntPtr outErr);

        /// <summary>
        /// Timestamp as a long, alongside the offset from OffsetAndTimestampOffset.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_consumer_OffsetAndTimestamp_timestamp_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern long OffsetAndTimestampTimestamp(IntPtr offsetAndTimestamp, ref IntPtr outErr);

        [DllImport("confluent_kafka", EntryPoint = "kafka_consumer_OffsetAndTimestamp_leaderEpoch_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int OffsetAndTimestampLeaderEpoch(IntPtr offsetAndTimestamp, ref IntPtr outErr);

        /// <summary>Mock consumer hooks, on the mock class pointer.</summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_consumer_MockConsumer_addRecord_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void MockConsumerAddRecord(IntPtr mock, IntPtr record, ref IntPtr outErr);

        /// <summary>
        /// Rebalances the mock onto the given partitions and reports through the error slot, where
        /// MockConsumerRebalanceCb reports through a delegate.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_consumer_MockConsumer_rebalance_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void MockConsumerRebalance(IntPtr mock, IntPtr partitions, ref IntPtr outErr);

        [DllImport("confluent_kafka", EntryPoint = "kafka_consumer_MockConsumer_losePartitions_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void MockConsumerLosePartitions(IntPtr mock, IntPtr partitions, ref IntPtr outErr);

        /// <summary>
        /// Sets the partitions for one topic, with topic passed as a text pointer.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_consumer_MockConsumer_updatePartitions_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void MockConsumerUpdatePartitions(IntPtr mock, IntPtr topic, IntPtr partitions, ref IntPtr outErr);

        /// <summary>
        /// Beginning and end offsets are seeded separately, each as one offsets pointer.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_consumer_MockConsumer_updateBeginningOffsets_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void MockConsumerUpdateBeginningOffsets(IntPtr mock, IntPtr offsets, ref IntPtr outErr);

        [DllImport("confluent_kafka", EntryPoint = "kafka_consumer_MockConsumer_updateEndOffsets_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void MockConsumerUpdateEndOffsets(IntPtr mock, IntPtr offsets, ref IntPtr outErr);

        [DllImport("confluent_kafka", EntryPoint = "kafka_consumer_MockConsumer_updateDurationOffsets_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void MockConsumerUpdateDurationOffsets(IntPtr mock, IntPtr offsets, ref IntPtr outErr);

        /// <summary>
        /// Sets an error object for the mock's polls.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_consumer_MockConsumer_setPollError_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void MockConsumerSetPollError(IntPtr mock, IntPtr error, ref IntPtr outErr);

        [DllImport("confluent_kafka", EntryPoint = "kafka_consumer_MockConsumer_setOffsetsError_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void MockConsumerSetOffsetsError(IntPtr mock, IntPtr error, ref IntPtr outErr);

        [DllImport("confluent_kafka", EntryPoint = "kafka_consumer_MockConsumer_scheduleNopPollTask_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void MockConsumerScheduleNopPollTask(IntPtr mock, ref IntPtr outErr);

        /// <summary>
        /// The maximum crosses as a long.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_consumer_MockConsumer_setMaxPollRecords_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void MockConsumerSetMaxPollRecords(IntPtr mock, long maxPollRecords, ref IntPtr outErr);

        /// <summary>
        /// Returns, as a long, the timeout recorded for the most recent poll on the mock.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_consumer_MockConsumer_lastPollTimeout_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern long MockConsumerLastPollTimeout(IntPtr mock, ref IntPtr outErr);

        /// <summary>
        /// A one-byte flag telling whether the mock has been closed.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_consumer_MockConsumer_closed_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern sbyte MockConsumerClosed(IntPtr mock, ref IntPtr outErr);
    }
}
