using Confluent.Kafka.Internal;
using Confluent.Kafka.Internal.Interop;

namespace Confluent.Kafka.Admin
{
    /// <summary>
    ///   The options for a CreateTopics request.
    /// </summary>
    public sealed class CreateTopicsOptions
    {
        /// <summary>
        /// Null by default, which the setter documents as no timeout.
        /// </summary>
        private int? _timeoutMs;
        /// <summary>
        /// Off by default, so the request creates topics unless ValidateOnly(true) is called.
        /// </summary>
        private bool _validateOnly = false;

        /// <summary>
        ///   Gets the request timeout, in milliseconds.
        /// </summary>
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
        public CreateTopicsOptions TimeoutMs(int? timeoutMs)
        {
            _timeoutMs = timeoutMs;
            // The field is stored before Setters is told. Each setter reports under its own name.
            Setters.Ran("TimeoutMs");
            return this;
        }

        /// <summary>
        ///   Returns true if the request should be validated without creating a new topic.
        /// </summary>
        public bool ShouldValidateOnly()
        {
            return _validateOnly;
        }

        /// <summary>
        ///   Sets the broker to only validate the request, without creating a topic.
        /// </summary>
        /// <param name="validateOnly">
        ///   If true, the request should only be validated and no topic should be created.
        /// </param>
        /// <returns>
        ///   This instance (for method chaining).
        /// </returns>
        public CreateTopicsOptions ValidateOnly(bool validateOnly)
        {
            _validateOnly = validateOnly;
            Setters.Ran("ValidateOnly");
            return this;
        }

        /// <summary>
        ///   Returns true if the request should be retried when a topic is throttled.
        /// </summary>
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
        public CreateTopicsOptions RetryOnQuotaViolation(bool retryOnQuotaViolation)
        {
            _retryOnQuotaViolation = retryOnQuotaViolation;
            Setters.Ran("RetryOnQuotaViolation");
            return this;
        }

        /// <summary>
        /// Defaults to true, unlike validate-only, so throttled requests are retried unless this is
        /// turned off.
        /// </summary>
        private bool _retryOnQuotaViolation = true;

        /// <summary>
        /// Get-only and created with the options, so it lasts as long as this instance and is never
        /// replaced.
        /// </summary>
        internal OptionSetters Setters { get; } = new OptionSetters();
    }
}
