/*
 * Turns a serialized producer record into a native record and submits it in one of two ways. Send
 * holds the key and value pins only for the call. SendWithHandOver puts them in a caller-owned
 * SendPins that outlives the call. Both paths first validate the topic and header keys, then call
 * BuildRecord, which sets topic, partition, timestamp, key, value and headers on an options
 * builder, builds options and makes a record from them. Each native step reports through outErr
 * and stops the chain at the first error, and every native object created along the way is
 * destroyed before returning.
 */
using System;
using System.Buffers;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;
using Confluent.Kafka.Common;
using Confluent.Kafka.Common.Header;
using static Confluent.Kafka.Internal.Interop.Utf8Marshal;

namespace Confluent.Kafka.Internal.Interop;

internal static class ProducerSendMarshal
{
    // A name is marshalled into a stack buffer only while its worst-case encoding fits in this
    // many bytes; a longer name takes the managed pinned copy instead.
    private const int MaxStackStringBytes = 1024;
    private const string RecordParameter = "record";
    private const string NullHeaderKeyMessage = "Invalid null header key found in headers";

    // One synchronous produce: the record's bytes, headers and options are built, submitted and
    // torn down before this returns.
    internal static unsafe nint Send(
        SafeProducerHandle producer, in SerializedProducerRecord record,
        DeliveryState state, ref nint outErr, out bool sent)
    {
        // sent stays false on every path that returns before state.Register, including a failed
        // build, and is true once a request is registered, even if the send call then fails or
        // throws.
        sent = false;
        // Validation runs before any pinning or native allocation, so a bad topic or header key
        // throws with nothing to undo.
        RejectAlteredStrings(record);
        MemoryHandle keyPin = default, valuePin = default;
        try
        {
            // Memory backed by a MemoryManager is pinned through the manager and released in the
            // outer finally; other memory relies on the fixed statements below.
            keyPin = PinIfOwned(record.Key);
            valuePin = PinIfOwned(record.Value);

            ReadOnlySpan<byte> key = record.Key.GetValueOrDefault().Span;
            ReadOnlySpan<byte> value = record.Value.GetValueOrDefault().Span;
            byte nonNull = 0;
            fixed (byte* keyPtr = &key.GetPinnableReference())
            fixed (byte* valuePtr = &value.GetPinnableReference())
            {
                // Fixing an empty span yields a null pointer, so an empty buffer is described by
                // the address of the local nonNull with length 0; a null key or value instead
                // passes IntPtr.Zero for the whole descriptor.
                KafkaBytes keyBytes = new((nint)(key.IsEmpty ? &nonNull : keyPtr), key.Length);
                KafkaBytes valueBytes = new((nint)(value.IsEmpty ? &nonNull : valuePtr), value.Length);
                // keyBytes and valueBytes live on this stack frame, so their addresses stay valid
                // only until this block ends, which is after the native record is destroyed.
                nint built = BuildRecord(
                    record, record.Key is null ? IntPtr.Zero : (nint)(&keyBytes),
                    record.Value is null ? IntPtr.Zero : (nint)(&valueBytes), ref outErr);
                if (built == IntPtr.Zero)
                    return IntPtr.Zero;
                try
                {
                    nint request = state.Register();
                    sent = true;
                    return NativeMethods.ProducerSendWithCallback(producer, built, request, ref outErr);
                }
                finally
                {
                    // The native record is destroyed after submission whether the send call
                    // returned or threw.
                    Destroy(built);
                }
            }
        }
        finally
        {
            // Disposing a default MemoryHandle does nothing, so this also runs safely when pinning
            // never happened.
            SendPins.Unpin(ref keyPin);
            SendPins.Unpin(ref valuePin);
        }
    }

    private static MemoryHandle PinIfOwned(ReadOnlyMemory<byte>? memory)
    {
        // Returns default for a null memory or one not backed by a MemoryManager.
        if (!(memory is { } owned
            && MemoryMarshal.TryGetMemoryManager<byte, MemoryManager<byte>>(owned, out _)))
            return default;
        return owned.Pin();
    }

    // The key and value stay pinned in the caller's SendPins until the buffered message's
    // delivery has run.
    internal static bool SendWithHandOver(
        SafeProducerHandle producer, in SerializedProducerRecord record,
        ref SendPins pins, DeliveryState state, NativeMethods.ProducerSendCallback handOver,
        nint opaque, ref nint outErr)
    {
        RejectAlteredStrings(record);
        // The descriptors belong to pins and are not released here on any path; a null key or
        // value yields IntPtr.Zero.
        pins.Pin(record.Key, record.Value, out nint keyBytes, out nint valueBytes);

        // A failed build returns false with outErr set by the failing native step.
        nint built = BuildRecord(record, keyBytes, valueBytes, ref outErr);
        if (built == IntPtr.Zero)
            return false;
        try
        {
            nint request = state.Register();
            NativeMethods.ProducerSendWithCallbackCb(producer, built, request, handOver, opaque);
        }
        finally
        {
            Destroy(built);
        }

        return true;
    }

    private static void RejectAlteredStrings(in SerializedProducerRecord record)
    {
        NativeStrings.Validate(record.Topic, "A topic must not contain a NUL character: such a string cannot be passed to the native client unchanged.", RecordParameter);
        // Each header key goes through HeaderKey, which throws on a null key as well as on a NUL
        // character.
        List<IHeader>? entries = record.Headers?.Entries;
        if (entries is null)
            return;

        for (int i = 0; i < entries.Count; i++)
            HeaderKey(entries[i]);
    }

    private static string HeaderKey(IHeader header)
    {
        string? key = header.Key();
        if (key is null)
            throw new IllegalArgumentException(NullHeaderKeyMessage);
        NativeStrings.Validate(key, "A header key must not contain a NUL character: such a string cannot be passed to the native client unchanged.", RecordParameter);
        return key;
    }

    // The builder, headers and options it creates are freed before it returns; only the built
    // record is handed back.
    internal static nint BuildRecord(in SerializedProducerRecord record, nint key, nint value, ref nint outErr)
    {
        nint builder = NativeMethods.ProducerRecordOptionsBuilderNew(ref outErr);
        if (builder == IntPtr.Zero)
            return IntPtr.Zero;

        // Headers are created only for a record that carries any; zero means none were built.
        nint headers = IntPtr.Zero;
        nint nativeOptions;
        try
        {
            // headers is passed by ref so the finally below can destroy a header set that
            // SetFields created before failing.
            if (!SetFields(builder, record, key, value, ref headers, ref outErr))
                return IntPtr.Zero;

            nativeOptions = NativeMethods.ProducerRecordOptionsBuilderBuild(builder, ref outErr);
            if (nativeOptions == IntPtr.Zero)
                return IntPtr.Zero;
        }
        finally
        {
            // Runs on success, failure and throw, so the builder and header set never outlive this
            // method; the options built from them are freed separately once the record is made.
            DestroyBuilder(builder);
            if (headers != IntPtr.Zero)
                DestroyHeaders(headers);
        }

        try
        {
            return NativeMethods.ProducerRecordWithOptions(nativeOptions, ref outErr);
        }
        finally
        {
            // The options are destroyed whether or not making the record succeeded; the record, or
            // zero on failure, is what returns.
            DestroyOptions(nativeOptions);
        }
    }

    private static bool SetFields(nint builder, in SerializedProducerRecord record, nint key, nint value, ref nint headers, ref nint outErr)
    {
        SetTopic(builder, record.Topic, ref outErr);
        if (outErr != IntPtr.Zero)
            return false;

        // A null partition or timestamp is sent as -1.
        NativeMethods.ProducerRecordOptionsBuilderSetPartition(builder, record.Partition ?? -1, ref outErr);
        if (outErr != IntPtr.Zero)
            return false;

        NativeMethods.ProducerRecordOptionsBuilderSetTimestamp(builder, record.Timestamp ?? -1, ref outErr);
        if (outErr != IntPtr.Zero)
            return false;

        NativeMethods.ProducerRecordOptionsBuilderSetKey(builder, key, ref outErr);
        if (outErr != IntPtr.Zero)
            return false;

        NativeMethods.ProducerRecordOptionsBuilderSetValue(builder, value, ref outErr);
        if (outErr != IntPtr.Zero)
            return false;

        List<IHeader>? entries = record.Headers?.Entries;
        if (entries is null || entries.Count == 0)
            return true;

        headers = NativeMethods.RecordHeadersNew(ref outErr);
        if (headers == IntPtr.Zero)
            return false;

        nint view = NativeMethods.RecordHeadersAsHeaders(headers, ref outErr);
        // The loop checks outErr first, so a failure from RecordHeadersAsHeaders or from any
        // AddHeader stops it; with three entries and a failure on the second, the third is never
        // added and false is returned.
        for (int i = 0; outErr == IntPtr.Zero && i < entries.Count; i++)
            AddHeader(view, entries[i], ref outErr);
        if (outErr != IntPtr.Zero)
            return false;

        NativeMethods.ProducerRecordOptionsBuilderSetHeaders(builder, headers, ref outErr);
        return outErr == IntPtr.Zero;
    }

    private static unsafe void SetTopic(nint builder, string topic, ref nint outErr)
    {
        // One byte beyond the worst-case encoding holds the terminating zero; a worst-case count
        // of 1023 gives capacity 1024 and a stack buffer, while 1024 gives 1025 and the pinned
        // copy.
        int capacity = QuestionMarkUtf8.GetMaxByteCount(topic.Length) + 1;
        if (capacity <= MaxStackStringBytes)
        {
            byte* buffer = stackalloc byte[capacity];
            WriteUtf8(topic, buffer, capacity);
            NativeMethods.ProducerRecordOptionsBuilderSetTopic(builder, (nint)buffer, ref outErr);
            return;
        }

        using PinnedUtf8String pinned = Pin(topic);
        NativeMethods.ProducerRecordOptionsBuilderSetTopic(builder, pinned.Pointer, ref outErr);
    }

    // The value may be absent, in which case the native side is handed empty bytes rather than a
    // pinned copy. A short key is marshalled into a stack buffer; a longer one takes
    // Utf8Marshal's pinned copy.
    internal static unsafe void AddHeader(nint view, IHeader header, ref nint outErr)
    {
        // The key is validated again here, so a direct call still rejects a null or NUL-containing
        // key.
        string key = HeaderKey(header);
        byte[]? value = header.Value();
        byte nonNull = 0;
        fixed (byte* valuePtr = value)
        {
            // A null value passes a default descriptor, an empty one the address of nonNull with
            // length 0 because fixing an empty array yields a null pointer, and any other the
            // pinned array.
            KafkaBytes valueBytes = value is null
                ? default
                : new((nint)(value.Length == 0 ? &nonNull : valuePtr), value.Length);
            int capacity = QuestionMarkUtf8.GetMaxByteCount(key.Length) + 1;
            if (capacity <= MaxStackStringBytes)
            {
                byte* buffer = stackalloc byte[capacity];
                WriteUtf8(key, buffer, capacity);
                NativeMethods.HeadersAddWithKeyValue(view, (nint)buffer, valueBytes, ref outErr);
                return;
            }

            using PinnedUtf8String pinned = Pin(key);
            NativeMethods.HeadersAddWithKeyValue(view, pinned.Pointer, valueBytes, ref outErr);
        }
    }

    // Encodes into a string's exact worst-case byte count rather than a fixed array, so no
    // string length can outrun the buffer.
    private static unsafe void WriteUtf8(string value, byte* buffer, int capacity)
    {
        // The encoder is limited to capacity - 1 bytes, so the zero written at buffer[length]
        // always lands inside the buffer.
        int length;
        fixed (char* text = value)
            length = QuestionMarkUtf8.GetBytes(text, value.Length, buffer, capacity - 1);
        buffer[length] = 0;
    }

    // These frees are reached by every path out of the above, including out of a throw, so a
    // failure here must not replace that exception.
    private static void DestroyBuilder(nint builder)
    {
        // A fresh local error slot keeps any outErr the caller holds from being overwritten by a
        // destroy failure.
        nint error = IntPtr.Zero;
        NativeMethods.ProducerRecordOptionsBuilderDestroy(builder, ref error);
        FreeError(error);
    }

    private static void DestroyHeaders(nint headers)
    {
        nint error = IntPtr.Zero;
        NativeMethods.RecordHeadersDestroy(headers, ref error);
        FreeError(error);
    }

    private static void DestroyOptions(nint options)
    {
        nint error = IntPtr.Zero;
        NativeMethods.ProducerRecordOptionsDestroy(options, ref error);
        FreeError(error);
    }

    private static void Destroy(nint nativeRecord)
    {
        nint error = IntPtr.Zero;
        NativeMethods.ProducerRecordDestroy(nativeRecord, ref error);
        FreeError(error);
    }

    private static void FreeError(nint error)
    {
        if (error != IntPtr.Zero)
            NativeMethods.ErrorDestroy(error);
    }
}
