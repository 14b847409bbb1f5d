using System.Diagnostics;
using System.Runtime.InteropServices;

namespace Confluent.Kafka.Internal;

// One long-lived thread for a handle's opaque-callback completion. Each wakeup runs the supplied drain, which delivers callback payloads,
// followed by any posted actions. On stop or teardown request the thread runs the teardown once, then the remaining posted actions.
internal sealed class CompletionThread : IDisposable
{
    private readonly Func<int> _drain;
    private readonly Thread _thread;
    private readonly nint _opaque;
    private readonly object _gate = new();
    private readonly Queue<Action> _posted = new();
    private bool _signaled;
    private bool _stopping;
    private bool _stopped;
    private bool _draining;
    private Action? _teardown;
    private int _opaqueReleased;

    internal CompletionThread(string name, Func<int> drain)
    {
        _drain = drain;
        // This handle keeps the thread object reachable through the native opaque value until
        // ReleaseNotifyOpaque frees it.
        _opaque = GCHandle.ToIntPtr(GCHandle.Alloc(this));
        // A background thread does not keep the process alive.
        _thread = new Thread(Run) { IsBackground = true, Name = name };
        _thread.Start();
    }

    internal nint NotifyOpaque => _opaque;

    internal bool IsCurrentThread => ReferenceEquals(Thread.CurrentThread, _thread);

    // True only while this thread is inside a drain; posted actions run with it not draining.
    internal bool IsDraining => IsCurrentThread && _draining;

    // Never blocks. After the stop point the action runs inline on the caller.
    internal void Post(Action action)
    {
        lock (_gate)
        {
            // _stopped is set under this lock only once the queue is empty. An action is therefore
            // either queued before that point and run by FinishPosted, or run inline here, but
            // never dropped.
            if (!_stopped)
            {
                _posted.Enqueue(action);
                _signaled = true;
                Monitor.Pulse(_gate);
                return;
            }
        }

        // Runs on the caller's thread; an exception is traced, not thrown.
        RunGuarded(action, "a posted action");
    }

    // The drain-then-act shape: the posted action observes a drain that started after the post, so an action waiting on a callback
    // queued ahead of it may rely on that callback having been delivered.
    internal void PostAfterDrain(Action action) => Post(() =>
    {
        Drain();
        action();
    });

    // Idempotent: the first teardown requested is kept, and the thread is woken to run it.
    internal void RequestTeardown(Action teardown)
    {
        lock (_gate)
        {
            _teardown ??= teardown;
            // Pulses even when a teardown was already kept, which is harmless.
            Monitor.Pulse(_gate);
        }
    }

    // Must run only when no later notification can arrive. Idempotent.
    internal void ReleaseNotifyOpaque()
    {
        if (Interlocked.Exchange(ref _opaqueReleased, 1) == 0)
        {
            GCHandle.FromIntPtr(_opaque).Free();
        }
    }

    // Stops the thread and joins it, unless called from the thread itself.
    public void Dispose()
    {
        lock (_gate)
        {
            _stopping = true;
            Monitor.Pulse(_gate);
        }

        if (!IsCurrentThread)
        {
            // A join from the thread itself would never return, so on that thread Dispose only
            // flags the stop and the loop exits after its current pass.
            _thread.Join();
        }
    }

    /// <summary>
    /// Static so the delegate stays reachable for as long as native code may hold it.
    /// </summary>
    internal static readonly NotifyCallback NotifyHook = OnNotify;

    private static void OnNotify(nint opaque)
    {
        try
        {
            ((CompletionThread)GCHandle.FromIntPtr(opaque).Target!).Signal();
        }
        catch (Exception)
        {
            // Nothing throws across the native boundary.
        }
    }

    private void Signal()
    {
        lock (_gate)
        {
            // Several notifications before a wakeup coalesce into one drain pass.
            _signaled = true;
            Monitor.Pulse(_gate);
        }
    }

    private void Run()
    {
        while (WaitForWork())
        {
            int drained;
            // Repeats while the drain delivered something, so a burst is handled without waiting
            // on the monitor again. A stop or teardown request ends the repeat after the current
            // pass.
            do
            {
                drained = Drain();
                RunPosted();
            }
            while (drained > 0 && !StopOrTeardownRequested());
        }

        // Without a requested teardown, only the remaining posted actions run.
        Action? teardown;
        lock (_gate)
        {
            teardown = _teardown;
        }

        if (teardown is not null)
        {
            RunGuarded(teardown, "the teardown");
        }

        FinishPosted();
    }

    // Blocks until a wakeup, a stop or a teardown request; returns false once a stop or teardown has been requested.
    private bool WaitForWork()
    {
        lock (_gate)
        {
            while (!_signaled && !_stopping && _teardown is null)
            {
                Monitor.Wait(_gate);
            }

            // The signal is cleared even when returning false, because the loop is ending.
            _signaled = false;
            return !_stopping && _teardown is null;
        }
    }

    private bool StopOrTeardownRequested()
    {
        lock (_gate)
        {
            return _stopping || _teardown is not null;
        }
    }

    // An exception from the drain is swallowed, traced, and the drain counted as 0.
    private int Drain()
    {
        // Read through IsDraining, which also checks the current thread.
        _draining = true;
        try
        {
            return _drain();
        }
        catch (Exception exception)
        {
            TraceSwallowed("the callbacks", exception);
            return 0;
        }
        finally
        {
            _draining = false;
        }
    }

    // Actions enqueued while this runs are picked up in the same pass.
    private void RunPosted()
    {
        Action? action;
        while ((action = TakePosted()) is not null)
        {
            RunGuarded(action, "a posted action");
        }
    }

    private Action? TakePosted()
    {
        lock (_gate)
        {
            return _posted.Count == 0 ? null : _posted.Dequeue();
        }
    }

    // Posts still queued after the teardown run here; once the queue is empty the thread is marked stopped.
    private void FinishPosted()
    {
        while (true)
        {
            Action action;
            lock (_gate)
            {
                if (_posted.Count == 0)
                {
                    _stopped = true;
                    break;
                }

                action = _posted.Dequeue();
            }

            RunGuarded(action, "a posted action");
        }
    }

    private void RunGuarded(Action action, string what)
    {
        try
        {
            action();
        }
        catch (Exception exception)
        {
            TraceSwallowed(what, exception);
        }
    }

    // An exception escaping the thread's run loop would tear down the process, so it is swallowed and traced.
    private void TraceSwallowed(string what, Exception exception)
    {
        // Trace listeners may throw.
        try
        {
            Trace.TraceError(
                "Confluent.Kafka: error running {0} of '{1}'; the exception was swallowed. Details: {2}",
                what, _thread.Name, exception);
        }
        catch (Exception)
        {
            // Tracing must never propagate either.
        }
    }

    // Matches the native notification signature, void (*)(void *).
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void NotifyCallback(nint opaque);
}
