/*
 * Exposes native record bytes as Memory<byte> without copying them, tied to the batch handle that
 * owns them. Access throws ObjectDisposedException after Revoke is called or once the batch is
 * closed. Pin adds a reference on the batch so it stays open while pinned, and Unpin releases that
 * reference. Dispose does nothing, because the bytes belong to the batch.
 */
using System;
using System.Buffers;

namespace Confluent.Kafka.Internal.Interop;
internal sealed unsafe class BytesMemoryManager : MemoryManager<byte>
{
    internal const string RevokedMessage =
        "The bytes of a record's key or value were valid only until the deserializer's call completed.";

    internal const string ReleasedMessage = "The records these bytes belong to were released.";

    private readonly SafeConsumerRecordsHandle _batch;
    private readonly IntPtr _data;
    private readonly int _length;
    /// <summary>
    /// Volatile, so a Revoke made on one thread is seen by readers on another thread.
    /// </summary>
    private volatile bool _revoked;

    internal BytesMemoryManager(SafeConsumerRecordsHandle batch, IntPtr data, int length)
    {
        _batch = batch;
        _data = data;
        _length = length;
    }

    internal SafeConsumerRecordsHandle Batch => _batch;

    internal ReadOnlyMemory<byte> ReadOnlyMemory => CreateMemory(_length);

    internal void Revoke() => _revoked = true;

    public override Span<byte> GetSpan()
    {
        ThrowIfRevoked();
        if (_batch.IsClosed)
        {
            throw new ObjectDisposedException(null, ReleasedMessage);
        }
        return new Span<byte>((void*)_data, _length);
    }

    public override MemoryHandle Pin(int elementIndex = 0)
    {
        // The unsigned comparison rejects negative indices and any index past _length; an index
        // equal to _length is accepted, so a length of 4 allows 0 through 4.
        if ((uint)elementIndex > (uint)_length)
        {
            throw new ArgumentOutOfRangeException(nameof(elementIndex));
        }
        ThrowIfRevoked();
        bool added = false;
        try
        {
            // Throws ObjectDisposedException if the handle is already closed, and that exception
            // is rethrown with the released message.
            _batch.DangerousAddRef(ref added);
        }
        catch (ObjectDisposedException)
        {
            throw new ObjectDisposedException(null, ReleasedMessage);
        }
        return new MemoryHandle((byte*)_data + elementIndex, pinnable: this);
    }

    public override void Unpin() => _batch.DangerousRelease();

    protected override void Dispose(bool disposing)
    {
    }

    private void ThrowIfRevoked()
    {
        if (_revoked)
        {
            throw new ObjectDisposedException(null, RevokedMessage);
        }
    }
}
