using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Confluent.Kafka.Internal.Interop;
using Confluent.Kafka.Producer;

namespace Confluent.Kafka.Internal
{
    /// <summary>
    ///     A producer's delivery callbacks.
    /// </summary>
    /// <remarks>
    ///     Deliveries run one after another as a chain: a delivery that
    ///     arrives while the chain runs waits in a queue, and a handler whose
    ///     task is still pending stops the chain until the task ends and the
    ///     chain is resumed.
    ///
    ///     The reporter holds its producer's handle weakly, so it does not keep
    ///     the producer alive.
    /// </remarks>
    internal sealed class DeliveryReporter
    {
        /// <summary>
        /// Held weakly: once the handle is collected, Report drops the result and only frees its
        /// error.
        /// </summary>
        private readonly WeakReference<SafeProducerHandle> _producer;
        private readonly CompletionThread _completion;
        /// <summary>
        /// Guarded by locking itself, apart from _chainGate, so Keep and Forget never wait on the
        /// chain.
        /// </summary>
        private readonly HashSet<DeliveryState> _kept = new HashSet<DeliveryState>();

        /// <summary>
        ///     Guards the chain: the waiting deliveries and whether one runs.
        /// </summary>
        private readonly object _chainGate = new object();
        private readonly Queue<DeliveryState> _waiting = new Queue<DeliveryState>();
        /// <summary>
        /// True from the moment a delivery claims the chain until Next finds the queue empty. This
        /// includes the time a handler's task is pending.
        /// </summary>
        private bool _running;

        /// <summary>
        ///     Set once the producer is being destroyed: a late Report is dropped.
        /// </summary>
        private volatile bool _destroying;

        /// <remarks>
        ///     An async handler of this producer's is running. Set only around
        ///     the call to OnCompletion, so code that flows from that call sees it.
        /// </remarks>
        private readonly AsyncLocal<bool> _inAsyncCallback = new AsyncLocal<bool>();

        internal DeliveryReporter(SafeProducerHandle producer, CompletionThread completion)
        {
            _producer = new WeakReference<SafeProducerHandle>(producer);
            _completion = completion;
        }

        /// <summary>
        ///     Whether code running here entered through an
        ///     IAsyncCallback.OnCompletion of this producer.
        /// </summary>
        internal bool InAsyncCallback => _inAsyncCallback.Value;

        /// <summary>
        ///     Run a delivery now, or queue it behind the running chain.
        /// </summary>
        internal void Deliver(DeliveryState state)
        {
            lock (_chainGate)
            {
                if (_running)
                {
                    _waiting.Enqueue(state);
                    return;
                }
                _running = true;
            }
            // Handlers run outside the lock, so a Deliver from another thread waits only long
            // enough to enqueue.
            RunChain(state, queued: false);
        }

        /// <summary>
        ///     Continue the chain with the next waiting delivery, if any.
        /// </summary>
        internal void Resume()
        {
            // Called once a pending handler's task has ended. _running stayed true meanwhile, so
            // deliveries that arrived since are waiting here.
            DeliveryState state = Next();
            if (state != null)
            {
                RunChain(state, queued: true);
            }
        }

        /// <summary>
        ///     Run an action on this producer's completion thread.
        /// </summary>
        internal void Post(Action action) => _completion.Post(action);

        /// <summary>
        ///     Run the one handler's OnCompletion, marked for this producer.
        /// </summary>
        internal Task CallAsync(
            IAsyncCallback callback, RecordMetadata metadata, Exception exception)
        {
            _inAsyncCallback.Value = true;
            try
            {
                return callback.OnCompletion(metadata, exception);
            }
            finally
            {
                // Reset so the next handler in the chain on this thread does not see the flag.
                // Code the handler already flowed into keeps the value it captured.
                _inAsyncCallback.Value = false;
            }
        }

        /// <summary>
        ///     Tell native code a handler finished, with the error it reported
        ///     if any; the error is freed here.
        /// </summary>
        internal void Report(long callbackId, IntPtr error)
        {
            SafeProducerHandle producer;
            if (_destroying || !_producer.TryGetTarget(out producer))
            {
                FreeError(error);
                return;
            }

            IntPtr alreadySet = IntPtr.Zero;
            try
            {
                NativeMethods.ProducerSetCallbackResult(
                    producer, callbackId, IntPtr.Zero, error, ref alreadySet);
            }
            catch (Exception)
            {
                // On a throw the error is freed here. After a normal return it is not, so the
                // native call has taken it.
                FreeError(error);
                return;
            }
            // Any error the call handed back through alreadySet is owned here.
            FreeError(alreadySet);
        }

        /// <summary>
        ///     Keep a state until its producer is destroyed: see DeliveryState.
        /// </summary>
        internal void Keep(DeliveryState state)
        {
            lock (_kept)
            {
                _kept.Add(state);
            }
        }

        /// <summary>
        ///     A state released on its own is no longer kept.
        /// </summary>
        internal void Forget(DeliveryState state)
        {
            lock (_kept)
            {
                _kept.Remove(state);
            }
        }

        /// <summary>
        ///     Call before destroying the producer; see ReleaseKept.
        /// </summary>
        internal void BeginDestroy()
        {
            _destroying = true;
        }

        /// <summary>
        ///     Release every state that was kept until the producer's destruction.
        /// </summary>
        internal void ReleaseKept()
        {
            DeliveryState[] kept;
            lock (_kept)
            {
                kept = new DeliveryState[_kept.Count];
                _kept.CopyTo(kept);
                // The set is copied and cleared under the lock, and the states are released
                // outside it. Each Release's Forget then finds nothing to remove.
                _kept.Clear();
            }
            foreach (DeliveryState state in kept)
            {
                state.Release();
            }
        }

        /// <summary>
        ///     Run handlers until one leaves its task pending, or the chain runs out.
        /// </summary>
        /// <remarks>
        ///     queued is false only for the delivery that started the chain.
        /// </remarks>
        private void RunChain(DeliveryState state, bool queued)
        {
            DeliveryState current = state;
            while (current != null)
            {
                if (current.Run(queued))
                {
                    return;
                }
                current = Next();
                // Only the delivery that started the chain runs with queued false.
                queued = true;
            }
        }

        /// <summary>
        ///     The next delivery to run, or none, standing the chain down in the
        ///     same critical section.
        /// </summary>
        private DeliveryState Next()
        {
            lock (_chainGate)
            {
                if (_waiting.Count == 0)
                {
                    // The chain stands down under the same lock as the empty check. A racing
                    // Deliver either enqueues before this and is returned next, or sees _running
                    // false and starts its own chain.
                    _running = false;
                    return null;
                }
                return _waiting.Dequeue();
            }
        }

        private static void FreeError(IntPtr error)
        {
            if (error != IntPtr.Zero)
            {
                NativeMethods.ErrorDestroy(error);
            }
        }
    }
}
