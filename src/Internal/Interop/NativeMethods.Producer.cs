/*
 * Declares P/Invoke entry points into the confluent_kafka native library for the producer side,
 * all using Cdecl, so each managed signature must match its native export in argument order and
 * width. Native objects cross as raw IntPtr values: a config feeds KafkaProducerNew,
 * KafkaProducerAsProducer turns that result into the view the SafeProducerHandle operations take,
 * and every created object has its own destroy entry. Entries ending in _err take a ref IntPtr
 * through which the native side can hand back an error pointer. Entries ending in _cb take a
 * delegate and an opaque pointer instead. Records are assembled through an options builder, built
 * into options, then wrapped into a record before a send.
 */
using System;
using System.Runtime.InteropServices;

namespace Confluent.Kafka.Internal.Interop
{
    /// <summary>
    ///     Bindings for the producer of the native client core: creation and teardown, sends and their records,
    ///     delivery metadata and callbacks, transactions, and the mock producer.
    /// </summary>
    internal static partial class NativeMethods
    {
        /// <summary>Client creation and teardown: configuration, the producer class, its producer view, and the mock class.</summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_producer_ProducerConfig_new_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr ProducerConfigNew(IntPtr configs, ref IntPtr outErr);

        /// <summary>
        /// Releases a config from ProducerConfigNew. Because the config is a raw IntPtr, nothing on
        /// the managed side stops a second destroy or a use after it, so the owner must track its
        /// lifetime.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_producer_ProducerConfig_destroy_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void ProducerConfigDestroy(IntPtr config, ref IntPtr outErr);

        /// <summary>
        /// Takes the config pointer and two serializer pointers and returns the concrete producer,
        /// not the view; the operations below need KafkaProducerAsProducer first.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_producer_KafkaProducer_new_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr KafkaProducerNew(IntPtr config, IntPtr keySerializer, IntPtr valueSerializer, ref IntPtr outErr);

        /// <summary>
        /// The pointer returned here is the one to wrap in a SafeProducerHandle, since every
        /// producer operation takes that handle rather than an IntPtr.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_producer_KafkaProducer_asProducer_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr KafkaProducerAsProducer(IntPtr kafkaProducer, ref IntPtr outErr);

        /// <summary>
        /// Takes the pointer from KafkaProducerNew, not the view from KafkaProducerAsProducer.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_producer_KafkaProducer_destroy_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void KafkaProducerDestroy(IntPtr kafkaProducer, ref IntPtr outErr);

        /// <summary>
        /// The flag is passed as a one-byte sbyte rather than a bool, which P/Invoke would marshal
        /// as a four-byte value by default and so mismatch a one-byte native parameter.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_producer_MockProducer_withAutoComplete_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr MockProducerWithAutoComplete(sbyte autoComplete, ref IntPtr outErr);

        /// <summary>
        /// Mock counterpart of KafkaProducerAsProducer: the view it returns goes into the same
        /// SafeProducerHandle operations, so sends, flushes and transactions run against the mock
        /// without separate bindings.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_producer_MockProducer_asProducer_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr MockProducerAsProducer(IntPtr mock, ref IntPtr outErr);

        /// <summary>
        /// The scripting and inspection entries further down all take this same mock pointer, so
        /// none of them may be called once it is destroyed.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_producer_MockProducer_destroy_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void MockProducerDestroy(IntPtr mock, ref IntPtr outErr);

        /// <summary>Producer operations on the producer view. The ...Cb forms report once through the callback, with the opaque.</summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_producer_Producer_setCallbacksNotify_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void ProducerSetCallbacksNotify(SafeProducerHandle producer, CompletionThread.NotifyCallback notify, IntPtr opaque, ref IntPtr outErr);

        /// <summary>
        /// Passing a SafeProducerHandle lets the marshaller hold a reference on the handle for the
        /// length of the call, so the producer cannot be released while native code runs; the int
        /// result is returned as is.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_producer_Producer_executeCallbacks_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int ProducerExecuteCallbacks(SafeProducerHandle producer, ref IntPtr outErr);

        /// <summary>
        /// The record comes from ProducerRecordWithOptions and the callback from CallbackNew; the
        /// returned IntPtr is produced synchronously, unlike the Cb form below.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_producer_Producer_sendWithCallback_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr ProducerSendWithCallback(SafeProducerHandle producer, IntPtr record, IntPtr callback, ref IntPtr outErr);

        /// <summary>
        /// The handOver delegate is marshalled to a native function pointer that only stays valid
        /// while the delegate is reachable, so the caller must hold a managed reference to it until
        /// it has fired, or the collector may reclaim it first.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_producer_Producer_sendWithCallbackCb_cb", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void ProducerSendWithCallbackCb(SafeProducerHandle producer, IntPtr record, IntPtr callback, ProducerSendCallback handOver, IntPtr opaque);

        /// <summary>
        /// Matches a result to a pending callback by its long callbackId and hands over both a
        /// result pointer and an error pointer in one call.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_producer_Producer_setCallbackResult_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void ProducerSetCallbackResult(SafeProducerHandle producer, long callbackId, IntPtr result, IntPtr error, ref IntPtr outErr);

        /// <summary>
        /// Blocking flush; any failure comes back through outErr rather than an exception from the
        /// marshaller.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_producer_Producer_flush_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void ProducerFlush(SafeProducerHandle producer, ref IntPtr outErr);

        /// <summary>
        /// Same keep-alive rule for the ProducerVoidCallback delegate as for the send handOver: it
        /// must stay referenced until called.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_producer_Producer_flushCb_cb", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void ProducerFlushCb(SafeProducerHandle producer, ProducerVoidCallback callback, IntPtr opaque);

        /// <summary>
        /// The topic is a native pointer, not a marshalled string, so the caller must place the
        /// text in native memory before the call; the result is an IntPtr to a native list.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_producer_Producer_partitionsFor_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr ProducerPartitionsFor(SafeProducerHandle producer, IntPtr topic, ref IntPtr outErr);

        /// <summary>
        /// Reports the partition list through a ProducerListCallback instead of a return value; no
        /// outErr, so failures can only arrive through the callback.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_producer_Producer_partitionsForCb_cb", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void ProducerPartitionsForCb(SafeProducerHandle producer, IntPtr topic, ProducerListCallback callback, IntPtr opaque);

        /// <summary>
        /// Returns metrics as a native pointer that the caller reads through other bindings.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_producer_Producer_metrics_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr ProducerMetrics(SafeProducerHandle producer, ref IntPtr outErr);

        /// <summary>
        /// Close exists only in callback form here; there is no blocking close entry.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_producer_Producer_closeCb_cb", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void ProducerCloseCb(SafeProducerHandle producer, ProducerVoidCallback callback, IntPtr opaque);

        /// <summary>
        /// The timeout is passed as a 64-bit long, so any TimeSpan-style value must be converted to
        /// whole milliseconds before the call.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_producer_Producer_closeWithTimeoutCb_cb", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void ProducerCloseWithTimeoutCb(SafeProducerHandle producer, long timeoutMs, ProducerVoidCallback callback, IntPtr opaque);

        /// <summary>
        /// Following the Kafka transactional producer flow, this runs once before any transaction,
        /// then each transaction goes begin, sends and offsets, then commit or abort.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_producer_Producer_initTransactions_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void ProducerInitTransactions(SafeProducerHandle producer, ref IntPtr outErr);

        /// <summary>
        /// Callback form of initialization; the opaque pointer comes back unchanged to identify the
        /// waiting caller.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_producer_Producer_initTransactionsCb_cb", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void ProducerInitTransactionsCb(SafeProducerHandle producer, ProducerVoidCallback callback, IntPtr opaque);

        /// <summary>
        /// Opens a transaction on a producer that has already been initialized for transactions.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_producer_Producer_beginTransaction_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void ProducerBeginTransaction(SafeProducerHandle producer, ref IntPtr outErr);

        /// <summary>
        /// Callback form of beginning a transaction.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_producer_Producer_beginTransactionCb_cb", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void ProducerBeginTransactionCb(SafeProducerHandle producer, ProducerVoidCallback callback, IntPtr opaque);

        /// <summary>
        /// Both offsets and groupMetadata are native pointers built beforehand; this adds consumer
        /// offsets to the open transaction.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_producer_Producer_sendOffsetsToTransaction_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void ProducerSendOffsetsToTransaction(SafeProducerHandle producer, IntPtr offsets, IntPtr groupMetadata, ref IntPtr outErr);

        /// <summary>
        /// Callback form of sending offsets, with the same two native inputs.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_producer_Producer_sendOffsetsToTransactionCb_cb", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void ProducerSendOffsetsToTransactionCb(SafeProducerHandle producer, IntPtr offsets, IntPtr groupMetadata, ProducerVoidCallback callback, IntPtr opaque);

        /// <summary>
        /// Commits the open transaction; errors come back through outErr.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_producer_Producer_commitTransaction_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void ProducerCommitTransaction(SafeProducerHandle producer, ref IntPtr outErr);

        /// <summary>
        /// Callback form of the commit.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_producer_Producer_commitTransactionCb_cb", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void ProducerCommitTransactionCb(SafeProducerHandle producer, ProducerVoidCallback callback, IntPtr opaque);

        /// <summary>
        /// Aborts the open transaction; errors come back through outErr.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_producer_Producer_abortTransaction_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void ProducerAbortTransaction(SafeProducerHandle producer, ref IntPtr outErr);

        /// <summary>
        /// Callback form of the abort.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_producer_Producer_abortTransactionCb_cb", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void ProducerAbortTransactionCb(SafeProducerHandle producer, ProducerVoidCallback callback, IntPtr opaque);

        /// <summary>Records to send: the options builder, the options, the record, and its headers.</summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_producer_ProducerRecordOptionsBuilder_new_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr ProducerRecordOptionsBuilderNew(ref IntPtr outErr);

        /// <summary>
        /// The topic, like the key and value, is a native pointer that must already hold the data
        /// when this is called.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_producer_ProducerRecordOptionsBuilder_setTopic_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void ProducerRecordOptionsBuilderSetTopic(IntPtr builder, IntPtr topic, ref IntPtr outErr);

        /// <summary>
        /// Partition is a 32-bit int on both sides.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_producer_ProducerRecordOptionsBuilder_setPartition_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void ProducerRecordOptionsBuilderSetPartition(IntPtr builder, int partition, ref IntPtr outErr);

        /// <summary>
        /// Timestamp is a 64-bit long; the unit is whatever the native record expects.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_producer_ProducerRecordOptionsBuilder_setTimestamp_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void ProducerRecordOptionsBuilderSetTimestamp(IntPtr builder, long timestamp, ref IntPtr outErr);

        /// <summary>
        /// Key and value are opaque native pointers, so whatever serialization applies happens
        /// before these setters.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_producer_ProducerRecordOptionsBuilder_setKey_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void ProducerRecordOptionsBuilderSetKey(IntPtr builder, IntPtr key, ref IntPtr outErr);

        /// <summary>
        /// Sets the value the same way as the key.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_producer_ProducerRecordOptionsBuilder_setValue_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void ProducerRecordOptionsBuilderSetValue(IntPtr builder, IntPtr value, ref IntPtr outErr);

        /// <summary>
        /// Takes the headers view from RecordHeadersAsHeaders, not the RecordHeaders pointer
        /// itself.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_producer_ProducerRecordOptionsBuilder_setHeaders_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void ProducerRecordOptionsBuilderSetHeaders(IntPtr builder, IntPtr headers, ref IntPtr outErr);

        /// <summary>
        /// Produces the options that ProducerRecordWithOptions consumes; builder and options each
        /// keep their own destroy entry, so both lifetimes need handling.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_producer_ProducerRecordOptionsBuilder_build_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr ProducerRecordOptionsBuilderBuild(IntPtr builder, ref IntPtr outErr);

        /// <summary>
        /// Releases the builder through its own destroy entry, separate from the options it built.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_producer_ProducerRecordOptionsBuilder_destroy_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void ProducerRecordOptionsBuilderDestroy(IntPtr builder, ref IntPtr outErr);

        /// <summary>
        /// Releases options produced by the builder's build call.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_producer_ProducerRecordOptions_destroy_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void ProducerRecordOptionsDestroy(IntPtr options, ref IntPtr outErr);

        /// <summary>
        /// Final step of record assembly; the returned record is what both send forms take.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_producer_ProducerRecord_withOptions_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr ProducerRecordWithOptions(IntPtr options, ref IntPtr outErr);

        /// <summary>
        /// Releases a record made by ProducerRecordWithOptions.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_producer_ProducerRecord_destroy_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void ProducerRecordDestroy(IntPtr record, ref IntPtr outErr);

        /// <summary>
        /// Creates an empty native header set to be filled with HeadersAddWithKeyValue.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_producer_RecordHeaders_new_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr RecordHeadersNew(ref IntPtr outErr);

        /// <summary>
        /// Converts a RecordHeaders pointer into the headers view that the add, toArray and builder
        /// setter take.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_producer_RecordHeaders_asHeaders_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr RecordHeadersAsHeaders(IntPtr recordHeaders, ref IntPtr outErr);

        /// <summary>
        /// Takes the RecordHeaders pointer from RecordHeadersNew, not the view.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_producer_RecordHeaders_destroy_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void RecordHeadersDestroy(IntPtr recordHeaders, ref IntPtr outErr);

        /// <summary>
        /// The value is a KafkaBytes struct passed by value, so its fields are copied into the call
        /// while the key stays a native pointer.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_producer_Headers_addWithKeyValue_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void HeadersAddWithKeyValue(IntPtr headers, IntPtr key, KafkaBytes value, ref IntPtr outErr);

        /// <summary>
        /// Returns the headers as a native array pointer for reading back.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_producer_Headers_toArray_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr HeadersToArray(IntPtr headers, ref IntPtr outErr);

        /// <summary>The metadata of a delivered record, and the delivery callback object.</summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_producer_RecordMetadata_offset_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern long RecordMetadataOffset(IntPtr metadata, ref IntPtr outErr);

        /// <summary>
        /// Every metadata accessor takes the same metadata pointer, each reading one field and
        /// reporting failures through outErr.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_producer_RecordMetadata_partition_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int RecordMetadataPartition(IntPtr metadata, ref IntPtr outErr);

        /// <summary>
        /// The topic returns as a native pointer that the caller converts to a managed string.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_producer_RecordMetadata_topic_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr RecordMetadataTopic(IntPtr metadata, ref IntPtr outErr);

        /// <summary>
        /// Timestamp comes back as a 64-bit long.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_producer_RecordMetadata_timestamp_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern long RecordMetadataTimestamp(IntPtr metadata, ref IntPtr outErr);

        /// <summary>
        /// Serialized sizes come back as 32-bit ints, for the key here and the value below.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_producer_RecordMetadata_serializedKeySize_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int RecordMetadataSerializedKeySize(IntPtr metadata, ref IntPtr outErr);

        /// <summary>
        /// Serialized size of the value, read like the key size.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_producer_RecordMetadata_serializedValueSize_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int RecordMetadataSerializedValueSize(IntPtr metadata, ref IntPtr outErr);

        /// <summary>
        /// Wraps a self pointer and an onCompletion delegate into a native callback object for
        /// ProducerSendWithCallback; the delegate must stay referenced for as long as the object
        /// can fire.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_producer_Callback_new_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr CallbackNew(IntPtr self, CallbackOnCompletion onCompletion, ref IntPtr outErr);

        /// <summary>Mock producer scripting and inspection; the first argument is the mock class pointer.</summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_producer_MockProducer_completeNext_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern sbyte MockProducerCompleteNext(IntPtr mock, ref IntPtr outErr);

        /// <summary>
        /// Takes a native error pointer for the next pending send; the sbyte result is returned
        /// without conversion to bool.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_producer_MockProducer_errorNext_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern sbyte MockProducerErrorNext(IntPtr mock, IntPtr error, ref IntPtr outErr);

        /// <summary>
        /// Returns the mock's recorded history as a native pointer.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_producer_MockProducer_history_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr MockProducerHistory(IntPtr mock, ref IntPtr outErr);

        /// <summary>
        /// Resets the mock's recorded state in place, keeping the mock itself alive.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_producer_MockProducer_clear_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void MockProducerClear(IntPtr mock, ref IntPtr outErr);

        /// <summary>
        /// Returns a one-byte sbyte, as do the other mock checks, which the caller turns into a
        /// managed flag.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_producer_MockProducer_closed_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern sbyte MockProducerClosed(IntPtr mock, ref IntPtr outErr);

        /// <summary>
        /// Checks the mock's flushed state, returned as an sbyte like the closed check.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_producer_MockProducer_flushed_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern sbyte MockProducerFlushed(IntPtr mock, ref IntPtr outErr);

        /// <summary>
        /// The setters from here on each take a native error pointer for one producer operation on
        /// the mock.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_producer_MockProducer_setSendError_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void MockProducerSetSendError(IntPtr mock, IntPtr error, ref IntPtr outErr);

        /// <summary>
        /// Sets the error for flush.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_producer_MockProducer_setFlushError_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void MockProducerSetFlushError(IntPtr mock, IntPtr error, ref IntPtr outErr);

        /// <summary>
        /// Sets the error for partitionsFor.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_producer_MockProducer_setPartitionsForError_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void MockProducerSetPartitionsForError(IntPtr mock, IntPtr error, ref IntPtr outErr);

        /// <summary>
        /// Sets the error for initTransactions.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_producer_MockProducer_setInitTransactionError_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void MockProducerSetInitTransactionError(IntPtr mock, IntPtr error, ref IntPtr outErr);

        /// <summary>
        /// Sets the error for beginTransaction.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_producer_MockProducer_setBeginTransactionError_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void MockProducerSetBeginTransactionError(IntPtr mock, IntPtr error, ref IntPtr outErr);

        /// <summary>
        /// Sets the error for sending offsets to the transaction.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_producer_MockProducer_setSendOffsetsToTransactionError_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void MockProducerSetSendOffsetsToTransactionError(IntPtr mock, IntPtr error, ref IntPtr outErr);

        /// <summary>
        /// Sets the error for commitTransaction.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_producer_MockProducer_setCommitTransactionError_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void MockProducerSetCommitTransactionError(IntPtr mock, IntPtr error, ref IntPtr outErr);

        /// <summary>
        /// Sets the error for abortTransaction.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_producer_MockProducer_setAbortTransactionError_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void MockProducerSetAbortTransactionError(IntPtr mock, IntPtr error, ref IntPtr outErr);

        /// <summary>
        /// Takes no error pointer; it changes the mock's own transactional state.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_producer_MockProducer_fenceProducer_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void MockProducerFenceProducer(IntPtr mock, ref IntPtr outErr);

        /// <summary>
        /// The transaction checks below each return an sbyte and take only the mock pointer.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_producer_MockProducer_transactionInitialized_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern sbyte MockProducerTransactionInitialized(IntPtr mock, ref IntPtr outErr);

        /// <summary>
        /// Reports whether a transaction is in flight on the mock.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_producer_MockProducer_transactionInFlight_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern sbyte MockProducerTransactionInFlight(IntPtr mock, ref IntPtr outErr);

        /// <summary>
        /// Reports whether the mock's transaction was committed.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_producer_MockProducer_transactionCommitted_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern sbyte MockProducerTransactionCommitted(IntPtr mock, ref IntPtr outErr);

        /// <summary>
        /// Reports whether the mock's transaction was aborted.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_producer_MockProducer_transactionAborted_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern sbyte MockProducerTransactionAborted(IntPtr mock, ref IntPtr outErr);

        /// <summary>
        /// Reports whether offsets were sent, as an sbyte like the checks above.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_producer_MockProducer_sentOffsets_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern sbyte MockProducerSentOffsets(IntPtr mock, ref IntPtr outErr);

        /// <summary>
        /// The commit count comes back as a 64-bit long rather than a flag.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_producer_MockProducer_commitCount_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern long MockProducerCommitCount(IntPtr mock, ref IntPtr outErr);

        /// <summary>
        /// Returns the recorded consumer group offsets as a native pointer.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_producer_MockProducer_consumerGroupOffsetsHistory_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr MockProducerConsumerGroupOffsetsHistory(IntPtr mock, ref IntPtr outErr);

        /// <summary>
        /// Returns the offsets not yet committed, also as a native pointer.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_producer_MockProducer_uncommittedOffsets_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr MockProducerUncommittedOffsets(IntPtr mock, ref IntPtr outErr);
    }
}
