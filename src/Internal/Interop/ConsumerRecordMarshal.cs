/*
 * Turns a managed ConsumerRecord into a native consumer record through a builder-then-options
 * sequence. BuildRecord creates an options builder, lets SetFields copy each field and the headers
 * onto it, builds the options, and then creates the record from them. Every native call reports
 * failure through an outError pointer. SetFields stops at the first failure and leaves the error
 * for BuildRecord to throw. Each native object is destroyed in a finally block through Destroy,
 * which releases any error raised by destruction instead of throwing it. The key and value arrive
 * as native slots and are passed through unchanged.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Confluent.Kafka.Common;
using Confluent.Kafka.Common.Header;
using Confluent.Kafka.Common.Header.Internals;
using Confluent.Kafka.Common.Record;
using Confluent.Kafka.Consumer;

namespace Confluent.Kafka.Internal.Interop
{
    internal static class ConsumerRecordMarshal
    {
        internal static IntPtr TimestampTypePointer(TimestampType timestampType)
        {
            IntPtr outError = IntPtr.Zero;
            // CREATE_TIME and LOG_APPEND_TIME map to their own native values; every other enum
            // value falls through to the no-timestamp-type value.
            IntPtr timestampTypePointer = timestampType switch
            {
                TimestampType.CREATE_TIME => NativeMethods.TimestampTypeCreateTime(ref outError),
                TimestampType.LOG_APPEND_TIME => NativeMethods.TimestampTypeLogAppendTime(ref outError),
                _ => NativeMethods.TimestampTypeNoTimestampType(ref outError),
            };
            // A failure throws here, so callers receive a pointer only from a call that succeeded.
            KafkaException.ThrowIfFfiFailed(ref outError);
            return timestampTypePointer;
        }

        internal static IntPtr BuildRecord<TKey, TValue>(ConsumerRecord<TKey, TValue> record, IntPtr keySlot, IntPtr valueSlot)
        {
            IntPtr outError = IntPtr.Zero;
            IntPtr builder = NativeMethods.ConsumerRecordOptionsBuilderNew(ref outError);
            KafkaException.ThrowIfFfiFailed(ref outError);

            // headers starts at zero and SetFields fills it through ref, so the finally can
            // destroy it even when a later step fails, and skips it when it was never created.
            IntPtr headers = IntPtr.Zero;
            IntPtr options;
            try
            {
                SetFields(builder, record, keySlot, valueSlot, ref headers, ref outError);
                // SetFields does not throw on native errors; it returns with outError set, and the
                // error is raised here.
                KafkaException.ThrowIfFfiFailed(ref outError);

                options = NativeMethods.ConsumerRecordOptionsBuilderBuild(builder, ref outError);
                KafkaException.ThrowIfFfiFailed(ref outError);
            }
            finally
            {
                // The builder and headers are destroyed whether or not the build succeeded;
                // options is assigned only after the build call returns without a thrown error.
                Destroy(NativeMethods.ConsumerRecordOptionsBuilderDestroy, builder);
                if (headers != IntPtr.Zero)
                {
                    Destroy(NativeMethods.RecordHeadersDestroy, headers);
                }
            }

            try
            {
                IntPtr handle = NativeMethods.ConsumerRecordWithOptions(options, ref outError);
                KafkaException.ThrowIfFfiFailed(ref outError);
                return handle;
            }
            finally
            {
                // The options are freed here whether or not the record was built.
                Destroy(NativeMethods.ConsumerRecordOptionsDestroy, options);
            }
        }

        private static void SetFields<TKey, TValue>(
            IntPtr builder,
            ConsumerRecord<TKey, TValue> record,
            IntPtr keySlot,
            IntPtr valueSlot,
            ref IntPtr headers,
            ref IntPtr outError)
        {
            // The pinned topic bytes stay valid only for the SetTopic call; the using releases
            // them as soon as that call returns.
            using (var topic = Utf8Marshal.Pin(record.Topic()))
            {
                NativeMethods.ConsumerRecordOptionsBuilderSetTopic(builder, topic.Pointer, ref outError);
            }

            // Each setter runs only while outError is still zero, so after the first failure the
            // remaining setters are skipped and that first error is kept.
            if (outError == IntPtr.Zero)
            {
                NativeMethods.ConsumerRecordOptionsBuilderSetPartition(builder, record.Partition(), ref outError);
            }

            if (outError == IntPtr.Zero)
            {
                NativeMethods.ConsumerRecordOptionsBuilderSetOffset(builder, record.Offset(), ref outError);
            }

            if (outError == IntPtr.Zero)
            {
                NativeMethods.ConsumerRecordOptionsBuilderSetTimestamp(builder, record.Timestamp(), ref outError);
            }

            if (outError == IntPtr.Zero)
            {
                // TimestampTypePointer uses its own error slot and throws directly rather than
                // writing to outError.
                IntPtr timestampTypePointer = TimestampTypePointer(record.TimestampType());
                NativeMethods.ConsumerRecordOptionsBuilderSetTimestampType(builder, timestampTypePointer, ref outError);
            }

            if (outError == IntPtr.Zero)
            {
                NativeMethods.ConsumerRecordOptionsBuilderSetSerializedKeySize(builder, record.SerializedKeySize(), ref outError);
            }

            if (outError == IntPtr.Zero)
            {
                NativeMethods.ConsumerRecordOptionsBuilderSetSerializedValueSize(builder, record.SerializedValueSize(), ref outError);
            }

            if (outError == IntPtr.Zero)
            {
                NativeMethods.ConsumerRecordOptionsBuilderSetKey(builder, keySlot, ref outError);
            }

            if (outError == IntPtr.Zero)
            {
                NativeMethods.ConsumerRecordOptionsBuilderSetValue(builder, valueSlot, ref outError);
            }

            if (outError == IntPtr.Zero)
            {
                // A missing leader epoch or delivery count is sent as -1.
                NativeMethods.ConsumerRecordOptionsBuilderSetLeaderEpoch(builder, record.LeaderEpoch() ?? -1, ref outError);
            }

            if (outError == IntPtr.Zero)
            {
                NativeMethods.ConsumerRecordOptionsBuilderSetDeliveryCount(builder, record.DeliveryCount() ?? (short)-1, ref outError);
            }

            if (outError != IntPtr.Zero)
            {
                return;
            }

            // Headers are created only after every scalar field has been set; a zero result ends
            // the method with whatever error that call reported.
            headers = NativeMethods.RecordHeadersNew(ref outError);
            if (headers == IntPtr.Zero)
            {
                return;
            }

            // A RecordHeaders instance supplies its entries directly; any other header collection
            // is first copied into a new RecordHeaders to get an entry list.
            RecordHeaders recordHeaders = record.Headers() as RecordHeaders;
            IReadOnlyList<IHeader> entries = recordHeaders != null ? recordHeaders.Entries : new RecordHeaders(record.Headers()).Entries;
            if (entries != null && entries.Count > 0)
            {
                IntPtr wrapped = NativeMethods.RecordHeadersAsHeaders(headers, ref outError);
                // The loop stops at the first header that fails to add and leaves that error for
                // the caller.
                for (int i = 0; outError == IntPtr.Zero && i < entries.Count; i++)
                {
                    ProducerSendMarshal.AddHeader(wrapped, entries[i], ref outError);
                }
            }

            // The headers are attached only if the wrapped view was created and every header was
            // added.
            if (outError == IntPtr.Zero)
            {
                NativeMethods.ConsumerRecordOptionsBuilderSetHeaders(builder, headers, ref outError);
            }
        }

        /// <summary>
        /// Destruction errors are released with ErrorDestroy and not thrown, so cleanup inside a
        /// finally block cannot replace an exception that is already propagating.
        /// </summary>
        private static void Destroy(DestroyFunction destroy, IntPtr handle)
        {
            IntPtr outError = IntPtr.Zero;
            destroy(handle, ref outError);
            if (outError != IntPtr.Zero)
            {
                NativeMethods.ErrorDestroy(outError);
            }
        }

        private delegate void DestroyFunction(IntPtr handle, ref IntPtr outError);
    }
}
