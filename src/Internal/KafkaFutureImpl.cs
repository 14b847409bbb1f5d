/*
 * A future whose every operation forwards to a single FutureState<T>, passing the future itself so
 * the state acts on and reports the right instance. Complete, CompleteWithError, Propagate and
 * Cancel settle that state, while the Get and GetNow variants read it, either wrapped or
 * unwrapped. Chaining builds a fresh destination future, hands it to the state with the callback,
 * and returns it at once, whether or not this future has settled.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using Confluent.Kafka.Common;
#pragma warning disable CA1031
#pragma warning disable CA1068

namespace Confluent.Kafka.Internal
{
    internal sealed class KafkaFutureImpl<T> : KafkaFuture<T>, IKafkaFutureImpl<T>
    {
        /// <summary>
        /// The only field; every member below delegates to it with this as the owner.
        /// </summary>
        private FutureState<T> _state;

        internal KafkaFutureImpl(bool mayCancel = true, IFutureValueSource<T> source = null)
            : this(mayCancel, source, false)
        {
        }

        /// <summary>
        /// The send flag is reachable only through ForSend, which also turns cancellation off and
        /// passes no value source.
        /// </summary>
        private KafkaFutureImpl(bool mayCancel, IFutureValueSource<T> source, bool send)
        {
            _state = new FutureState<T>(mayCancel, source, send);
        }

        public bool IsSettled => _state.IsSettled;

        public Exception Failure => _state.Failure;

        public bool Complete(T value) => _state.Complete(this, value);

        public bool CompleteWithError(Exception error) => _state.CompleteWithError(this, error);

        public bool Propagate(Exception error) => _state.Propagate(this, error);

        /// <summary>
        /// A future for a send, which cannot be cancelled.
        /// </summary>
        internal static KafkaFutureImpl<T> ForSend() => new KafkaFutureImpl<T>(false, null, true);

        public override KafkaFuture<TR> ThenApply<TR>(KafkaFuture.BaseFunction<T, TR> function)
        {
            if (function == null) throw new ArgumentNullException(nameof(function));
            return ThenApplyFunc(function.Invoke);
        }

        public override KafkaFuture<TR> ThenApply<TR>(Func<TR> function)
        {
            if (function == null) throw new ArgumentNullException(nameof(function));
            // The source value is ignored, adapting the zero-argument function so both overloads
            // share ThenApplyFunc.
            return ThenApplyFunc(_ => function());
        }

        public override KafkaFuture<T> WhenComplete(KafkaFuture.BiConsumer<T, Exception> action)
        {
            if (action == null) throw new ArgumentNullException(nameof(action));
            return WhenCompleteAction(action.Invoke);
        }

        public override KafkaFuture WhenComplete(Action<Exception> action)
        {
            if (action == null) throw new ArgumentNullException(nameof(action));
            // The value is dropped so the error-only callback fits the two-argument
            // WhenCompleteAction.
            return WhenCompleteAction((_, error) => action(error));
        }

        public override bool Cancel(bool mayInterruptIfRunning) => _state.Cancel(this, mayInterruptIfRunning);

        public override T Get() => _state.GetWrapped(this);

        public override T Get(TimeSpan timeout) => _state.GetWrapped(this, timeout);

        public override T Get(CancellationToken cancellationToken) => _state.GetWrapped(this, cancellationToken);

        public override T GetNow(T valueIfAbsent) => _state.GetNowWrapped(this, valueIfAbsent);

        /// <summary>
        /// Passes default(T) as the fallback and discards whatever comes back.
        /// </summary>
        public override void GetNow() => _state.GetNowWrapped(this, default);

        public override bool IsCancelled() => _state.IsCancelled(this);

        public override bool IsCompletedExceptionally() => _state.IsCompletedExceptionally(this);

        public override bool IsDone() => _state.IsDone;

        public T GetUnwrapped() => _state.GetUnwrapped(this);

        public T GetUnwrapped(TimeSpan timeout) => _state.GetUnwrapped(this, timeout);

        public T GetUnwrapped(CancellationToken cancellationToken) => _state.GetUnwrapped(this, cancellationToken);

        public T GetNowUnwrapped(T valueIfAbsent) => _state.GetNowUnwrapped(this, valueIfAbsent);

        internal KafkaFutureImpl<TResult> ThenApplyFunc<TResult>(Func<T, TResult> function)
        {
            // The destination uses the constructor defaults, so it can be cancelled and has no
            // value source, even when this future is a send future.
            var dest = new KafkaFutureImpl<TResult>();
            _state.ThenApply(this, dest, function);
            return dest;
        }

        internal KafkaFutureImpl<T> WhenCompleteAction(Action<T, Exception> action)
        {
            var dest = new KafkaFutureImpl<T>();
            _state.WhenComplete(this, dest, action);
            return dest;
        }

        /// <summary>
        /// The explicit implementation returns the interface type while reusing the concrete
        /// ThenApplyFunc.
        /// </summary>
        IKafkaFutureImpl<TResult> IKafkaFutureImpl<T>.ThenApplyFunc<TResult>(Func<T, TResult> function) => ThenApplyFunc(function);

        public void AddListener(Action<IKafkaFutureImpl> listener) => _state.AddListener(this, listener);

        public override string ToString() => _state.ToString(this);
    }
}
