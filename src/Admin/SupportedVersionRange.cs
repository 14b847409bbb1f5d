namespace Confluent.Kafka.Admin
{
    /// <summary>
    /// The range of versions of a feature a broker supports.
    /// </summary>
    public sealed class SupportedVersionRange
    {
        private readonly short _minVersion;
        private readonly short _maxVersion;

        /// <summary>
        /// Creates a range.
        /// </summary>
        public SupportedVersionRange(short minVersion, short maxVersion)
        {
            _minVersion = minVersion;
            _maxVersion = maxVersion;
        }

        /// <summary>
        /// Returns the lowest supported version.
        /// </summary>
        public short MinVersion() => _minVersion;

        /// <summary>
        /// Returns the highest supported version.
        /// </summary>
        public short MaxVersion() => _maxVersion;
    }
}
