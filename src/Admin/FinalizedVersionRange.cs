namespace Confluent.Kafka.Admin
{
    /// <summary>
    /// The range of version levels of a feature finalized across the cluster.
    /// </summary>
    public sealed class FinalizedVersionRange
    {
        private readonly short _minVersionLevel;
        private readonly short _maxVersionLevel;

        /// <summary>
        /// Creates a range.
        /// </summary>
        public FinalizedVersionRange(short minVersionLevel, short maxVersionLevel)
        {
            _minVersionLevel = minVersionLevel;
            _maxVersionLevel = maxVersionLevel;
        }

        /// <summary>
        /// Returns the lowest finalized version level.
        /// </summary>
        public short MinVersionLevel() => _minVersionLevel;

        /// <summary>
        /// Returns the highest finalized version level.
        /// </summary>
        public short MaxVersionLevel() => _maxVersionLevel;
    }
}
