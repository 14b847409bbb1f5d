namespace Confluent.Kafka.Admin
{
    /// <summary>
    ///   The options for a DeleteConsumerGroups request.
    /// </summary>
    public sealed class DeleteConsumerGroupsOptions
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
        public DeleteConsumerGroupsOptions TimeoutMs(int? timeoutMs)
        {
            _timeoutMs = timeoutMs;
            // The field is stored before Setters is told.
            Setters.Ran("TimeoutMs");
            return this;
        }

        /// <summary>
        /// Get-only and created once per options instance.
        /// </summary>
        internal Internal.OptionSetters Setters { get; } = new Internal.OptionSetters();
    }
}
