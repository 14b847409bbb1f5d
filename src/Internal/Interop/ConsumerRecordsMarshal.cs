using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Buffers;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Confluent.Kafka.Common;
using Confluent.Kafka.Common.Errors;
using Confluent.Kafka.Common.Header;
using Confluent.Kafka.Common.Header.Internals;
using Confluent.Kafka.Common.Record;
using Confluent.Kafka.Common.Serialization;
using Confluent.Kafka.Consumer;

namespace Confluent.Kafka.Internal.Interop
{
    // Copies native consumer records into ConsumerRecords. A deserializer
    // failure surfaces as a RecordDeserializationException.
    internal static partial class ConsumerRecordsMarshal
    {
        /// <summary>
        /// One shared empty list serves as the rewind result on every success path and as
        /// FirstPositions' answer for a null batch, so those paths allocate nothing.
        /// </summary>
        private static readonly IReadOnlyList<KeyValuePair<TopicPartition, long>> s_noRewind
            = Array.Empty<KeyValuePair<TopicPartition, long>>();

        // The non pooling form: the borrowed bytes are deserialized in place,
        // so nothing handed out outlives the call.
        internal static ConsumerRecords<TKey, TValue> CopyOut<TKey, TValue>(
            IntPtr records,
            IDeserializer<TKey> keyDeserializer,
            IDeserializerWithHeaders<TKey> keyWithHeaders,
            IDeserializer<TValue> valueDeserializer,
            IDeserializerWithHeaders<TValue> valueWithHeaders,
            out RecordDeserializationException error,
            out IReadOnlyList<KeyValuePair<TopicPartition, long>> rewind)
        {
            // Both memory deserializers are null here, so DeserializingCopy.KeepsBatch is false
            // and the loop never creates a handle; this local stays null, and RecordReader.Copy
            // skips byte counting through batch?.AddBytes.
            SafeConsumerRecordsHandle batch = null;
            return CopyOut(records, keyDeserializer, keyWithHeaders, null, valueDeserializer, valueWithHeaders, null, ref batch, out error, out rewind);
        }

        // The pooling form: a WithMemory deserializer is handed the bytes
        // themselves, so the batch handle is kept for the caller.
        internal static ConsumerRecords<TKey, TValue> CopyOut<TKey, TValue>(
            IntPtr records,
            IDeserializer<TKey> keyDeserializer,
            IDeserializerWithHeaders<TKey> keyWithHeaders,
            IDeserializerWithReadOnlyMemory<TKey> keyWithMemory,
            IDeserializer<TValue> valueDeserializer,
            IDeserializerWithHeaders<TValue> valueWithHeaders,
            IDeserializerWithReadOnlyMemory<TValue> valueWithMemory,
            ref SafeConsumerRecordsHandle batch,
            out RecordDeserializationException error,
            out IReadOnlyList<KeyValuePair<TopicPartition, long>> rewind)
        {
            // The struct captures all six deserializers. Because TCopy is constrained to a struct
            // and passed by ref, each per-record Copy call goes straight to this concrete type
            // without boxing.
            var copy = new DeserializingCopy<TKey, TValue>(
                keyDeserializer, keyWithHeaders, keyWithMemory,
                valueDeserializer, valueWithHeaders, valueWithMemory);

            // ref batch lets the loop store a new SafeConsumerRecordsHandle for the caller, but
            // only when KeepsBatch is true and the poll has records.
            return CopyOut<TKey, TValue, DeserializingCopy<TKey, TValue>>(records, ref copy, ref batch, out error, out rewind);
        }

        // The mock has already resolved the records. Nothing is borrowed, so
        // there is no batch to own.
        internal static ConsumerRecords<TKey, TValue> CopyOut<TKey, TValue>(
            IntPtr records, MockRecordSlots<TKey, TValue> slots)
        {
            // ResolvingCopy.KeepsBatch is always false, so no handle is ever created for a mock
            // poll.
            var copy = new ResolvingCopy<TKey, TValue>(slots);
            SafeConsumerRecordsHandle batch = null;

            // Error and rewind are discarded because ResolvingCopy.Copy always returns null, so
            // the loop's failure branch is never taken for mocks.
            return CopyOut<TKey, TValue, ResolvingCopy<TKey, TValue>>(records, ref copy, ref batch, out _, out _);
        }

        // The poll: one copy loop and one set of failure semantics, whatever
        // has to happen to a record's bytes before the consumer gets them.
        private static ConsumerRecords<TKey, TValue> CopyOut<TKey, TValue, TCopy>(
            IntPtr records,
            ref TCopy copy,
            ref SafeConsumerRecordsHandle batch,
            out RecordDeserializationException error,
            out IReadOnlyList<KeyValuePair<TopicPartition, long>> rewind)
            where TCopy : struct, IRecordCopy<TKey, TValue>
        {
            // Success-path defaults; only the failure branch inside the loop replaces them.
            error = null;
            rewind = s_noRewind;

            // A null pointer means nothing was polled: EMPTY comes back without any native call,
            // and batch is left as the caller passed it.
            if (records == IntPtr.Zero)
            {
                return ConsumerRecords<TKey, TValue>.EMPTY;
            }

            var err = IntPtr.Zero;
            // The total count only decides the empty case; the loop sizes itself from the
            // partition and record lists.
            var count = NativeMethods.ConsumerRecordsCount(records, ref err);
            KafkaException.ThrowIfFfiFailed(ref err);
            // Next offsets are read before the count is checked, so a poll with no records can
            // still carry positions. For example, zero records with one partition advanced gives
            // an Owned result with no records and one next offset.
            var nextOffsets = NextOffsets(records);

            if (count <= 0)
            {
                // EMPTY is used only when there are neither records nor next offsets; otherwise
                // the offsets travel in an otherwise empty result.
                return nextOffsets.Count == 0
                    ? ConsumerRecords<TKey, TValue>.EMPTY
                    : ConsumerRecords<TKey, TValue>.Owned(
                          new List<KeyValuePair<TopicPartition, ReadOnlyCollection<ConsumerRecord<TKey, TValue>>>>(0),
                          nextOffsets);
            }

            // The pooling form keeps the handle for the whole poll, so the
            // records may carry memory views into the batch.
            if (copy.KeepsBatch)
            {
                // The handle wraps the records before any record is read, so every memory view
                // handed out during deserialization refers to a batch the caller receives through
                // ref batch. This also holds when the poll later stops on a failure.
                batch = new SafeConsumerRecordsHandle(records);
            }

            // Declared outside the try so the final Build after the finally block can use it.
            List<KeyValuePair<TopicPartition, ReadOnlyCollection<ConsumerRecord<TKey, TValue>>>> byPartition;
            // partitions is a native list; the outer finally destroys it even if a per-record step
            // throws.
            var partitions = NativeMethods.ConsumerRecordsPartitions(records, ref err);
            KafkaException.ThrowIfFfiFailed(ref err);
            try
            {
                // partitionCount is only a capacity hint. Partitions that end with no records are
                // dropped by AddPartition, so byPartition can be shorter.
                var partitionCount = Size(partitions);
                byPartition = new List<KeyValuePair<TopicPartition, ReadOnlyCollection<ConsumerRecord<TKey, TValue>>>>(partitionCount);
                // One reader serves the whole poll and is passed by ref, because it is a mutable
                // struct. A copy would lose its cached topic and timestamp type between records.
                var reader = new RecordReader();

                for (var p = 0; p < partitionCount; p++)
                {
                    var partition = Get(partitions, p);
                    // The topic string is decoded through the reader's cache, so partitions of the
                    // same topic usually share one string.
                    var topic = reader.Topic(partition);
                    var partitionId = NativeMethods.TopicPartitionPartition(partition, ref err);
                    KafkaException.ThrowIfFfiFailed(ref err);

                    // Each partition's records form their own native list, destroyed by the inner
                    // finally before the next partition starts.
                    var partitionRecords = NativeMethods.ConsumerRecordsRecordsWithPartition(records, partition, ref err);
                    KafkaException.ThrowIfFfiFailed(ref err);
                    try
                    {
                        var size = Size(partitionRecords);
                        var recordsForPartition = new List<ConsumerRecord<TKey, TValue>>(size);

                        for (var i = 0; i < size; i++)
                        {
                            var record = Get(partitionRecords, i);
                            // Copy either appends one record to recordsForPartition and returns
                            // null, or returns the error without appending anything.
                            error = copy.Copy(ref reader, record, topic, partitionId, batch, recordsForPartition);
                            if (error != null)
                            {
                                // Rewind runs while partitions is still alive, since it reads the
                                // partitions after index p. The finally blocks destroy the lists
                                // only once the return below leaves the try.
                                rewind = Rewind(records, partitions, p, error);
                                // Records copied from this partition before the failure are still
                                // returned. If the failure hit the partition's first record,
                                // AddPartition adds nothing.
                                AddPartition(byPartition, topic, partitionId, recordsForPartition);
                                // Cut lowers the next offsets of every rewound partition.
                                // Returning from inside both try blocks still runs both finally
                                // blocks.
                                return Build(byPartition, Cut(nextOffsets, rewind, byPartition));
                            }
                        }

                        // A partition joins the result only after all its records copied
                        // successfully.
                        AddPartition(byPartition, topic, partitionId, recordsForPartition);
                    }
                    finally
                    {
                        DestroyList(partitionRecords);
                    }
                }
            }
            finally
            {
                DestroyList(partitions);
            }

            // When every record copied, the next offsets are returned exactly as the native batch
            // reported them.
            return Build(byPartition, nextOffsets);
        }

        // The awaited poll. Every await happens here; the per record copy in
        // between replicates the synchronous loop, so a failure stops the
        // poll the same way.
        internal static async Task CopyOutAsync<TKey, TValue>(
            IntPtr records,
            AsyncDeserializerCall<TKey> key,
            AsyncDeserializerCall<TValue> value,
            AsyncCopyOut<TKey, TValue> copy,
            CancellationToken cancellationToken)
        {
            // Results are delivered through copy's properties rather than a return value; for a
            // null pointer only Records is set.
            if (records == IntPtr.Zero)
            {
                copy.Records = ConsumerRecords<TKey, TValue>.EMPTY;
                return;
            }

            var err = IntPtr.Zero;
            var count = NativeMethods.ConsumerRecordsCount(records, ref err);
            KafkaException.ThrowIfFfiFailed(ref err);
            // As in the synchronous loop, next offsets are read first so an empty poll can still
            // report positions.
            var nextOffsets = NextOffsets(records);

            if (count <= 0)
            {
                copy.Records = nextOffsets.Count == 0
                    ? ConsumerRecords<TKey, TValue>.EMPTY
                    : ConsumerRecords<TKey, TValue>.Owned(
                          new List<KeyValuePair<TopicPartition, ReadOnlyCollection<ConsumerRecord<TKey, TValue>>>>(0),
                          nextOffsets);
                return;
            }

            // Unlike the synchronous loop, a handle is always created here once there are records.
            // It is stored on copy before any await, so the caller holds it even if the task later
            // returns early or throws.
            var batch = new SafeConsumerRecordsHandle(records);
            copy.Batch = batch;

            var partitions = NativeMethods.ConsumerRecordsPartitions(records, ref err);
            KafkaException.ThrowIfFfiFailed(ref err);
            // Starts as null only to satisfy definite assignment; it is always set inside the try
            // before use.
            var byPartition = null as List<KeyValuePair<TopicPartition, ReadOnlyCollection<ConsumerRecord<TKey, TValue>>>>;

            try
            {
                var partitionCount = Size(partitions);
                byPartition = new List<KeyValuePair<TopicPartition, ReadOnlyCollection<ConsumerRecord<TKey, TValue>>>>(partitionCount);
                var reader = new RecordReader();

                for (var p = 0; p < partitionCount; p++)
                {
                    var topicPartition = Get(partitions, p);
                    var topic = reader.Topic(topicPartition);
                    var partitionId = NativeMethods.TopicPartitionPartition(topicPartition, ref err);
                    KafkaException.ThrowIfFfiFailed(ref err);

                    var partitionRecords = NativeMethods.ConsumerRecordsRecordsWithPartition(records, topicPartition, ref err);
                    KafkaException.ThrowIfFfiFailed(ref err);
                    try
                    {
                        var size = Size(partitionRecords);
                        var recordsForPartition = new List<ConsumerRecord<TKey, TValue>>(size);

                        for (var i = 0; i < size; i++)
                        {
                            // On cancellation the method simply returns, without throwing and
                            // without setting Records, Error or Rewind; copy keeps whatever it
                            // held before, apart from Batch.
                            if (cancellationToken.IsCancellationRequested)
                            {
                                return;
                            }

                            var record = Get(partitionRecords, i);
                            // Fields reads only offset, timestamp, timestamp type and the key and
                            // value pointers. The remaining record fields are read by NewRecord
                            // after both deserializations succeed.
                            var fields = reader.Fields(record);
                            // Headers are copied into managed memory once, and the same instance
                            // goes to both deserializers, to the record and to any error.
                            var headers = CopyHeaders(record);
                            // The two lengths are summed as long so large values cannot overflow.
                            // For example, 2,000,000,000 plus 2,000,000,000 gives 4,000,000,000,
                            // which fits in a long but not in an int.
                            batch.AddBytes((long)Length(fields.Key) + (long)Length(fields.Value));

                            TKey deserializedKey = default;
                            TValue deserializedValue = default;
                            Exception cause = null;
                            // origin starts as KEY and switches to VALUE just before the value is
                            // deserialized, so when cause is set it names the step that threw.
                            var origin = RecordDeserializationException.DeserializationExceptionOrigin.KEY;

                            // A null key pointer leaves the key at default and never calls the
                            // deserializer.
                            if (fields.Key != IntPtr.Zero)
                            {
                                try
                                {
                                    // DeserializeAsync can throw synchronously, for example from
                                    // an inner synchronous deserializer. That still happens inside
                                    // this try, so it is caught alongside faults from the awaited
                                    // task.
                                    deserializedKey = await DeserializeAsync(key, batch, topic, headers, fields.Key, cancellationToken).ConfigureAwait(false);
                                }
                                catch (Exception e) { cause = e; }
                            }

                            // The value step is skipped once the key has failed, so at most one
                            // cause is recorded.
                            if (cause == null && fields.Value != IntPtr.Zero)
                            {
                                origin = RecordDeserializationException.DeserializationExceptionOrigin.VALUE;
                                try
                                {
                                    // Any exception is caught here, including an
                                    // OperationCanceledException raised by the deserializer. It
                                    // becomes a RecordDeserializationException rather than ending
                                    // the task as cancelled.
                                    deserializedValue = await DeserializeAsync(value, batch, topic, headers, fields.Value, cancellationToken).ConfigureAwait(false);
                                }
                                catch (Exception e) { cause = e; }
                            }

                            if (cause != null)
                            {
                                // NewError copies the key and value bytes into managed arrays, so
                                // the error stays readable without the batch.
                                var error = NewError(origin, new TopicPartition(topic, partitionId), fields.Offset, fields.Timestamp, fields.TimestampType, fields.Key, fields.Value, headers, cause);
                                copy.Error = error;
                                // As in the synchronous loop, the failing partition's index p lets
                                // Rewind add only the partitions not yet reached.
                                copy.Rewind = Rewind(records, partitions, p, error);
                                AddPartition(byPartition, topic, partitionId, recordsForPartition);
                                // Records copied before the failure are returned with next offsets
                                // cut back by Cut. The finally blocks then destroy both native
                                // lists.
                                copy.Records = Build(byPartition, Cut(nextOffsets, copy.Rewind, byPartition));
                                return;
                            }

                            // NewRecord reads the serialized sizes and leader epoch; this path,
                            // like RecordReader.Copy, passes no delivery count.
                            recordsForPartition.Add(NewRecord(record, topic, partitionId, fields, deserializedKey, deserializedValue, headers));
                        }

                        AddPartition(byPartition, topic, partitionId, recordsForPartition);
                    }
                    finally
                    {
                        DestroyList(partitionRecords);
                    }
                }
            }
            finally
            {
                DestroyList(partitions);
            }

            // Reached only when every record in every partition was copied without cancellation or
            // failure.
            copy.Records = Build(byPartition, nextOffsets);
        }

        // Revokes the lent bytes once the deserializer is done with them.
        private static async ValueTask<T> DeserializeThenRevoke<T>(
            AsyncDeserializerCall<T> call,
            BytesMemoryManager lent,
            string topic,
            IHeaders headers,
            CancellationToken cancellationToken)
        {
            // The try ensures Revoke runs once the awaited call finishes, whether it completes,
            // throws or is cancelled.
            try
            {
                // lent.ReadOnlyMemory is the view given to the deserializer. The deserializer
                // should finish with it before its task completes, because the bytes are revoked
                // right after.
                return await call.DeserializeAwaited(topic, headers, lent.ReadOnlyMemory, cancellationToken).ConfigureAwait(false);
            }
            finally
            {
                // Revoke happens after the await, not when the ValueTask is created, so a
                // deserializer that suspends still sees valid bytes until it finishes.
                lent.Revoke();
            }
        }

        // A local deserializer reads the bytes in place. A retaining
        // deserializer gets them handed out for the life of the batch;
        // otherwise the bytes are lent and revoked once the deserializer
        // has finished with them.
        private static unsafe ValueTask<T> DeserializeAsync<T>(
            AsyncDeserializerCall<T> call, SafeConsumerRecordsHandle batch,
            string topic, IHeaders headers, IntPtr bytes, CancellationToken cancellationToken)
        {
            // A synchronous inner deserializer takes the same Deserialize path as the synchronous
            // loop, and its result is wrapped in an already completed ValueTask.
            if (call.Inner != null)
            {
                return new ValueTask<T>(Deserialize(
                    call.Inner, call.InnerWithHeaders, call.InnerWithMemory,
                    batch, topic, headers, bytes));
            }

            // bytes is never null here, because CopyOutAsync calls this only after checking the
            // key or value pointer against IntPtr.Zero.
            var bytesStruct = (KafkaBytes*)bytes;
            // A negative native length is clamped to zero, as in CopyBytes and Length.
            var length = Math.Max(bytesStruct->Length, 0);

            // A retaining deserializer gets memory from batch.HandOut, the same call the
            // synchronous memory path uses.
            if (call.Retains)
            {
                return call.DeserializeAwaited(topic, headers, batch.HandOut(bytesStruct->Data, length), cancellationToken);
            }

            // Lend may return null. The deserializer then gets empty memory and there is nothing
            // to revoke, so the wrapping DeserializeThenRevoke is skipped.
            var lent = batch.Lend(bytesStruct->Data, length);

            return lent == null
                ? call.DeserializeAwaited(topic, headers, ReadOnlyMemory<byte>.Empty, cancellationToken)
                : DeserializeThenRevoke(call, lent, topic, headers, cancellationToken);
        }

        // The positions a failed poll gives back: the offending record
        // first, then the head of every partition the copy never reached.
        private static List<KeyValuePair<TopicPartition, long>> Rewind(
            IntPtr records, IntPtr partitions, int failedIndex, RecordDeserializationException error)
        {
            // The failed record's partition and offset come first, so that record is the first to
            // be delivered again. For example, a failure at offset 42 in partition index 1 of 3
            // gives (partition 1, 42) followed by partition 2's first offset. Partition 0 is fully
            // delivered and is not listed.
            var positions = new List<KeyValuePair<TopicPartition, long>>
            {
                new KeyValuePair<TopicPartition, long>(error.TopicPartition(), error.Offset())
            };

            // Starting at failedIndex + 1 skips the failed partition, whose position is already in
            // the list.
            AppendFirstPositions(records, partitions, failedIndex + 1, positions);
            return positions;
        }

        /// <summary>
        /// Appends the first record offset of each partition from fromIndex to the end. Partitions
        /// whose record list is empty contribute nothing.
        /// </summary>
        private static void AppendFirstPositions(
            IntPtr records, IntPtr partitions, int fromIndex,
            List<KeyValuePair<TopicPartition, long>> positions)
        {
            var count = Size(partitions);

            for (var p = fromIndex; p < count; p++)
            {
                var err = IntPtr.Zero;
                var topicPartition = Get(partitions, p);
                var topicPtr = NativeMethods.TopicPartitionTopic(topicPartition, ref err);
                // The topic is decoded directly rather than through a RecordReader; a null pointer
                // becomes an empty string.
                var topic = Utf8Marshal.PtrToString(topicPtr) ?? string.Empty;
                KafkaException.ThrowIfFfiFailed(ref err);
                var partition = NativeMethods.TopicPartitionPartition(topicPartition, ref err);
                KafkaException.ThrowIfFfiFailed(ref err);

                var partitionRecords = NativeMethods.ConsumerRecordsRecordsWithPartition(records, topicPartition, ref err);
                KafkaException.ThrowIfFfiFailed(ref err);
                try
                {
                    // Only the first record of the partition's list is read, which gives that
                    // partition's position.
                    if (Size(partitionRecords) > 0)
                    {
                        var offset = NativeMethods.ConsumerRecordOffset(Get(partitionRecords, 0), ref err);
                        KafkaException.ThrowIfFfiFailed(ref err);
                        positions.Add(new KeyValuePair<TopicPartition, long>(new TopicPartition(topic, partition), offset));
                    }
                }
                finally
                {
                    DestroyList(partitionRecords);
                }
            }
        }

        /// <summary>
        /// Gives the first offset of every partition in a batch, or the shared empty list for a
        /// null pointer.
        /// </summary>
        internal static IReadOnlyList<KeyValuePair<TopicPartition, long>> FirstPositions(IntPtr records)
        {
            if (records == IntPtr.Zero)
            {
                return s_noRewind;
            }

            var err = IntPtr.Zero;
            var partitions = NativeMethods.ConsumerRecordsPartitions(records, ref err);
            KafkaException.ThrowIfFfiFailed(ref err);
            try
            {
                var positions = new List<KeyValuePair<TopicPartition, long>>();
                AppendFirstPositions(records, partitions, 0, positions);
                return positions;
            }
            finally
            {
                DestroyList(partitions);
            }
        }

        /// <summary>
        /// Frees the native records object; none of the copy methods here call it.
        /// </summary>
        internal static void Destroy(IntPtr records)
        {
            var err = IntPtr.Zero;
            NativeMethods.ConsumerRecordsDestroy(records, ref err);
            KafkaException.ThrowIfFfiFailed(ref err);
        }

        // The poll's next offsets with the undelivered part taken back.
        private static IReadOnlyDictionary<TopicPartition, OffsetAndMetadata> Cut<TKey, TValue>(
            IReadOnlyDictionary<TopicPartition, OffsetAndMetadata> nextOffsets,
            IReadOnlyList<KeyValuePair<TopicPartition, long>> rewind,
            List<KeyValuePair<TopicPartition, ReadOnlyCollection<ConsumerRecord<TKey, TValue>>>> byPartition)
        {
            // A fresh dictionary is filled because nextOffsets is read-only; the extra capacity
            // slot is spare room.
            var cut = new Dictionary<TopicPartition, OffsetAndMetadata>(nextOffsets.Count + 1);
            foreach (var entry in nextOffsets) { cut.Add(entry.Key, entry.Value); }

            // Each rewound partition loses its native next offset. If some of its records were
            // returned, the offset is set to the last returned offset plus one, with that record's
            // leader epoch and empty metadata. For example, returned offsets 40 and 41 with 42
            // failing give 42. A partition with nothing returned ends up with no entry at all.
            foreach (var position in rewind)
            {
                cut.Remove(position.Key);
                var last = LastReturned(byPartition, position.Key);
                if (last != null)
                {
                    cut[position.Key] = new OffsetAndMetadata(last.Offset() + 1, last.LeaderEpoch(), string.Empty);
                }
            }

            return cut;
        }

        /// <summary>
        /// Linear search over the returned partitions. Indexing Count - 1 is valid because
        /// AddPartition never adds an empty list.
        /// </summary>
        private static ConsumerRecord<TKey, TValue> LastReturned<TKey, TValue>(
            List<KeyValuePair<TopicPartition, ReadOnlyCollection<ConsumerRecord<TKey, TValue>>>> byPartition,
            TopicPartition partition)
        {
            foreach (var entry in byPartition)
            {
                if (entry.Key.Equals(partition))
                {
                    return entry.Value[entry.Value.Count - 1];
                }
            }

            return null;
        }

        /// <summary>
        /// Empty record lists are skipped, so every entry holds at least one record; LastReturned
        /// and Build both rely on this.
        /// </summary>
        private static void AddPartition<TKey, TValue>(
            List<KeyValuePair<TopicPartition, ReadOnlyCollection<ConsumerRecord<TKey, TValue>>>> byPartition,
            string topic, int partition, List<ConsumerRecord<TKey, TValue>> records)
        {
            if (records.Count > 0)
            {
                byPartition.Add(new KeyValuePair<TopicPartition, ReadOnlyCollection<ConsumerRecord<TKey, TValue>>>(
                    new TopicPartition(topic, partition), records.AsReadOnly()));
            }
        }

        /// <summary>
        /// EMPTY only when there are neither records nor next offsets; otherwise an owned result
        /// wraps the given list and map.
        /// </summary>
        private static ConsumerRecords<TKey, TValue> Build<TKey, TValue>(
            List<KeyValuePair<TopicPartition, ReadOnlyCollection<ConsumerRecord<TKey, TValue>>>> byPartition,
            IReadOnlyDictionary<TopicPartition, OffsetAndMetadata> nextOffsets)
        {
            return byPartition.Count != 0 || nextOffsets.Count != 0
                ? ConsumerRecords<TKey, TValue>.Owned(byPartition, nextOffsets)
                : ConsumerRecords<TKey, TValue>.EMPTY;
        }

        /// <summary>
        /// Copies the native next-offset map into managed form, then destroys the native map in the
        /// finally block even if the copy throws.
        /// </summary>
        private static IReadOnlyDictionary<TopicPartition, OffsetAndMetadata> NextOffsets(IntPtr records)
        {
            var err = IntPtr.Zero;
            var map = NativeMethods.ConsumerRecordsNextOffsets(records, ref err);
            KafkaException.ThrowIfFfiFailed(ref err);
            try
            {
                // OffsetMapMarshal.CopyOut builds the managed dictionary before the native map is
                // destroyed.
                return OffsetMapMarshal.CopyOut(map);
            }
            finally
            {
                var destroyErr = IntPtr.Zero;
                NativeMethods.MapDestroy(map, ref destroyErr);
                KafkaException.ThrowIfFfiFailed(ref destroyErr);
            }
        }

        /// <summary>
        /// Size, Get and DestroyList pair each native list call with its error check, so callers
        /// get a KafkaException instead of a raw error pointer.
        /// </summary>
        private static int Size(IntPtr list)
        {
            var err = IntPtr.Zero;
            var size = NativeMethods.ListSize(list, ref err);
            KafkaException.ThrowIfFfiFailed(ref err);
            return size;
        }

        private static IntPtr Get(IntPtr list, int index)
        {
            var err = IntPtr.Zero;
            var item = NativeMethods.ListGet(list, index, ref err);
            KafkaException.ThrowIfFfiFailed(ref err);
            return item;
        }

        private static void DestroyList(IntPtr list)
        {
            var err = IntPtr.Zero;
            NativeMethods.ListDestroy(list, ref err);
            KafkaException.ThrowIfFfiFailed(ref err);
        }

        // Field by field, matching the .NET property set of a polled record.
        private readonly struct RecordFields
        {
            /// <summary>
            /// Key and Value stay native pointers. IntPtr.Zero marks an absent key or value, which
            /// callers skip instead of deserializing.
            /// </summary>
            internal RecordFields(long offset, long timestamp, TimestampType timestampType, IntPtr key, IntPtr value)
            {
                Offset = offset;
                Timestamp = timestamp;
                TimestampType = timestampType;
                Key = key;
                Value = value;
            }

            internal long Offset { get; }
            internal long Timestamp { get; }
            internal TimestampType TimestampType { get; }
            internal IntPtr Key { get; }
            internal IntPtr Value { get; }
        }

        // Reads records field by field, remembering the last topic and
        // timestamp type pointers so that repeated lookups reuse the value
        // already decoded.
        private struct RecordReader
        {
            /// <summary>
            /// Holds the topic pointer seen last time; Topic compares the next pointer against it.
            /// </summary>
            private IntPtr _topicPointer;
            /// <summary>
            /// Holds the decoded string for _topicPointer; null until the first Topic call.
            /// </summary>
            private string _topic;
            /// <summary>
            /// Holds the timestamp type pointer whose decoded enum sits in _timestampType; it is
            /// compared by identity only.
            /// </summary>
            private IntPtr _timestampTypePointer;
            private TimestampType _timestampType;

            internal string Topic(IntPtr partition)
            {
                var err = IntPtr.Zero;
                var pointer = NativeMethods.TopicPartitionTopic(partition, ref err);
                KafkaException.ThrowIfFfiFailed(ref err);

                // The string is decoded when nothing is cached or the bytes differ. Because
                // SameUtf8 compares content, two partitions of the same topic with different
                // pointers still share one decoded string.
                if (_topic == null || !SameUtf8(pointer, _topicPointer))
                {
                    _topic = Utf8Marshal.PtrToString(pointer) ?? string.Empty;
                }

                // The pointer is always updated, so the next call usually succeeds on the cheap
                // pointer-equality check.
                _topicPointer = pointer;
                return _topic;
            }
            /// <summary>
            /// Equal pointers match at once. Otherwise the bytes are compared as NUL-terminated
            /// strings until the first mismatch or a shared terminator.
            /// </summary>
            private static unsafe bool SameUtf8(IntPtr a, IntPtr b)
            {
                if (a == b)
                {
                    return true;
                }

                // Exactly one pointer is null here, since both null was caught by the equality
                // check.
                if (a == IntPtr.Zero || b == IntPtr.Zero)
                {
                    return false;
                }

                var left = (byte*)a;
                var right = (byte*)b;

                for (var i = 0; ; i++)
                {
                    // Mismatch is checked before the terminator. Reaching the next check means
                    // both bytes are equal, so a zero there means both strings ended at the same
                    // index.
                    if (left[i] != right[i])
                    {
                        return false;
                    }

                    if (left[i] == 0)
                    {
                        return true;
                    }
                }
            }

            /// <summary>
            /// Reads the record's plain fields, copies its headers, counts the borrowed bytes, then
            /// deserializes the key and then the value. Sizes and leader epoch are read only after
            /// both succeed, and the record is appended only then.
            /// </summary>
            internal RecordDeserializationException Copy<TKey, TValue>(
                IntPtr record, string topic, int partition,
                IDeserializer<TKey> keyDeserializer, IDeserializerWithHeaders<TKey> keyWithHeaders,
                IDeserializerWithReadOnlyMemory<TKey> keyWithMemory, IDeserializer<TValue> valueDeserializer,
                IDeserializerWithHeaders<TValue> valueWithHeaders, IDeserializerWithReadOnlyMemory<TValue> valueWithMemory,
                SafeConsumerRecordsHandle batch, List<ConsumerRecord<TKey, TValue>> records)
            {
                var err = IntPtr.Zero;
                var offset = NativeMethods.ConsumerRecordOffset(record, ref err);
                KafkaException.ThrowIfFfiFailed(ref err);
                var timestamp = NativeMethods.ConsumerRecordTimestamp(record, ref err);
                KafkaException.ThrowIfFfiFailed(ref err);
                var timestampType = TimestampTypeOf(record);

                var key = NativeMethods.ConsumerRecordKey(record, ref err);
                KafkaException.ThrowIfFfiFailed(ref err);
                var value = NativeMethods.ConsumerRecordValue(record, ref err);
                KafkaException.ThrowIfFfiFailed(ref err);

                // Headers are copied once and shared by both deserializers, the record and any
                // error.
                var headers = ConsumerRecordsMarshal.CopyHeaders(record);

                // Everything the client borrowed is counted against the batch.
                batch?.AddBytes((long)Length(key) + (long)Length(value));

                // Anything that fails carries the record in the error and
                // ends the poll there, so that nothing after the failure is
                // handed to the caller.
                TKey deserializedKey = default;
                // Both results default, so an absent key or value reaches the record as
                // default(T).
                TValue deserializedValue = default;

                // A null key pointer skips the deserializer entirely; the value below is handled
                // the same way.
                if (key != IntPtr.Zero)
                {
                    try
                    {
                        deserializedKey = Deserialize(
                            keyDeserializer, keyWithHeaders, keyWithMemory,
                            batch, topic, headers, key);
                    }
                    catch (Exception cause)
                    {
                        // The error is returned rather than thrown, and nothing is appended, which
                        // lets the loop stop cleanly with the records copied so far.
                        return NewError(RecordDeserializationException.DeserializationExceptionOrigin.KEY, new TopicPartition(topic, partition), offset, timestamp, timestampType, key, value, headers, cause);
                    }
                }

                // This step is reached only when the key succeeded or was absent, because a key
                // failure has already returned.
                if (value != IntPtr.Zero)
                {
                    try
                    {
                        deserializedValue = Deserialize(
                            valueDeserializer, valueWithHeaders, valueWithMemory,
                            batch, topic, headers, value);
                    }
                    catch (Exception cause)
                    {
                        return NewError(RecordDeserializationException.DeserializationExceptionOrigin.VALUE, new TopicPartition(topic, partition), offset, timestamp, timestampType, key, value, headers, cause);
                    }
                }

                // These reads happen only for records that deserialized, so a failed record costs
                // no extra native calls.
                var serializedKeySize = NativeMethods.ConsumerRecordSerializedKeySize(record, ref err);
                KafkaException.ThrowIfFfiFailed(ref err);
                var serializedValueSize = NativeMethods.ConsumerRecordSerializedValueSize(record, ref err);
                KafkaException.ThrowIfFfiFailed(ref err);
                var leaderEpoch = NativeMethods.ConsumerRecordLeaderEpoch(record, ref err);
                KafkaException.ThrowIfFfiFailed(ref err);

                // A negative leader epoch becomes null, so only non-negative epochs reach the
                // record.
                records.Add(new ConsumerRecord<TKey, TValue>(
                    topic, partition, offset, timestamp, timestampType,
                    serializedKeySize, serializedValueSize,
                    deserializedKey, deserializedValue,
                    headers,
                    leaderEpoch >= 0 ? leaderEpoch : (int?)null));

                return null;
            }

            /// <summary>
            /// Reads every field, including delivery count, then takes the key and value from slots
            /// by the key and value pointers, topic and partition. Nothing is deserialized or
            /// counted against a batch, and no error is reported.
            /// </summary>
            internal void Resolve<TKey, TValue>(
                IntPtr record, string topic, int partition,
                MockRecordSlots<TKey, TValue> slots,
                List<ConsumerRecord<TKey, TValue>> records)
            {
                var err = IntPtr.Zero;
                var offset = NativeMethods.ConsumerRecordOffset(record, ref err);
                KafkaException.ThrowIfFfiFailed(ref err);
                var timestamp = NativeMethods.ConsumerRecordTimestamp(record, ref err);
                KafkaException.ThrowIfFfiFailed(ref err);
                var timestampType = TimestampTypeOf(record);

                var key = NativeMethods.ConsumerRecordKey(record, ref err);
                KafkaException.ThrowIfFfiFailed(ref err);
                var value = NativeMethods.ConsumerRecordValue(record, ref err);
                KafkaException.ThrowIfFfiFailed(ref err);

                var headers = ConsumerRecordsMarshal.CopyHeaders(record);
                var serializedKeySize = NativeMethods.ConsumerRecordSerializedKeySize(record, ref err);
                KafkaException.ThrowIfFfiFailed(ref err);
                var serializedValueSize = NativeMethods.ConsumerRecordSerializedValueSize(record, ref err);
                KafkaException.ThrowIfFfiFailed(ref err);
                var leaderEpoch = NativeMethods.ConsumerRecordLeaderEpoch(record, ref err);
                KafkaException.ThrowIfFfiFailed(ref err);
                var deliveryCount = NativeMethods.ConsumerRecordDeliveryCount(record, ref err);
                KafkaException.ThrowIfFfiFailed(ref err);

                // The native key and value pointers are passed only so slots can match them; the
                // record gets the values slots returns.
                slots.Take(key, value, topic, partition, out var deserializedKey, out var deserializedValue);

                // Of the record-building paths here, only this one passes a delivery count;
                // negative values become null, as for the leader epoch.
                records.Add(new ConsumerRecord<TKey, TValue>(
                    topic, partition, offset, timestamp, timestampType,
                    serializedKeySize, serializedValueSize,
                    deserializedKey, deserializedValue,
                    headers,
                    leaderEpoch >= 0 ? leaderEpoch : (int?)null,
                    deliveryCount >= 0 ? deliveryCount : (short?)null));
            }

            /// <summary>
            /// The subset of fields the async loop needs before it deserializes; NewRecord reads
            /// the rest afterwards.
            /// </summary>
            internal RecordFields Fields(IntPtr record)
            {
                var err = IntPtr.Zero;
                var offset = NativeMethods.ConsumerRecordOffset(record, ref err);
                KafkaException.ThrowIfFfiFailed(ref err);
                var timestamp = NativeMethods.ConsumerRecordTimestamp(record, ref err);
                KafkaException.ThrowIfFfiFailed(ref err);
                var timestampType = TimestampTypeOf(record);
                var key = NativeMethods.ConsumerRecordKey(record, ref err);
                KafkaException.ThrowIfFfiFailed(ref err);
                var value = NativeMethods.ConsumerRecordValue(record, ref err);
                KafkaException.ThrowIfFfiFailed(ref err);

                return new RecordFields(offset, timestamp, timestampType, key, value);
            }

            /// <summary>
            /// A null pointer gives NO_TIMESTAMP_TYPE and leaves the cache alone. Otherwise the
            /// enum is read natively only when the pointer differs from the cached one.
            /// </summary>
            private TimestampType TimestampTypeOf(IntPtr record)
            {
                var err = IntPtr.Zero;
                var pointer = NativeMethods.ConsumerRecordTimestampType(record, ref err);
                KafkaException.ThrowIfFfiFailed(ref err);

                if (pointer == IntPtr.Zero)
                {
                    return TimestampType.NO_TIMESTAMP_TYPE;
                }

                if (pointer != _timestampTypePointer)
                {
                    var value = NativeMethods.TimestampTypeEnum(pointer, ref err);
                    KafkaException.ThrowIfFfiFailed(ref err);
                    // ToTimestampType turns the native number into the enum, and the cache then
                    // remembers both the pointer and the result.
                    _timestampType = ToTimestampType(value);
                    _timestampTypePointer = pointer;
                }

                return _timestampType;
            }
        }

        // Copies a record's headers out: record -> headers -> array -> N
        // entries, each key and value copied into managed memory.
        private static RecordHeaders CopyHeaders(IntPtr record)
        {
            // Three early exits each return a new, empty RecordHeaders: no headers object, no
            // array, or an array of size zero.
            var err = IntPtr.Zero;
            var headers = NativeMethods.ConsumerRecordHeaders(record, ref err);
            KafkaException.ThrowIfFfiFailed(ref err);
            if (headers == IntPtr.Zero)
            {
                return new RecordHeaders();
            }

            var genericHeaders = NativeMethods.RecordHeadersAsHeaders(headers, ref err);
            KafkaException.ThrowIfFfiFailed(ref err);

            // Only the array from HeadersToArray is destroyed here, in the finally below.
            var headersArray = NativeMethods.HeadersToArray(genericHeaders, ref err);
            KafkaException.ThrowIfFfiFailed(ref err);
            if (headersArray == IntPtr.Zero)
            {
                return new RecordHeaders();
            }

            try
            {
                var size = Size(headersArray);
                if (size <= 0)
                {
                    return new RecordHeaders();
                }

                var list = new List<IHeader>(size);

                for (var i = 0; i < size; i++)
                {
                    var genericHeader = NativeMethods.RecordHeaderAsHeader(Get(headersArray, i), ref err);
                    KafkaException.ThrowIfFfiFailed(ref err);
                    var keyPtr = NativeMethods.HeaderKey(genericHeader, ref err);
                    KafkaException.ThrowIfFfiFailed(ref err);
                    var valueBytes = NativeMethods.HeaderValue(genericHeader, ref err);
                    KafkaException.ThrowIfFfiFailed(ref err);

                    // A null key pointer becomes an empty string. A null value pointer becomes a
                    // null byte array, so an absent value stays distinct from an empty one.
                    list.Add(new RecordHeader(Utf8Marshal.PtrToString(keyPtr) ?? string.Empty, CopyBytes(valueBytes)));
                }

                // RecordHeaders.Wrap is given the filled list once all entries are copied.
                return RecordHeaders.Wrap(list);
            }
            finally
            {
                DestroyList(headersArray);
            }
        }

        /// <summary>
        /// Null data gives a null array, keeping an absent value distinct from an empty one. A
        /// negative length is clamped to zero, and zero length returns an empty array without
        /// calling Marshal.Copy.
        /// </summary>
        private static byte[] CopyBytes(KafkaBytes bytes)
        {
            if (bytes.Data == IntPtr.Zero)
            {
                return null;
            }

            var length = Math.Max(bytes.Length, 0);
            var data = new byte[length];
            if (data.Length > 0)
            {
                Marshal.Copy(bytes.Data, data, 0, data.Length);
            }

            return data;
        }

        private static unsafe byte[] CopyBytes(IntPtr bytes)
        {
            // Dereferences the native KafkaBytes struct only for a non-null pointer. NewError uses
            // this, so an absent key or value shows as null in the error.
            return bytes == IntPtr.Zero ? null : CopyBytes(*(KafkaBytes*)bytes);
        }

        /// <summary>
        /// The length of the native bytes a key or value pointer points at. A null pointer gives 0,
        /// and a negative length is clamped to zero, as in CopyBytes.
        /// </summary>
        private static unsafe int Length(IntPtr bytes)
        {
            return bytes == IntPtr.Zero ? 0 : Math.Max(((KafkaBytes*)bytes)->Length, 0);
        }

        /// <summary>
        /// Chooses the deserializer in order: memory, then headers, then plain. The memory path
        /// needs a non-null batch, which the synchronous loop provides because KeepsBatch is true
        /// whenever either memory deserializer is set.
        /// </summary>
        private static unsafe T Deserialize<T>(
            IDeserializer<T> deserializer,
            IDeserializerWithHeaders<T> withHeaders,
            IDeserializerWithReadOnlyMemory<T> withMemory,
            SafeConsumerRecordsHandle batch,
            string topic,
            IHeaders headers,
            IntPtr bytes)
        {
            var bytesStruct = (KafkaBytes*)bytes;
            var length = Math.Max(bytesStruct->Length, 0);

            if (withMemory != null)
            {
                // Handed straight out of the batch: no copy.
                return withMemory.Deserialize(topic, headers, batch.HandOut(bytesStruct->Data, length));
            }

            // The span reads the native bytes in place without copying. A ReadOnlySpan cannot be
            // kept on the heap, so it cannot outlive this call.
            var data = new ReadOnlySpan<byte>((void*)bytesStruct->Data, length);
            return withHeaders != null
                ? withHeaders.Deserialize(topic, headers, data)
                : deserializer.Deserialize(topic, data);
        }

        /// <summary>
        /// Reads the fields that Fields left out, after both deserializations succeed, and builds
        /// the record with a null leader epoch when the native value is negative.
        /// </summary>
        private static ConsumerRecord<TKey, TValue> NewRecord<TKey, TValue>(
            IntPtr record, string topic, int partition, RecordFields fields,
            TKey key, TValue value, IHeaders headers)
        {
            var err = IntPtr.Zero;
            var serializedKeySize = NativeMethods.ConsumerRecordSerializedKeySize(record, ref err);
            KafkaException.ThrowIfFfiFailed(ref err);
            var serializedValueSize = NativeMethods.ConsumerRecordSerializedValueSize(record, ref err);
            KafkaException.ThrowIfFfiFailed(ref err);
            var leaderEpoch = NativeMethods.ConsumerRecordLeaderEpoch(record, ref err);
            KafkaException.ThrowIfFfiFailed(ref err);

            return new ConsumerRecord<TKey, TValue>(
                topic, partition, fields.Offset, fields.Timestamp, fields.TimestampType,
                serializedKeySize, serializedValueSize,
                key, value, headers,
                leaderEpoch >= 0 ? leaderEpoch : (int?)null);
        }

        /// <summary>
        /// Copies the key and value bytes so the exception holds managed data. The offset is
        /// formatted with the invariant culture, so the message does not vary by locale.
        /// </summary>
        private static RecordDeserializationException NewError(
            RecordDeserializationException.DeserializationExceptionOrigin origin,
            TopicPartition partition, long offset, long timestamp, TimestampType timestampType,
            IntPtr key, IntPtr value, IHeaders headers, Exception cause)
        {
            return new RecordDeserializationException(
                origin, partition, offset, timestamp, timestampType,
                CopyBytes(key), CopyBytes(value),
                headers,
                "Error deserializing " + (origin == RecordDeserializationException.DeserializationExceptionOrigin.KEY ? "KEY" : "VALUE")
                    + " for partition " + partition + " at offset " + offset.ToString(CultureInfo.InvariantCulture) + ". If needed, please seek past the record to continue consumption.",
                cause);
        }

        // 1 = Create, 2 = LogAppend; anything else has no timestamp type.
        private static TimestampType ToTimestampType(int value)
        {
            switch (value)
            {
                case 1: return TimestampType.CREATE_TIME;
                case 2: return TimestampType.LOG_APPEND_TIME;
                default: return TimestampType.NO_TIMESTAMP_TYPE;
            }
        }

        /// <summary>
        /// KeepsBatch tells the loop whether to wrap the records in a handle before copying. Copy
        /// returns null after appending one record, or returns the error without appending.
        /// </summary>
        private interface IRecordCopy<TKey, TValue>
        {
            bool KeepsBatch { get; }
            RecordDeserializationException Copy(ref RecordReader reader, IntPtr record, string topic, int partition, SafeConsumerRecordsHandle batch, List<ConsumerRecord<TKey, TValue>> records);
        }

        // The serialized path is the deserializing copy: the configured
        // deserializers run the per record loop, which reports any failure
        // as a RecordDeserializationException and ends the poll there.
        private readonly struct DeserializingCopy<TKey, TValue> : IRecordCopy<TKey, TValue>
        {
            private readonly IDeserializer<TKey> _keyDeserializer;
            private readonly IDeserializerWithHeaders<TKey> _keyWithHeaders;
            private readonly IDeserializerWithReadOnlyMemory<TKey> _keyWithMemory;
            private readonly IDeserializer<TValue> _valueDeserializer;
            private readonly IDeserializerWithHeaders<TValue> _valueWithHeaders;
            private readonly IDeserializerWithReadOnlyMemory<TValue> _valueWithMemory;

            internal DeserializingCopy(
                IDeserializer<TKey> keyDeserializer,
                IDeserializerWithHeaders<TKey> keyWithHeaders,
                IDeserializerWithReadOnlyMemory<TKey> keyWithMemory,
                IDeserializer<TValue> valueDeserializer,
                IDeserializerWithHeaders<TValue> valueWithHeaders,
                IDeserializerWithReadOnlyMemory<TValue> valueWithMemory)
            {
                _keyDeserializer = keyDeserializer;
                _keyWithHeaders = keyWithHeaders;
                _keyWithMemory = keyWithMemory;
                _valueDeserializer = valueDeserializer;
                _valueWithHeaders = valueWithHeaders;
                _valueWithMemory = valueWithMemory;
            }

            /// <summary>
            /// True if either memory deserializer is set. For example, with only a value memory
            /// deserializer the handle is still created, while the key goes through the span path.
            /// </summary>
            public bool KeepsBatch => _keyWithMemory != null || _valueWithMemory != null;

            /// <summary>
            /// Forwards the reader by ref so its topic and timestamp caches carry over to the next
            /// record.
            /// </summary>
            public RecordDeserializationException Copy(ref RecordReader reader, IntPtr record, string topic, int partition, SafeConsumerRecordsHandle batch, List<ConsumerRecord<TKey, TValue>> records)
            {
                return reader.Copy(
                    record, topic, partition,
                    _keyDeserializer, _keyWithHeaders, _keyWithMemory,
                    _valueDeserializer, _valueWithHeaders, _valueWithMemory,
                    batch, records);
            }
        }

        // The mock already resolved the records: each record takes its slot
        // back, matched by its key and value handles and its partition.
        private readonly struct ResolvingCopy<TKey, TValue> : IRecordCopy<TKey, TValue>
        {
            /// <summary>
            /// The slots object is shared by reference across all records in the poll.
            /// </summary>
            private readonly MockRecordSlots<TKey, TValue> _slots;

            internal ResolvingCopy(MockRecordSlots<TKey, TValue> slots)
            {
                _slots = slots;
            }

            /// <summary>
            /// No memory is handed out on the mock path, so no handle is ever needed.
            /// </summary>
            public bool KeepsBatch => false;

            public RecordDeserializationException Copy(ref RecordReader reader, IntPtr record, string topic, int partition, SafeConsumerRecordsHandle batch, List<ConsumerRecord<TKey, TValue>> records)
            {
                // Resolve has no failure result, so null is always returned and the loop's rewind
                // branch never runs for mocks.
                reader.Resolve(record, topic, partition, _slots, records);
                return null;
            }
        }
    }
}
