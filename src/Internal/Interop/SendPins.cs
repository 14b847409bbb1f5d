using System;
using System.Buffers;
using System.Diagnostics;
using System.Globalization;
using System.Runtime.InteropServices;

namespace Confluent.Kafka.Internal.Interop;

// Pins a queued send's key and value for the duration of its buffering and releases them when
// the buffered message's delivery has run.
internal struct SendPins
{
    private const string UnpinFailedMessage = "Exception while unpinning a key or value buffer: {0}";

    // One native allocation holds both byte descriptors.
    private MemoryHandle _key;
    private MemoryHandle _value;
    /// <summary>
    /// Zero until Pin allocates; Release frees it only when non-zero.
    /// </summary>
    private nint _bytes;

    internal unsafe void Pin(ReadOnlyMemory<byte>? key, ReadOnlyMemory<byte>? value, out nint keyBytes, out nint valueBytes)
    {
        keyBytes = IntPtr.Zero;
        valueBytes = IntPtr.Zero;

        // With neither present nothing is allocated and both outputs stay zero.
        if (key is null && value is null)
            return;

        // Room for both descriptors even when one side is absent; the unused slot stays
        // uninitialised and is never handed out.
        _bytes = Marshal.AllocHGlobal(2 * sizeof(KafkaBytes));
        KafkaBytes* pairs = (KafkaBytes*)_bytes;
        if (key is { } keyMemory)
        {
            pairs[0] = PinOne(keyMemory, ref _key);
            // The key's descriptor is always the first slot and the value's the second.
            keyBytes = (nint)pairs;
        }

        if (value is { } valueMemory)
        {
            pairs[1] = PinOne(valueMemory, ref _value);
            valueBytes = (nint)(pairs + 1);
        }
    }

    /// <summary>
    /// Safe after a partial or absent Pin: default handles and a zero allocation are skipped.
    /// </summary>
    internal void Release()
    {
        Unpin(ref _key);
        Unpin(ref _value);
        if (_bytes != IntPtr.Zero)
        {
            Marshal.FreeHGlobal(_bytes);
            // Reset so a second Release does not free the block again.
            _bytes = IntPtr.Zero;
        }
    }

    // One pinned buffer's release: a failure is traced, and the handle is reset afterwards
    // whatever happened.
    internal static void Unpin(ref MemoryHandle handle)
    {
        try
        {
            handle.Dispose();
        }
        catch (Exception exception)
        {
            TraceUnpinFailure(exception);
        }
        finally
        {
            // Reset so a later Unpin of the same handle does nothing.
            handle = default;
        }
    }

    // Neither formatting nor tracing may throw out of the release path.
    private static void TraceUnpinFailure(Exception exception)
    {
        try
        {
            Trace.TraceWarning(string.Format(CultureInfo.InvariantCulture, UnpinFailedMessage, ExceptionText(exception)));
        }
        catch (Exception)
        {
        }
    }

    // Falls back to the type name and message, then the type name alone, when ToString throws.
    private static string ExceptionText(Exception exception)
    {
        try
        {
            return exception.ToString();
        }
        catch (Exception)
        {
            string type = exception.GetType().FullName ?? exception.GetType().Name;
            try
            {
                return type + ": " + exception.Message;
            }
            catch (Exception)
            {
                return type;
            }
        }
    }

    // An empty buffer is a non-null zero-length pair rather than the null pointer.
    private static unsafe KafkaBytes PinOne(ReadOnlyMemory<byte> memory, ref MemoryHandle handle)
    {
        // Empty memory is not pinned; its handle stays default.
        if (memory.IsEmpty)
            return new KafkaBytes(s_empty, 0);

        handle = memory.Pin();
        return new KafkaBytes((nint)handle.Pointer, memory.Length);
    }

    /// <summary>
    /// One shared byte, allocated once for the process, handed out only with length zero so nothing
    /// is read through it.
    /// </summary>
    private static readonly nint s_empty = Marshal.AllocHGlobal(1);
}
