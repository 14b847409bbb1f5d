using System;
using System.Buffers;

namespace Confluent.Kafka.Internal.Interop;

// One consume response's records: views into its native allocation are handed out against this
// handle.
internal sealed class SafeConsumerRecordsHandle : SafeHandleZeroIsInvalid
{
    /// <summary>
    /// Summed by AddBytes and read by Retain to size the memory pressure.
    /// </summary>
    private long _bytes;
    private long _pressure;
    private bool _handedOut;
    private bool _lent;
    private Action? _released;

    internal SafeConsumerRecordsHandle(nint records)
    {
        SetHandle(records);
    }

    internal bool HandedOut => _handedOut;

    internal bool Lent => _lent;

    internal long Pressure => _pressure;

    // The native allocation's combined key and value size, counted as records are marshalled.
    internal void AddBytes(long length)
        => _bytes += length;

    // A zero-length view is this empty buffer rather than memory into native storage.
    internal ReadOnlyMemory<byte> HandOut(nint data, int length)
    {
        // A zero or negative length leaves HandedOut unchanged.
        if (length <= 0)
            return ReadOnlyMemory<byte>.Empty;

        _handedOut = true;
        return new BytesMemoryManager(this, data, length).ReadOnlyMemory;
    }

    internal BytesMemoryManager? Lend(nint data, int length)
    {
        // A zero or negative length lends nothing and leaves Lent unchanged.
        if (length <= 0)
            return null;

        _lent = true;
        return new BytesMemoryManager(this, data, length);
    }

    // The callback runs when the handle is actually released.
    internal void Dispose(Action released)
    {
        // Stored before Dispose so a release running inside Dispose already sees the callback.
        _released = released;
        base.Dispose();
    }

    // Charges the collector for the native allocation until it is actually released.
    internal void Retain(Action released)
    {
        _released = released;
        // On 32-bit the charge is capped at int.MaxValue, since a larger amount is rejected there;
        // 3 GB of records charges about 2 GB.
        long charge = IntPtr.Size == 4 ? Math.Min(_bytes, int.MaxValue) : _bytes;
        if (charge > 0)
        {
            GC.AddMemoryPressure(charge);
            // Remembered so the release removes exactly what was added.
            _pressure = charge;
        }

        // Keeps the handle reachable until the pressure is recorded, so a finalizer release cannot
        // run first.
        GC.KeepAlive(this);
    }

    protected override bool ReleaseHandle()
    {
        nint error = IntPtr.Zero;
        NativeMethods.ConsumerRecordsDestroy(handle, ref error);

        // Pressure removal and the callback run before the error check, so they happen even when
        // the destroy failed.
        if (_pressure > 0)
        {
            GC.RemoveMemoryPressure(_pressure);
            _pressure = 0;
        }

        _released?.Invoke();

        if (error == IntPtr.Zero)
            return true;

        NativeMethods.ErrorDestroy(error);
        return false;
    }
}
