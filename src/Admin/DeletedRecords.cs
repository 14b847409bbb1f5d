namespace Confluent.Kafka.Admin
{
    /// <summary>
    ///   The result of delete records operation.
    /// </summary>
    public sealed class DeletedRecords
    {
        /// <param name="lowWatermark">
        ///   The "low watermark" for the topic partition on which the deletion was executed.
        /// </param>
        public DeletedRecords(long lowWatermark)
        {
            // The value is not validated, so any long is accepted.
            _lowWatermark = lowWatermark;
        }

        /// <returns>
        ///   The "low watermark" for the topic partition on which the deletion was executed.
        /// </returns>
        public long LowWatermark()
        {
            return _lowWatermark;
        }

        /// <summary>
        /// Set once in the constructor and never changed.
        /// </summary>
        private readonly long _lowWatermark;
    }
}
