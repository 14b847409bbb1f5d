namespace Confluent.Kafka.Admin
{
    /// <summary>
    /// A change to a cluster feature's finalized maximum version level, with how a lower level is
    /// treated.
    /// </summary>
    public sealed class FeatureUpdate
    {
        private readonly short _maxVersionLevel;
        private readonly UpgradeType _upgradeType;

        /// <summary>
        /// Creates an update.
        /// </summary>
        /// <param name="maxVersionLevel">The new maximum version level; 0 removes the finalized feature.</param>
        /// <param name="upgradeType">Whether this is an upgrade, a safe downgrade or an unsafe downgrade.</param>
        public FeatureUpdate(short maxVersionLevel, UpgradeType upgradeType)
        {
            _maxVersionLevel = maxVersionLevel;
            _upgradeType = upgradeType;
        }

        /// <summary>
        /// Returns the new maximum version level.
        /// </summary>
        public short MaxVersionLevel() => _maxVersionLevel;

        /// <summary>
        /// Returns the upgrade type.
        /// </summary>
        public UpgradeType UpgradeType() => _upgradeType;
    }
}
