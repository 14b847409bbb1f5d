using Confluent.Kafka.Internal;

namespace Confluent.Kafka.Admin
{
    /// <summary>
    ///   The options for a DeleteTopics request.
    /// </summary>
    public sealed class DeleteTopicsOptions
    {
        /// <summary>
        /// Null by default, which the setter documents as no timeout.
        /// </summary>
        private int? _timeoutMs;

        /// <summary>
        ///   Gets the request timeout, in milliseconds.
        /// </summary>
        /// <returns>
        ///   The request timeout.
        /// </returns>
        public int? TimeoutMs()
        {
            return _timeoutMs;
        }

        /// <summary>
        ///   Sets the request timeout to <paramref name="timeoutMs"/> milliseconds.
        /// </summary>
        /// <param name="timeoutMs">
        ///   The timeout to use in milliseconds, or null for no timeout.
        /// </param>
        /// <returns>
        ///   This instance (for method chaining).
        /// </returns>
        public DeleteTopicsOptions TimeoutMs(int? timeoutMs)
        {
            _timeoutMs = timeoutMs;
            // The field is stored before Setters is told.
            Setters.Ran("TimeoutMs");
            return this;
        }

        /// <summary>
        /// Defaults to true, so throttled deletes are retried unless this is turned off.
        /// </summary>
        private bool _retryOnQuotaViolation = true;

        /// <summary>
        ///   Returns true if the request should be retried when a topic is throttled.
        /// </summary>
        /// <returns>
        ///   Returns true if the request should be retried when a topic is throttled.
        /// </returns>
        public bool ShouldRetryOnQuotaViolation()
        {
            return _retryOnQuotaViolation;
        }

        /// <summary>
        ///   Sets the client to retry the call if it's throttled by a quota.
        /// </summary>
        /// <param name="retryOnQuotaViolation">
        ///   If true, the client should retry the request when throttled.
        /// </param>
        /// <returns>
        ///   This instance (for method chaining).
        /// </returns>
        public DeleteTopicsOptions RetryOnQuotaViolation(bool retryOnQuotaViolation)
        {
            _retryOnQuotaViolation = retryOnQuotaViolation;
            // The field is stored before Setters is told.
            Setters.Ran("RetryOnQuotaViolation");
            return this;
        }

        /// <summary>
        /// Get-only and created once per options instance.
        /// </summary>
        internal OptionSetters Setters { get; } = new OptionSetters();
    }
}
