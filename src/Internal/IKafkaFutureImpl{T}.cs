using System;

namespace Confluent.Kafka.Internal
{
    /// <summary>
    /// The completion side of a future with a value, shared by the sync and the async futures.
    /// </summary>
    internal interface IKafkaFutureImpl<T> : IKafkaFutureImpl
    {
        /// <summary>
        /// Whether the future has settled, with a value, an error or a cancel.
        /// </summary>
        bool IsSettled { get; }

        /// <summary>
        /// Settles the future with <paramref name="value"/>; false when it had already settled.
        /// </summary>
        bool Complete(T value);

        /// <summary>
        /// Settles the future with <paramref name="error"/>; false when it had already settled.
        /// </summary>
        bool CompleteWithError(Exception error);

        /// <summary>
        /// Settles the future with an error passed on from the future it depends on.
        /// </summary>
        bool Propagate(Exception error);

        /// <summary>
        /// The value, or <paramref name="valueIfAbsent"/> while pending; an error settlement
        /// throws the error itself, not wrapped.
        /// </summary>
        T GetNowUnwrapped(T valueIfAbsent);

        /// <summary>
        /// Whether the future was cancelled.
        /// </summary>
        bool IsCancelled();

        /// <summary>
        /// A future of the same flavour that completes with <paramref name="function"/> applied to
        /// this future's value.
        /// </summary>
        IKafkaFutureImpl<TResult> ThenApplyFunc<TResult>(Func<T, TResult> function);
    }
}
