/*
 * Counts in-progress uses of a handle so teardown can wait until none remain. Exit only reports
 * reaching zero; waiters wake when Wake is called, which pulses blocked threads and completes
 * async waiters once the count is zero.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Confluent.Kafka.Internal;

internal sealed class HandleUses
{
    private readonly object _gate = new();
    private readonly List<TaskCompletionSource<bool>> _waiters = new();
    private int _count;
    private bool _destroyed;

    internal void Enter() => Interlocked.Increment(ref _count);

    /// <summary>
    /// Checking the flag under the gate closes the window between the final wait and marking
    /// destroyed; Enter bypasses this check.
    /// </summary>
    internal bool TryEnterUnlessDestroyed()
    {
        lock (_gate)
        {
            if (_destroyed)
                return false;
            Interlocked.Increment(ref _count);
            return true;
        }
    }

    internal bool Exit() => Interlocked.Decrement(ref _count) == 0;

    internal void Wake()
    {
        lock (_gate)
        {
            Monitor.PulseAll(_gate);
            if (Volatile.Read(ref _count) == 0)
            {
                foreach (var waiter in _waiters)
                    waiter.TrySetResult(true);
                _waiters.Clear();
            }
        }
    }

    internal Task WhenNone()
    {
        lock (_gate)
        {
            if (Volatile.Read(ref _count) == 0)
                return Task.CompletedTask;
            var waiter = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            _waiters.Add(waiter);
            return waiter.Task;
        }
    }

    internal void WaitForNone()
    {
        lock (_gate)
        {
            while (Volatile.Read(ref _count) != 0)
                Monitor.Wait(_gate);
        }
    }

    /// <summary>
    /// Monitor.Wait releases the gate, including this outer hold, so uses can still enter while
    /// waiting; once the count is zero the flag is set before the gate is released.
    /// </summary>
    internal void WaitForNoneThenMarkDestroyed()
    {
        lock (_gate)
        {
            WaitForNone();
            _destroyed = true;
        }
    }
}
