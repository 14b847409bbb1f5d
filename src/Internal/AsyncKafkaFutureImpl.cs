/*
 * Implements both the caller-facing future and the engine interface on one object by forwarding
 * its operations to a single FutureState<T>, most of them with itself as an argument. Completion,
 * cancellation, waits and chaining all go through that state. Chaining creates a fresh
 * AsyncKafkaFutureImpl as the downstream future, registers it with the state, and returns it at
 * once. The public Get and GetNow methods use the state's wrapped paths, while the engine-facing
 * GetUnwrapped methods use its unwrapped paths.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Confluent.Kafka.Common;

namespace Confluent.Kafka.Internal
{
    /// <remarks>
    /// The asynchronous future, backed by one FutureState through which every completion, chained stage
    /// and wait goes.
    /// </remarks>
    internal sealed class AsyncKafkaFutureImpl<T> : AsyncKafkaFuture<T>, IKafkaFutureImpl<T>, IKafkaFutureImpl
    {
        /// <summary>
        /// Set only by the private constructor; every member reads it.
        /// </summary>
        private FutureState<T> _state;

        /// <summary>
        /// Defaults to a cancellable future with no value source. Chained stages are built through
        /// this constructor with mayCancel true.
        /// </summary>
        internal AsyncKafkaFutureImpl(bool mayCancel = true, IFutureValueSource<T> source = null)
            : this(mayCancel, source, send: false)
        {
        }

        /// <remarks>
        /// A future for a send, which cannot be cancelled.
        /// </remarks>
        internal static AsyncKafkaFutureImpl<T> ForSend()
        {
            // The only path that sets send to true, paired with mayCancel false; every other
            // instance comes through the public constructor with send false.
            return new AsyncKafkaFutureImpl<T>(mayCancel: false, source: null, send: true);
        }

        private AsyncKafkaFutureImpl(bool mayCancel, IFutureValueSource<T> source, bool send)
        {
            _state = new FutureState<T>(mayCancel, source, send);
        }

        public bool Complete(T value)
        {
            return _state.Complete(this, value);
        }

        public bool CompleteWithError(Exception error)
        {
            return _state.CompleteWithError(this, error);
        }

        public bool Propagate(Exception error)
        {
            return _state.Propagate(this, error);
        }

        public bool IsSettled => _state.IsSettled;

        public Exception Failure => _state.Failure;

        public override Task<T> ToCompletionStage()
        {
            return _state.GetAsync(this);
        }

        public override AsyncKafkaFuture<TR> ThenApply<TR>(Common.KafkaFuture.BaseFunction<T, TR> function)
        {
            if (function == null)
            {
                throw new ArgumentNullException(nameof(function));
            }

            // Null is rejected here, before ThenApplyFunc creates and registers a downstream
            // future, so a bad argument leaves no stage behind.
            return ThenApplyFunc(function.Invoke);
        }

        public override AsyncKafkaFuture<TR> ThenApply<TR>(Func<TR> function)
        {
            if (function == null)
            {
                throw new ArgumentNullException(nameof(function));
            }

            // Adapts the parameterless function to Func<T, TR> by ignoring the upstream value.
            return ThenApplyFunc(_ => function());
        }

        public override AsyncKafkaFuture<T> WhenComplete(Common.KafkaFuture.BiConsumer<T, Exception> action)
        {
            if (action == null)
            {
                throw new ArgumentNullException(nameof(action));
            }

            return WhenCompleteAction(action.Invoke);
        }

        public override AsyncKafkaFuture WhenComplete(Action<Exception> action)
        {
            if (action == null)
            {
                throw new ArgumentNullException(nameof(action));
            }

            // Drops the value and passes only the error. The returned object is the
            // AsyncKafkaFutureImpl<T> from WhenCompleteAction, seen as AsyncKafkaFuture.
            return WhenCompleteAction((_, error) => action(error));
        }

        public override bool Cancel(bool mayInterruptIfRunning)
        {
            return _state.Cancel(this, mayInterruptIfRunning);
        }

        public override Task<T> Get()
        {
            return _state.GetWrappedAsync(this);
        }

        public override Task<T> Get(TimeSpan timeout)
        {
            return _state.GetWrappedAsync(this, timeout);
        }

        public override Task<T> Get(CancellationToken cancellationToken)
        {
            return _state.GetWrappedAsync(this, cancellationToken);
        }

        public override T GetNow(T valueIfAbsent)
        {
            return _state.GetNowWrapped(this, valueIfAbsent);
        }

        public override void GetNow()
        {
            // Passes default(T) as the fallback and discards the value returned.
            _state.GetNowWrapped(this, default(T));
        }

        public override bool IsCancelled()
        {
            return _state.IsCancelled(this);
        }

        public override bool IsCompletedExceptionally()
        {
            return _state.IsCompletedExceptionally(this);
        }

        public override bool IsDone()
        {
            // Unlike IsCancelled and IsCompletedExceptionally, the state answers this without
            // being given the future.
            return _state.IsDone;
        }

        public T GetUnwrapped()
        {
            return _state.GetUnwrapped(this);
        }

        public T GetUnwrapped(TimeSpan timeout)
        {
            return _state.GetUnwrapped(this, timeout);
        }

        public T GetUnwrapped(CancellationToken cancellationToken)
        {
            return _state.GetUnwrapped(this, cancellationToken);
        }

        public T GetNowUnwrapped(T valueIfAbsent)
        {
            return _state.GetNowUnwrapped(this, valueIfAbsent);
        }

        internal AsyncKafkaFutureImpl<TResult> ThenApplyFunc<TResult>(Func<T, TResult> function)
        {
            // The downstream future is created with mayCancel true even when this one is a send
            // future.
            var result = new AsyncKafkaFutureImpl<TResult>(mayCancel: true);
            _state.ThenApply(this, result, function);
            return result;
        }

        IKafkaFutureImpl<TResult> IKafkaFutureImpl<T>.ThenApplyFunc<TResult>(Func<T, TResult> function)
        {
            // Engine-interface callers get the same concrete stage as internal ones.
            return ThenApplyFunc(function);
        }

        internal AsyncKafkaFutureImpl<T> WhenCompleteAction(Action<T, Exception> action)
        {
            var result = new AsyncKafkaFutureImpl<T>(mayCancel: true);
            // Follows the same pattern as ThenApplyFunc, except that the result keeps type T. It
            // is created cancellable before the action is registered with the state.
            _state.WhenComplete(this, result, action);
            return result;
        }

        public void AddListener(Action<IKafkaFutureImpl> listener)
        {
            _state.AddListener(this, listener);
        }

        public override string ToString()
        {
            return _state.ToString(this);
        }
    }
}
