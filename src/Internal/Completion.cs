using System.Diagnostics;

namespace Confluent.Kafka.Internal;

// A one-shot completion handoff from an opaque-callback source to one awaiting thread. The payload is handed from the reporting
// thread to the awaiting thread under this object's monitor; a timed-out waiter abandons at the same boundary, so a payload it
// already copied out can never go unfreed, and one that lands after the timeout is freed by the completing side.
internal sealed class Completion<T>
{
    private readonly Action<T> _free;
    private T _payload = default!;
    /// <summary>
    /// Set by Complete and cleared once the waiter takes the payload.
    /// </summary>
    private bool _arrived;
    private bool _abandoned;

    internal Completion(Action<T> free) => _free = free;

    // Called from the completion thread. The payload's free never runs with the monitor held.
    internal void Complete(T payload)
    {
        lock (this)
        {
            if (!_abandoned)
            {
                _payload = payload;
                _arrived = true;
                Monitor.PulseAll(this);
                return;
            }
        }

        // The waiter has abandoned, so this payload is freed here, outside the monitor.
        _free(payload);
    }

    internal bool Wait(TimeSpan timeout, out T payload)
    {
        try
        {
            return AwaitPayload(timeout, out payload);
        }
        catch
        {
            // A failed wait still abandons, and a payload that arrived before that point is freed
            // here, not leaked.
            if (Abandon(out T stranded))
            {
                _free(stranded);
            }

            throw;
        }
    }

    private bool AwaitPayload(TimeSpan timeout, out T payload)
    {
        // An infinite timeout gets no stopwatch and waits with -1.
        Stopwatch? waited = timeout == Timeout.InfiniteTimeSpan ? null : Stopwatch.StartNew();
        lock (this)
        {
            while (!_arrived)
            {
                int monitorMilliseconds = Timeout.Infinite;
                if (waited is not null)
                {
                    // A zero or negative timeout abandons on the first pass unless the payload has
                    // already arrived.
                    TimeSpan remaining = timeout <= TimeSpan.Zero ? TimeSpan.Zero : timeout - waited.Elapsed;
                    if (remaining <= TimeSpan.Zero)
                    {
                        // After this, a late Complete frees its own payload.
                        _abandoned = true;
                        payload = default!;
                        return false;
                    }

                    // Wait wants an Int32 in [-1, MaxValue]; sub-millisecond remainders round up so a positive-timeout wait performs a real
                    // wait rather than degenerating into a poll loop.
                    monitorMilliseconds = checked((int)Math.Min(Math.Ceiling(remaining.TotalMilliseconds), int.MaxValue));
                }

                // For example, 0.3 ms remaining waits 1 ms.
                Monitor.Wait(this, monitorMilliseconds);
            }

            payload = _payload;
            _payload = default!;
            _arrived = false;
            return true;
        }
    }

    private bool Abandon(out T stranded)
    {
        lock (this)
        {
            _abandoned = true;
            stranded = _payload;
            _payload = default!;
            bool arrived = _arrived;
            _arrived = false;
            return arrived;
        }
    }
}
