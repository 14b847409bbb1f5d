using System;
using System.Threading.Tasks;

namespace Confluent.Kafka.Producer
{
    /// <summary>
    ///     The task-based form of <see cref="ICallback"/>: the producer counts the callback as finished only once
    ///     the returned task has ended.
    /// </summary>
    public interface IAsyncCallback
    {
        /// <summary>
        ///     Called once the outcome of a send is known.
        /// </summary>
        /// <param name="metadata">
        ///     The metadata of the record that was sent; on failure only its topic and partition are set.
        /// </param>
        /// <param name="exception">
        ///     The failure of the send, or <c>null</c> when the record was delivered.
        /// </param>
        /// <returns>
        ///     A task that ends when the callback has finished its work.
        /// </returns>
        Task OnCompletion(RecordMetadata metadata, Exception exception);
    }
}
