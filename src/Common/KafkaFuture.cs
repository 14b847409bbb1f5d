using System;
using Confluent.Kafka.Internal;

namespace Confluent.Kafka.Common
{
    /// <summary>
    ///     A value-less operation future that is waited on by blocking: the blocking twin of
    ///     <see cref="AsyncKafkaFuture"/>.
    /// </summary>
    public abstract class KafkaFuture
    {
        /// <summary>
        ///     A function from the completed value of a future to the value of the next.
        /// </summary>
        public delegate TR BaseFunction<TA, TR>(TA value);

        /// <summary>
        ///     An action on the completed value of a future and its error.
        /// </summary>
        public delegate void BiConsumer<TA, TB>(TA value, TB error);

        /// <summary>
        /// private protected: only subclasses inside this assembly can exist.
        /// </summary>
        private protected KafkaFuture()
        {
        }

        /// <summary>
        ///     Returns a future that completes with the result of <c>function</c> once this one
        ///     completes.
        /// </summary>
        public abstract KafkaFuture<TR> ThenApply<TR>(Func<TR> function);

        /// <summary>
        ///     Runs <c>action</c> when the future completes, successfully or not.
        /// </summary>
        public abstract KafkaFuture WhenComplete(Action<Exception> action);

        /// <summary>
        ///     Requests a cancel of the underlying operation; returns whether the request took effect.
        /// </summary>
        public abstract bool Cancel(bool mayInterruptIfRunning);

        /// <summary>
        ///     Throws the error if the future has failed; returns at once otherwise.
        /// </summary>
        public abstract void GetNow();

        /// <summary>
        ///     Whether Cancel has been called on the future.
        /// </summary>
        public abstract bool IsCancelled();

        /// <summary>
        ///     Whether the operation has completed exceptionally, whether with an error or by a cancel.
        /// </summary>
        public abstract bool IsCompletedExceptionally();

        /// <summary>
        ///     Whether the operation has completed, successfully, with a failure, or by cancel.
        /// </summary>
        public abstract bool IsDone();

        /// <summary>
        ///     A text identifying the operation and its outcome.
        /// </summary>
        public abstract override string ToString();

        /// <summary>
        ///     Waits for completion and throws the error on failure; the blocking twin of
        ///     <c>AsyncKafkaFuture.Get</c>.
        /// </summary>
        public void Get() => ThenApply(() => true).Get();

        /// <summary>
        ///     As Get, bounded by <c>timeout</c>.
        /// </summary>
        public void Get(TimeSpan timeout) => ThenApply(() => true).Get(timeout);

        /// <summary>
        ///     As Get, bounded by <c>cancellationToken</c>.
        /// </summary>
        public void Get(CancellationToken cancellationToken) => ThenApply(() => true).Get(cancellationToken);

        /// <summary>
        ///     A future that completes when all the given futures complete, with the first failure
        ///     observed if any failed.
        /// </summary>
        public static KafkaFuture AllOf(params KafkaFuture[] futures)
        {
            if (futures == null)
            {
                throw new ArgumentNullException(nameof(futures));
            }

            IKafkaFutureImpl[] members = new IKafkaFutureImpl[futures.Length];
            for (int i = 0; i < futures.Length; i++)
            {
                members[i] = (IKafkaFutureImpl)futures[i] ?? throw new ArgumentNullException(nameof(futures), FutureState.ContainsNullMessage);
            }

            return FutureState.AllOf(new KafkaFutureImpl<object?>(true, null), members);
        }
    }
}
