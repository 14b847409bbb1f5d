namespace Confluent.Kafka.Internal;

using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using Confluent.Kafka.Common;
using Confluent.Kafka.Internal.Interop;

/// <summary>
///   Turns one native future handle into the future its flavour needs.
/// </summary>
/// <remarks>
///   The native layer settles each future at most once and calls the registered
///   completion callback once. The source registers its completion when it is
///   issued, and the callback completes the future and releases the handle.
/// </remarks>
internal sealed class NativeFutureSource<T> : IFutureValueSource<T>
{
    /// <summary>
    /// Kept in a static field so the delegate handed to native code stays reachable for every
    /// registration of this T.
    /// </summary>
    private static readonly NativeMethods.KafkaFutureGetCallback s_delivered = OnDelivered;

    private readonly SafeKafkaFutureHandle _handle;
    private readonly Func<IntPtr, T> _convert;
    private readonly IKafkaFutureImpl<T> _future;
    private readonly Action<IntPtr> _onDelivered;

    private NativeFutureSource(
        SafeKafkaFutureHandle handle,
        Func<IntPtr, T> convert,
        AdminFlavour flavour,
        Action<IntPtr> onDelivered)
    {
        _handle = handle;
        _convert = convert;
        _onDelivered = onDelivered;
        // Both flavours read back through this source.
        _future = flavour == AdminFlavour.Classic
            ? new KafkaFutureImpl<T>(true, this)
            : new AsyncKafkaFutureImpl<T>(true, this);
    }

    /// <summary>The future the native delivery completes.</summary>
    internal IKafkaFutureImpl<T> Future => _future;

    /// <summary>
    ///   Whether the native future has settled. A handle already released counts
    ///   as settled.
    /// </summary>
    public bool IsDone
    {
        get
        {
            var held = false;
            try
            {
                // The extra reference keeps delivery from releasing the handle during the native
                // check. If the handle was already released, the check is skipped and the future
                // counts as done.
                return !TryAddRef(ref held) || IsHandleDone();
            }
            finally
            {
                // Released only when the add-ref above succeeded.
                if (held) _handle.DangerousRelease();
            }
        }
    }

    /// <summary>
    ///   Creates a source and registers its completion, so a future
    ///   already settled delivers at once.
    /// </summary>
    internal static IKafkaFutureImpl<T> Start(SafeKafkaFutureHandle handle, Func<IntPtr, T> convert, AdminFlavour flavour)
    {
        var source = Create(handle, convert, flavour);
        source.Issue();
        return source._future;
    }

    internal static NativeFutureSource<T> Create(
        SafeKafkaFutureHandle handle,
        Func<IntPtr, T> convert,
        AdminFlavour flavour,
        Action<IntPtr>? onDelivered = null)
        => new(handle, convert, flavour, onDelivered);

    /// <summary>Registers the source's completion; delivery may start at once.</summary>
    internal void Issue()
    {
        // Keeps this source alive while native code holds only the opaque pointer. OnDelivered
        // frees it once.
        var context = GCHandle.Alloc(this);
        try
        {
            NativeMethods.KafkaFutureGetCb(_handle, s_delivered, GCHandle.ToIntPtr(context));
        }
        catch
        {
            // If registration fails, no callback will run, so both the context and the handle are
            // released here before rethrowing.
            context.Free();
            _handle.Dispose();
            throw;
        }
    }

    /// <summary>
    ///   Reads the settled future's value and error. <c>false</c> only when it has
    ///   not settled yet; the caller waits or polls on.
    /// </summary>
    public bool TryRead(out T value, out System.Exception? error)
    {
        value = default!;
        error = null;
        var held = false;
        try
        {
            if (!TryAddRef(ref held) || !IsHandleDone())
                return false;

            var err = IntPtr.Zero;
            var resultHandle = NativeMethods.KafkaFutureGet(_handle, ref err);
            if (err != IntPtr.Zero)
            {
                error = KafkaException.FromFfiError(err, destroy: true);
            }
            else
            {
                try
                {
                    // A throwing converter becomes the reported error, and the future still reads
                    // as settled.
                    value = _convert(resultHandle);
                }
                catch (System.Exception ex)
                {
                    error = ex;
                }
            }

            return true;
        }
        finally
        {
            if (held) _handle.DangerousRelease();
        }
    }

    /// <summary>
    ///   Native code calls the export once, into arbitrary native context.
    ///   <paramref name="value"/> is borrowed for the duration of the call;
    ///   <paramref name="error"/> is handed over, and Deliver destroys it.
    /// </summary>
    private static void OnDelivered(IntPtr value, IntPtr error, IntPtr opaque)
    {
        try
        {
            var context = GCHandle.FromIntPtr(opaque);
            var source = (NativeFutureSource<T>)context.Target!;
            // Freed before delivery; the local reference keeps the source alive until Deliver
            // returns.
            context.Free();
            source.Deliver(value, error);
        }
        catch (System.Exception e)
        {
            // An exception must not escape into native code, so report the
            // delivery failure instead of dropping it.
            TraceDeliveryFailure(e);
        }
    }

    private static void TraceDeliveryFailure(System.Exception e)
    {
        try
        {
            Trace.TraceError("Confluent.Kafka: a native future's delivery failed: {0}", e);
        }
        catch (System.Exception)
        {
            // Tracing cannot fail meaningfully, but a callback must not unwind.
        }
    }

    /// <summary>
    ///   Converts on the callback thread while the future is not yet settled, so a
    ///   throwing converter fails the future rather than a library thread. The
    ///   handle is released even when settlement won the race.
    /// </summary>
    private void Deliver(IntPtr value, IntPtr error)
    {
        try
        {
            if (error != IntPtr.Zero)
            {
                _future.CompleteWithError(KafkaException.FromFfiError(error, destroy: true));
                return;
            }

            // Once the future has settled, conversion is skipped, but onDelivered still runs and
            // the handle is still released.
            var convert = !_future.IsSettled;
            T converted = default!;
            try
            {
                if (convert)
                    converted = _convert(value);
                // Runs while native code still owns value; it must not keep value past this call.
                _onDelivered?.Invoke(value);
            }
            catch (System.Exception e)
            {
                _future.CompleteWithError(e);
                return;
            }

            if (convert)
                _future.Complete(converted);
        }
        finally
        {
            // Runs on every path. Afterwards the add-ref fails, so IsDone reports true.
            _handle.Dispose();
        }
    }

    private bool TryAddRef(ref bool held)
    {
        try
        {
            // A released handle throws ObjectDisposedException here, and held stays false.
            _handle.DangerousAddRef(ref held);
            return true;
        }
        catch (ObjectDisposedException)
        {
            return false;
        }
    }

    private bool IsHandleDone()
    {
        var err = IntPtr.Zero;
        var done = NativeMethods.KafkaFutureIsDone(_handle, ref err) != 0;
        KafkaException.ThrowIfFfiFailed(ref err);
        return done;
    }
}
