using System;

namespace Confluent.Kafka.Internal
{
    /// <summary>
    /// The value-independent side of a future implementation, which AllOf and the result
    /// gatherers wait on.
    /// </summary>
    internal interface IKafkaFutureImpl
    {
        /// <summary>
        /// The error the future settled with, or null while it is pending or after a success.
        /// </summary>
        Exception? Failure { get; }

        /// <summary>
        /// Calls <paramref name="listener"/> once the future settles; at once when it already has.
        /// </summary>
        void AddListener(Action<IKafkaFutureImpl> listener);
    }
}
