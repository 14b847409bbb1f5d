using System;
using System.Diagnostics;
using System.Threading;

namespace Confluent.Kafka.Internal.Interop;

// One native client handle: the view the vtable methods are called through, and the class
// pointer the core's destroy takes.
//
// The native client is destroyed only after an explicit close; any other release leaks it and
// traces a warning.
internal abstract class SafeClientHandle : SafeHandleZeroIsInvalid
{
    // The core destroy takes the class, not a view.
    private readonly nint _classPointer;

    // Set only by CloseExplicitly.
    private int _explicitTeardown;

    // Runs only from ReleaseHandle's explicit-teardown branch.
    protected abstract void Destroy(nint classPointer);

    /// <summary>
    /// The handle value is the view, so validity is judged by the view while release destroys the
    /// class pointer.
    /// </summary>
    protected SafeClientHandle(nint view, nint classPointer)
    {
        _classPointer = classPointer;
        SetHandle(view);
    }

    // Takes a reference on the handle and returns the class pointer it guards.
    internal nint DangerousAddRefClass(ref bool success)
    {
        // Callers must pair a successful reference with DangerousRelease once done with the class
        // pointer.
        DangerousAddRef(ref success);
        return _classPointer;
    }

    internal void CloseExplicitly()
    {
        // Set before Dispose so the release, whether it runs now or at the last DangerousRelease,
        // takes the destroy branch.
        Interlocked.Exchange(ref this._explicitTeardown, 1);
        Dispose();
    }

    protected sealed override bool ReleaseHandle()
    {
        // A volatile read matching the interlocked write, since a release may run on whichever
        // thread drops the last reference.
        if (Volatile.Read(ref this._explicitTeardown) == 1)
        {
            Destroy(_classPointer);
            return true;
        }

        TraceLeak();
        // A leaked release still returns true, so it is not reported as a failed release.
        return true;
    }

    private void TraceLeak()
    {
        try
        {
            Trace.TraceWarning(
                "Confluent.Kafka: {0} 0x{1:X} was released without Close or Dispose; the native client is leaked.",
                GetType().Name, _classPointer.ToInt64());
        }
        catch (Exception)
        {
            // A release may run on the finalizer thread; a tracing failure must not escape it.
        }
    }
}
