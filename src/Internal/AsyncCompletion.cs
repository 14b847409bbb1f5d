using System;
using System.Threading;
using System.Threading.Tasks;

namespace Confluent.Kafka.Internal
{
    /// <remarks>
    /// What an asynchronous call waits on once the native request is out: a payload delivered from another
    /// thread, and the wait for it, which returns as soon as it lands instead of polling for it. The two meet
    /// under a lock so that a payload arriving after the wait was abandoned is freed instead of kept.
    /// </remarks>
    internal sealed class AsyncCompletion<T>
    {
        private readonly Action<T> _free;
        private readonly object _gate = new object();
        /// <summary>
        /// Continuations run asynchronously, so a waiter never resumes on the completing thread
        /// while that thread holds the gate.
        /// </summary>
        private readonly TaskCompletionSource<bool> _arrived = new TaskCompletionSource<bool>(
            TaskCreationOptions.RunContinuationsAsynchronously);
        private T _payload;
        private bool _abandoned;

        internal AsyncCompletion(Action<T> free)
        {
            _free = free;
        }

        /// <summary>
        /// This stays default until Complete stores the payload, so read it only after Wait has
        /// returned true.
        /// </summary>
        internal T Payload => _payload;

        /// <remarks>
        /// Should the payload land once the wait has been abandoned, nothing will ask for it and it is freed
        /// in its place.
        /// </remarks>
        internal void Complete(T payload)
        {
            bool abandoned;
            lock (_gate)
            {
                abandoned = _abandoned;
                if (!abandoned)
                {
                    _payload = payload;
                    _arrived.TrySetResult(true);
                }
            }

            if (abandoned)
            {
                // The payload is freed outside the gate, so the free callback never runs under the
                // lock.
                _free(payload);
            }
        }

        /// <summary>
        /// Ends as soon as the payload lands, or when the timeout elapses or the token is cancelled first.
        /// </summary>
        /// <remarks>
        /// When the wait gives up, a cancelled token surfaces as a cancellation; a timeout returns false.
        /// </remarks>
        internal async Task<bool> Wait(TimeSpan timeout, CancellationToken cancellationToken)
        {
            Task arrived = _arrived.Task;
            // With an infinite timeout and a token that can't be cancelled there is nothing to
            // race, so the payload is awaited directly. Any other timeout must be non-negative,
            // because Task.Delay rejects negative ones.
            if (timeout != Timeout.InfiniteTimeSpan || cancellationToken.CanBeCanceled)
            {
                using (CancellationTokenSource stop =
                    CancellationTokenSource.CreateLinkedTokenSource(cancellationToken))
                {
                    Task first = await Task.WhenAny(arrived, Task.Delay(timeout, stop.Token))
                        .ConfigureAwait(false);
                    // Ends the delay when the payload won the race.
                    stop.Cancel();
                    // Abandon fails when the payload landed after the race ended, and the wait
                    // then still returns true. A late payload is therefore never both returned and
                    // freed.
                    if (!ReferenceEquals(first, arrived) && Abandon())
                    {
                        cancellationToken.ThrowIfCancellationRequested();
                        return false;
                    }
                }
            }

            await arrived.ConfigureAwait(false);
            return true;
        }

        private bool Abandon()
        {
            lock (_gate)
            {
                if (_arrived.Task.IsCompleted)
                {
                    return false;
                }

                _abandoned = true;
                return true;
            }
        }
    }
}
