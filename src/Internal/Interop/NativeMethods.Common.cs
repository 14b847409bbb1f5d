/*
 * Declares the native entry points for the client core's shared objects, which cross the boundary
 * only as opaque IntPtr pointers. Every binding uses the cdecl convention, and each entry point
 * whose name ends in _err takes an IntPtr error slot by reference that the native side may set, so
 * a caller passes a slot and checks it after the call before using the return value. Objects are
 * made by the new and with functions, read through their accessors, and released by the matching
 * destroy function. KafkaFutureGetCb is the one entry point here with no error slot; it reports
 * through its delegate instead.
 */
using System;
using System.Runtime.InteropServices;

namespace Confluent.Kafka.Internal.Interop
{
    /// <summary>
    ///     Bindings for the shared object model of the native client core: errors and their payload views,
    ///     lists, maps, iterators, futures, the metrics view and the common value objects.
    /// </summary>
    internal static partial class NativeMethods
    {
        /// <summary>Error objects: cause, constructors and the local-callback part.</summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_common_Error_source_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr ErrorSource(IntPtr error, ref IntPtr outErr);

        /// <summary>
        /// Builds an error from message, which is passed as a bare IntPtr. The marshaler does no
        /// string conversion here, so the caller must place the text in native memory in the form
        /// the native side reads, and keep it valid for at least the whole call.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_common_Error_kafkaMessage_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr ErrorKafkaMessage(IntPtr message, ref IntPtr outErr);

        /// <summary>
        /// Same shape as ErrorKafkaMessage, with the same rules for the message pointer; only the
        /// native constructor, and so the kind of error made, differs.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_common_Error_timeout_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr ErrorTimeout(IntPtr message, ref IntPtr outErr);

        /// <summary>
        /// Stores opaque inside the new error and is handed a release delegate for it. The
        /// marshaler turns release into a native function pointer that stays callable only while
        /// the delegate object is reachable, so the managed side must hold a reference to that
        /// delegate for as long as any error made here can still invoke it; an inline lambda that
        /// nothing keeps can be collected first.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_common_Error_localCallback_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr ErrorLocalCallback(IntPtr message, IntPtr opaque, ManagedExceptionCarrier.ReleaseCallback release, ref IntPtr outErr);

        /// <summary>
        /// Yields the local-callback part of an error, which is the input LocalCallbackErrorOpaque
        /// needs; the two are called in that order to get back to the opaque pointer given to
        /// ErrorLocalCallback.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_common_Error_localCallbackError_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr ErrorLocalCallbackError(IntPtr error, ref IntPtr outErr);

        /// <summary>
        /// Returns the opaque pointer as a bare IntPtr; turning it back into a managed object is
        /// the caller's job, and a zero value has to be handled before attempting that.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_common_LocalCallbackError_opaque_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr LocalCallbackErrorOpaque(IntPtr localCallbackError, ref IntPtr outErr);

        /// <summary>Error payload views: each returns a view borrowed from the error, or zero when absent.</summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_common_Error_topicAuthorizationView_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr ErrorTopicAuthorizationView(IntPtr error, ref IntPtr outErr);

        /// <summary>
        /// As with every view getter in this group, a zero result is an ordinary answer meaning
        /// this error lacks that payload, while a failed call is reported through outErr. Callers
        /// can therefore try the getters one after another and use the first nonzero view.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_common_Error_groupAuthorizationView_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr ErrorGroupAuthorizationView(IntPtr error, ref IntPtr outErr);

        /// <summary>
        /// The view returned here is what InvalidTopicErrorInvalidTopics reads; because it is
        /// borrowed, the error must stay alive until that read is done.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_common_Error_invalidTopicView_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr ErrorInvalidTopicView(IntPtr error, ref IntPtr outErr);

        /// <summary>
        /// Read with ResourceNotFoundErrorResource, under the same lifetime rule as the other
        /// views.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_common_Error_resourceNotFoundView_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr ErrorResourceNotFoundView(IntPtr error, ref IntPtr outErr);

        /// <summary>
        /// Read with DuplicateResourceErrorResource.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_common_Error_duplicateResourceView_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr ErrorDuplicateResourceView(IntPtr error, ref IntPtr outErr);

        /// <summary>
        /// Read with RecordTooLargeErrorRecordTooLargePartitions, which hands back a collection the
        /// caller then owns.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_common_Error_recordTooLargeView_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr ErrorRecordTooLargeView(IntPtr error, ref IntPtr outErr);

        /// <summary>
        /// Read with ThrottlingQuotaExceededErrorThrottleTimeMs, which returns a plain int with
        /// nothing to release.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_common_Error_throttlingQuotaExceededView_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr ErrorThrottlingQuotaExceededView(IntPtr error, ref IntPtr outErr);

        /// <summary>
        /// Read with the three QuotaViolationError accessors: the metric name, its value and its
        /// bound.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_common_Error_quotaViolationView_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr ErrorQuotaViolationView(IntPtr error, ref IntPtr outErr);

        /// <summary>
        /// Read with ConsumerOffsetOutOfRangeErrorOffsetOutOfRangePartitions.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_common_Error_consumerOffsetOutOfRangeView_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr ErrorConsumerOffsetOutOfRangeView(IntPtr error, ref IntPtr outErr);

        /// <summary>
        /// Read with two accessors, one for the out-of-range partitions and one for the divergent
        /// offsets, each giving its own caller-owned collection.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_common_Error_consumerLogTruncationView_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr ErrorConsumerLogTruncationView(IntPtr error, ref IntPtr outErr);

        /// <summary>
        /// Read with ConsumerNoOffsetForPartitionErrorPartitions.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_common_Error_consumerNoOffsetForPartitionView_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr ErrorConsumerNoOffsetForPartitionView(IntPtr error, ref IntPtr outErr);

        /// <summary>Payload view accessors: lists and maps are owned by the caller, strings and names borrowed.</summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_common_TopicAuthorizationError_unauthorizedTopics_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr TopicAuthorizationErrorUnauthorizedTopics(IntPtr view, ref IntPtr outErr);

        /// <summary>
        /// The group id comes back as a borrowed text pointer, so it has to be copied into a
        /// managed string before the error behind the view is released.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_common_GroupAuthorizationError_groupId_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr GroupAuthorizationErrorGroupId(IntPtr view, ref IntPtr outErr);

        /// <summary>
        /// The returned list belongs to the caller: read it through ListSize and ListGet, then
        /// release it once with ListDestroy.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_common_InvalidTopicError_invalidTopics_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr InvalidTopicErrorInvalidTopics(IntPtr view, ref IntPtr outErr);

        /// <summary>
        /// The resource comes back as an untyped pointer; this signature fixes neither its kind nor
        /// how it is released.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_common_ResourceNotFoundError_resource_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr ResourceNotFoundErrorResource(IntPtr view, ref IntPtr outErr);

        /// <summary>
        /// Same shape as ResourceNotFoundErrorResource, read from the duplicate-resource view.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_common_DuplicateResourceError_resource_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr DuplicateResourceErrorResource(IntPtr view, ref IntPtr outErr);

        /// <summary>
        /// Returns a new collection owned by the caller, which releases it after reading.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_common_RecordTooLargeError_recordTooLargePartitions_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr RecordTooLargeErrorRecordTooLargePartitions(IntPtr view, ref IntPtr outErr);

        /// <summary>
        /// The result is an int of milliseconds. A failed call still returns some int, so the error
        /// slot has to be checked before the number is used; for example, a 0 could be a real zero
        /// throttle or a failure.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_common_ThrottlingQuotaExceededError_throttleTimeMs_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int ThrottlingQuotaExceededErrorThrottleTimeMs(IntPtr view, ref IntPtr outErr);

        /// <summary>
        /// Borrowed text, copied out before the error behind the view is released.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_common_QuotaViolationError_metricName_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr QuotaViolationErrorMetricName(IntPtr view, ref IntPtr outErr);

        /// <summary>
        /// Value and bound both cross as doubles, so they can be compared directly with no
        /// conversion.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_common_QuotaViolationError_value_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern double QuotaViolationErrorValue(IntPtr view, ref IntPtr outErr);

        [DllImport("confluent_kafka", EntryPoint = "kafka_common_QuotaViolationError_bound_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern double QuotaViolationErrorBound(IntPtr view, ref IntPtr outErr);

        /// <summary>
        /// Caller-owned collection of the partitions whose offsets were out of range.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_common_ConsumerOffsetOutOfRangeError_offsetOutOfRangePartitions_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr ConsumerOffsetOutOfRangeErrorOffsetOutOfRangePartitions(IntPtr view, ref IntPtr outErr);

        /// <summary>
        /// Returns its own collection, separate from the one
        /// ConsumerLogTruncationErrorDivergentOffsets gives, so each is released on its own.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_common_ConsumerLogTruncationError_offsetOutOfRangePartitions_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr ConsumerLogTruncationErrorOffsetOutOfRangePartitions(IntPtr view, ref IntPtr outErr);

        [DllImport("confluent_kafka", EntryPoint = "kafka_common_ConsumerLogTruncationError_divergentOffsets_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr ConsumerLogTruncationErrorDivergentOffsets(IntPtr view, ref IntPtr outErr);

        /// <summary>
        /// Caller-owned collection, released by the caller after reading.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_common_ConsumerNoOffsetForPartitionError_partitions_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr ConsumerNoOffsetForPartitionErrorPartitions(IntPtr view, ref IntPtr outErr);

        /// <summary>Lists of untyped elements.</summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_common_List_new_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr ListNew(ref IntPtr outErr);

        /// <summary>
        /// Adds element to the list; afterwards ListSize counts it and ListGet can reach it by
        /// index. The element crosses as a bare pointer, so the list holds no managed reference to
        /// whatever is behind it.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_common_List_add_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void ListAdd(IntPtr list, IntPtr element, ref IntPtr outErr);

        /// <summary>
        /// The size is a 32-bit int. Valid indexes for ListGet run from 0 to size minus 1; for
        /// example, a size of 3 allows 0, 1 and 2, and a size of 0 allows none.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_common_List_size_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int ListSize(IntPtr list, ref IntPtr outErr);

        /// <summary>
        /// The index is passed on unchanged, so a value outside 0 to ListSize minus 1 is not caught
        /// on the managed side of this call.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_common_List_get_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr ListGet(IntPtr list, int index, ref IntPtr outErr);

        /// <summary>
        /// After this call the list pointer must not reach any list function again, including a
        /// second ListDestroy.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_common_List_destroy_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void ListDestroy(IntPtr list, ref IntPtr outErr);

        /// <summary>Insertion-ordered maps with indexed access.</summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_common_Map_new_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr MapNew(ref IntPtr outErr);

        /// <summary>
        /// Adds a key and value pair; both cross as bare pointers, and MapKey and MapValue later
        /// return them by position.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_common_Map_put_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void MapPut(IntPtr map, IntPtr key, IntPtr value, ref IntPtr outErr);

        /// <summary>
        /// Indexes for MapKey and MapValue run from 0 to this size minus 1, so a size of 0 means
        /// neither may be called.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_common_Map_size_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int MapSize(IntPtr map, ref IntPtr outErr);

        /// <summary>
        /// MapKey and MapValue called with the same index give one entry; for example, index 1
        /// gives the key and value of the second entry added.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_common_Map_key_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr MapKey(IntPtr map, int index, ref IntPtr outErr);

        [DllImport("confluent_kafka", EntryPoint = "kafka_common_Map_value_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr MapValue(IntPtr map, int index, ref IntPtr outErr);

        /// <summary>
        /// Releases the map; no map function may be given this pointer afterwards.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_common_Map_destroy_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void MapDestroy(IntPtr map, ref IntPtr outErr);

        /// <summary>Map iterators and their borrowed entries.</summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_common_Iterator_hasNext_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern sbyte IteratorHasNext(IntPtr iterator, ref IntPtr outErr);

        /// <summary>
        /// Call this only after IteratorHasNext has reported another entry. The loop is
        /// IteratorHasNext, IteratorNext, then MapEntryKey and MapEntryValue on the entry, repeated
        /// until IteratorHasNext reports no more, and finally IteratorDestroy.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_common_Iterator_next_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr IteratorNext(IntPtr iterator, ref IntPtr outErr);

        /// <summary>
        /// Because the entries are borrowed, read their key and value before this call, never
        /// after.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_common_Iterator_destroy_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void IteratorDestroy(IntPtr iterator, ref IntPtr outErr);

        /// <summary>
        /// Key of an entry returned by IteratorNext, valid for as long as that entry is.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_common_MapEntry_key_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr MapEntryKey(IntPtr entry, ref IntPtr outErr);

        /// <summary>
        /// Value of the same entry, under the same lifetime as its key.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_common_MapEntry_value_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr MapEntryValue(IntPtr entry, ref IntPtr outErr);

        /// <summary>Futures: the value is borrowed from the future; the callback's error is the receiver's.</summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_common_KafkaFuture_isDone_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern sbyte KafkaFutureIsDone(SafeKafkaFutureHandle future, ref IntPtr outErr);

        /// <summary>
        /// The future crosses as a SafeKafkaFutureHandle, so the marshaler holds a reference on
        /// that handle for the whole call and another thread cannot release it midway. The value
        /// returned is borrowed and can be used only while the future lives.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_common_KafkaFuture_get_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr KafkaFutureGet(SafeKafkaFutureHandle future, ref IntPtr outErr);

        /// <summary>
        /// There is no error slot: the outcome reaches callback together with opaque. The callback
        /// delegate becomes a native function pointer, so it must stay reachable until the native
        /// side has called it.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_common_KafkaFuture_getCb_cb", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void KafkaFutureGetCb(SafeKafkaFutureHandle future, KafkaFutureGetCallback callback, IntPtr opaque);

        /// <summary>
        /// Takes the bare pointer instead of a SafeKafkaFutureHandle, so the marshaler adds no
        /// reference count around this call as it does for the other future bindings. After it, no
        /// other call may use that future.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_common_KafkaFuture_destroy_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void KafkaFutureDestroy(IntPtr future, ref IntPtr outErr);

        /// <summary>The metrics view: metric names, metrics and their values.</summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_common_MetricsView_iterator_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr MetricsViewIterator(IntPtr view, ref IntPtr outErr);

        /// <summary>
        /// Releases a metrics view, such as the one ConsumerMetrics returns; MetricsViewIterator
        /// walks the view through the shared iterator functions.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_common_MetricsView_destroy_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void MetricsViewDestroy(IntPtr view, ref IntPtr outErr);

        /// <summary>
        /// The metric's name as a text pointer, copied out like the other strings here.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_common_MetricName_name_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr MetricNameName(IntPtr name, ref IntPtr outErr);

        [DllImport("confluent_kafka", EntryPoint = "kafka_common_MetricName_group_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr MetricNameGroup(IntPtr name, ref IntPtr outErr);

        /// <summary>
        /// Description text, read the same way as the name and the group.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_common_MetricName_description_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr MetricNameDescription(IntPtr name, ref IntPtr outErr);

        [DllImport("confluent_kafka", EntryPoint = "kafka_common_MetricName_tags_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr MetricNameTags(IntPtr name, ref IntPtr outErr);

        /// <summary>
        /// Views a KafkaMetric as a Metric, the form MetricMetricValue accepts. The read chain is
        /// MetricMetricValue, then MetricValueEnum to learn the value's kind, then the matching As
        /// accessor, and finally MetricValueDestroy.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_common_KafkaMetric_asMetric_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr KafkaMetricAsMetric(IntPtr kafkaMetric, ref IntPtr outErr);

        /// <summary>
        /// The value is a separate object, released with MetricValueDestroy once it has been read.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_common_Metric_metricValue_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr MetricMetricValue(IntPtr metric, ref IntPtr outErr);

        /// <summary>
        /// Returns an int tag for the value's kind; only the As accessor that matches this tag
        /// should be called on the value.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_common_MetricValue__enum_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int MetricValueEnum(IntPtr value, ref IntPtr outErr);

        /// <summary>
        /// Text form of the value, returned as a pointer whose contents must be copied out.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_common_MetricValue_asString_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr MetricValueAsString(IntPtr value, ref IntPtr outErr);

        /// <summary>
        /// 64-bit integer form of the value.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_common_MetricValue_asLong_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern long MetricValueAsLong(IntPtr value, ref IntPtr outErr);

        /// <summary>
        /// 32-bit integer form of the value.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_common_MetricValue_asInt_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int MetricValueAsInt(IntPtr value, ref IntPtr outErr);

        /// <summary>
        /// Floating-point form of the value.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_common_MetricValue_asDouble_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern double MetricValueAsDouble(IntPtr value, ref IntPtr outErr);

        [DllImport("confluent_kafka", EntryPoint = "kafka_common_MetricValue_destroy_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void MetricValueDestroy(IntPtr value, ref IntPtr outErr);

        /// <summary>Node.</summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_common_Node_withRackIsFenced_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr NodeWithRackIsFenced(int id, IntPtr host, int port, IntPtr rack, sbyte fenced, ref IntPtr outErr);

        /// <summary>
        /// The Node accessors mirror the arguments of NodeWithRackIsFenced: id, host, port, rack
        /// and the fenced flag.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_common_Node_id_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int NodeId(IntPtr node, ref IntPtr outErr);

        /// <summary>
        /// Host as a text pointer; copy it out before NodeDestroy.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_common_Node_host_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr NodeHost(IntPtr node, ref IntPtr outErr);

        [DllImport("confluent_kafka", EntryPoint = "kafka_common_Node_port_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int NodePort(IntPtr node, ref IntPtr outErr);

        /// <summary>
        /// Rack as a text pointer, read the same way as the host.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_common_Node_rack_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr NodeRack(IntPtr node, ref IntPtr outErr);

        /// <summary>
        /// The fenced flag comes back as one signed byte rather than a bool, whose default
        /// marshaling expects four bytes. The same byte form is used for fenced when a node is
        /// built.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_common_Node_isFenced_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern sbyte NodeIsFenced(IntPtr node, ref IntPtr outErr);

        /// <summary>
        /// Releases a node; afterwards no Node accessor may be given its pointer.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_common_Node_destroy_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void NodeDestroy(IntPtr node, ref IntPtr outErr);

        /// <summary>PartitionInfo: the replica lists are new lists owned by the caller.</summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_common_PartitionInfo_withOfflineReplicas_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr PartitionInfoWithOfflineReplicas(IntPtr topic, int partition, IntPtr leader, IntPtr replicas, IntPtr inSyncReplicas, IntPtr offlineReplicas, ref IntPtr outErr);

        /// <summary>
        /// Topic as a text pointer, copied out before PartitionInfoDestroy.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_common_PartitionInfo_topic_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr PartitionInfoTopic(IntPtr info, ref IntPtr outErr);

        [DllImport("confluent_kafka", EntryPoint = "kafka_common_PartitionInfo_partition_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int PartitionInfoPartition(IntPtr info, ref IntPtr outErr);

        /// <summary>
        /// The leader as a node pointer, of the same kind the Node accessors read.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_common_PartitionInfo_leader_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr PartitionInfoLeader(IntPtr info, ref IntPtr outErr);

        /// <summary>
        /// A new list owned by the caller, released with ListDestroy after reading; the in-sync and
        /// offline replica getters below follow the same rule.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_common_PartitionInfo_replicas_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr PartitionInfoReplicas(IntPtr info, ref IntPtr outErr);

        [DllImport("confluent_kafka", EntryPoint = "kafka_common_PartitionInfo_inSyncReplicas_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr PartitionInfoInSyncReplicas(IntPtr info, ref IntPtr outErr);

        [DllImport("confluent_kafka", EntryPoint = "kafka_common_PartitionInfo_offlineReplicas_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr PartitionInfoOfflineReplicas(IntPtr info, ref IntPtr outErr);

        [DllImport("confluent_kafka", EntryPoint = "kafka_common_PartitionInfo_destroy_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void PartitionInfoDestroy(IntPtr info, ref IntPtr outErr);

        /// <summary>TopicPartitionInfo.</summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_common_TopicPartitionInfo_new_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr TopicPartitionInfoNew(int partition, IntPtr leader, IntPtr replicas, IntPtr isr, ref IntPtr outErr);

        /// <summary>
        /// Extends TopicPartitionInfoNew with two more collections, elr and lastKnownElr, passed
        /// after isr in the same way as replicas and isr.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_common_TopicPartitionInfo_withElrLastKnownElr_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr TopicPartitionInfoWithElrLastKnownElr(int partition, IntPtr leader, IntPtr replicas, IntPtr isr, IntPtr elr, IntPtr lastKnownElr, ref IntPtr outErr);

        [DllImport("confluent_kafka", EntryPoint = "kafka_common_TopicPartitionInfo_destroy_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void TopicPartitionInfoDestroy(IntPtr info, ref IntPtr outErr);

        /// <summary>TopicPartition.</summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_common_TopicPartition_new_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr TopicPartitionNew(IntPtr topic, int partition, ref IntPtr outErr);

        /// <summary>
        /// Topic name as a text pointer, copied out before TopicPartitionDestroy.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_common_TopicPartition_topic_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr TopicPartitionTopic(IntPtr topicPartition, ref IntPtr outErr);

        [DllImport("confluent_kafka", EntryPoint = "kafka_common_TopicPartition_partition_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int TopicPartitionPartition(IntPtr topicPartition, ref IntPtr outErr);

        /// <summary>
        /// Releases a topic partition; its topic text must already have been copied out.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_common_TopicPartition_destroy_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void TopicPartitionDestroy(IntPtr topicPartition, ref IntPtr outErr);

        /// <summary>OffsetAndMetadata: a leader epoch of -1 means none.</summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_common_OffsetAndMetadata_withLeaderEpochMetadata_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr OffsetAndMetadataWithLeaderEpochMetadata(long offset, int leaderEpoch, IntPtr metadata, ref IntPtr outErr);

        /// <summary>
        /// The offset as a 64-bit value, matching the long passed to the constructor.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_common_OffsetAndMetadata_offset_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern long OffsetAndMetadataOffset(IntPtr offsetAndMetadata, ref IntPtr outErr);

        /// <summary>
        /// Metadata text pointer, copied out before the object is released.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_common_OffsetAndMetadata_metadata_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr OffsetAndMetadataMetadata(IntPtr offsetAndMetadata, ref IntPtr outErr);

        /// <summary>
        /// Returns the leader epoch given at construction; compare it with -1 before treating it as
        /// a real epoch, so that, for example, 5 is used as an epoch while -1 is not.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_common_OffsetAndMetadata_leaderEpoch_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int OffsetAndMetadataLeaderEpoch(IntPtr offsetAndMetadata, ref IntPtr outErr);

        [DllImport("confluent_kafka", EntryPoint = "kafka_common_OffsetAndMetadata_destroy_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void OffsetAndMetadataDestroy(IntPtr offsetAndMetadata, ref IntPtr outErr);

        /// <summary>Uuid.</summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_common_Uuid_new_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr UuidNew(ulong mostSignificantBits, ulong leastSignificantBits, out IntPtr outErr);

        /// <summary>
        /// Unlike most bindings here, UuidNew and this destroy call take the error slot as out
        /// rather than ref, so the caller need not set it beforehand, and the compiler treats it as
        /// assigned after the call.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_common_Uuid_destroy_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void UuidDestroy(IntPtr uuid, out IntPtr outErr);

        /// <summary>SubscriptionPattern.</summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_common_SubscriptionPattern_new_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr SubscriptionPatternNew(IntPtr pattern, ref IntPtr outErr);

        /// <summary>
        /// Releases a pattern from SubscriptionPatternNew once no call still needs it.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_common_SubscriptionPattern_destroy_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void SubscriptionPatternDestroy(IntPtr pattern, ref IntPtr outErr);
    }
}
