using System;

namespace Confluent.Kafka.Producer
{
    /// <summary>
    ///     A callback that runs when a sent record has been acknowledged by the server, or has failed.
    /// </summary>
    public interface ICallback
    {
        /// <summary>
        ///     Called once the outcome of a send is known. It runs on the producer's completion thread.
        /// </summary>
        /// <param name="metadata">
        ///     The metadata of the record that was sent; on failure only its topic and partition are set.
        /// </param>
        /// <param name="exception">
        ///     The failure of the send, or <c>null</c> when the record was delivered.
        /// </param>
        void OnCompletion(RecordMetadata metadata, Exception exception);
    }
}
