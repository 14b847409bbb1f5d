using System.Runtime.InteropServices;
using Confluent.Kafka.Common;
using Confluent.Kafka.Consumer;
using Confluent.Kafka.Internal.Interop;

namespace Confluent.Kafka.Internal;

// The managed owner of one caller commit-callback registration: the fallback callback, the empty-offsets decision, and the handle reference rooted live for the registration's duration.
// The delegate points at one shared static invoker; the root travels through the handle's opaque context.
internal sealed class CommitCallbackRegistration
{
    /// <summary>
    /// The Root overloads set at most one of these two; neither is set when a null callback is
    /// passed.
    /// </summary>
    private readonly IOffsetCommitCallback? _callback;
    private readonly IAsyncOffsetCommitCallback? _asyncCallback;
    private readonly bool _emptyOffsets;
    private readonly ConsumerCallbackReporter _reporter;
    private GCHandle _gcHandle;
    /// <summary>
    /// 0 while rooted, 1 once released; only Release changes it.
    /// </summary>
    private int _released;

    private CommitCallbackRegistration(
        IOffsetCommitCallback? callback,
        IAsyncOffsetCommitCallback? asyncCallback,
        bool emptyOffsets,
        ConsumerCallbackReporter reporter)
    {
        _callback = callback;
        _asyncCallback = asyncCallback;
        _emptyOffsets = emptyOffsets;
        _reporter = reporter;
    }

    /// <summary>
    /// A static field keeps this delegate reachable for as long as native code may call it.
    /// </summary>
    private static readonly NativeMethods.OffsetCommitCallbackOnComplete s_onComplete = OnComplete;

    // The root travels through the handle's opaque context.
    internal nint Self => GCHandle.ToIntPtr(_gcHandle);

    // Whichever release lands first frees the root; later ones do nothing.
    internal bool IsReleased => Volatile.Read(ref _released) != 0;

    internal static CommitCallbackRegistration Root(
        IOffsetCommitCallback? callback,
        bool emptyOffsets,
        ConsumerCallbackReporter reporter) =>
        Root(new CommitCallbackRegistration(callback, null, emptyOffsets, reporter));

    internal static CommitCallbackRegistration Root(
        IAsyncOffsetCommitCallback? callback,
        bool emptyOffsets,
        ConsumerCallbackReporter reporter) =>
        Root(new CommitCallbackRegistration(null, callback, emptyOffsets, reporter));

    private static CommitCallbackRegistration Root(CommitCallbackRegistration registration)
    {
        // A normal handle keeps the registration alive while native code holds only Self; the
        // handle stays allocated until Release frees it.
        registration._gcHandle = GCHandle.Alloc(registration, GCHandleType.Normal);
        return registration;
    }

    internal nint NewHandle()
    {
        nint error = nint.Zero;
        // Self is the context passed back to OnComplete, which is how the shared invoker finds
        // this instance.
        nint handle = NativeMethods.OffsetCommitCallbackNew(Self, s_onComplete, ref error);
        KafkaException.ThrowIfFfiFailed(ref error);
        return handle;
    }

    /// <summary>
    /// A native error from destroy is freed instead of thrown, so this cleanup raises no exception
    /// for a native failure.
    /// </summary>
    internal static void DestroyHandle(nint handle)
    {
        nint error = nint.Zero;
        NativeMethods.OffsetCommitCallbackDestroy(handle, ref error);
        if (error != nint.Zero)
        {
            NativeMethods.ErrorDestroy(error);
        }
    }

    internal void Release()
    {
        // The exchange makes the free happen at most once when the reporter's release and the
        // finally below race.
        if (Interlocked.Exchange(ref _released, 1) == 0 && _gcHandle.IsAllocated)
        {
            _gcHandle.Free();
        }
    }

    private static void OnComplete(nint self, nint offsets, nint error, long callbackId)
    {
        try
        {
            if (GCHandle.FromIntPtr(self).Target is CommitCallbackRegistration registration)
            {
                registration.Invoke(offsets, error, callbackId);
            }
        }
        catch (Exception)
        {
            // Nothing may unwind into the native invoker.
        }
    }

    // Reads the native payload once; every outcome, including a throw from the user callback, goes to the reporter.
    private void Invoke(nint offsets, nint error, long callbackId)
    {
        // Set once the release has been handed to the reporter, so the finally must not release as
        // well.
        bool requestTaken = false;
        try
        {
            // No user callback at all: nothing to deliver to, so the request releases here rather than riding with a null task.
            if (_callback is null && _asyncCallback is null)
            {
                _reporter.Report(callbackId, null);
                return;
            }

            // The native error converts into an exception the same way a synchronous commit failure does.
            Exception? nativeError;
            IReadOnlyDictionary<TopicPartition, OffsetAndMetadata>? offsetMap;
            try
            {
                nativeError = KafkaException.FromFfiError(error, destroy: false);
                // Offsets are copied only on success and only when empty offsets were not
                // requested; otherwise the callback gets a null map.
                offsetMap = nativeError is null && !_emptyOffsets
                    ? OffsetMapMarshal.CopyOut(offsets)
                    : null;
            }
            catch (Exception e)
            {
                // A conversion failure becomes the outcome, and the user callback is not invoked.
                _reporter.Report(callbackId, e);
                return;
            }

            if (_asyncCallback is not null)
            {
                Task? task = null;
                Exception? syncException = null;
                ConsumerCallbackReporter.CallbackScope scope = _reporter.Enter(asyncCallback: true);
                try
                {
                    task = _asyncCallback.OnComplete(offsetMap, nativeError);
                }
                catch (Exception e)
                {
                    syncException = e;
                }
                finally
                {
                    _reporter.Exit(scope);
                }

                // From here the reporter owns the release.
                requestTaken = true;
                if (_reporter.InHandleCommit)
                {
                    // Inside a synchronous handle commit the outcome is reported at once and the release is handed
                    // to the reporter to run later.
                    _reporter.ReportAndKeep(callbackId, task, syncException, Release);
                }
                else
                {
                    _reporter.ReportWhenEnded(callbackId, task, syncException, Release);
                }

                return;
            }

            // The synchronous user callback must never leak an exception toward native code; a throw is reported as the outcome.
            Exception? syncError = null;
            // Entered as a synchronous callback, unlike the async path.
            ConsumerCallbackReporter.CallbackScope syncScope = _reporter.Enter(asyncCallback: false);
            try
            {
                _callback!.OnComplete(offsetMap, nativeError);
            }
            catch (Exception e)
            {
                syncError = e;
            }
            finally
            {
                _reporter.Exit(syncScope);
            }

            _reporter.Report(callbackId, syncError);
        }
        finally
        {
            if (!requestTaken)
            {
                // Every path that kept the release runs it here, including the early returns.
                Release();
            }
        }
    }
}
