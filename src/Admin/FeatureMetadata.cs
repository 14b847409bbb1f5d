using System.Collections.Generic;

namespace Confluent.Kafka.Admin
{
    /// <summary>
    /// The cluster's features: the finalized version ranges with their epoch, and the version
    /// ranges the broker supports.
    /// </summary>
    public sealed class FeatureMetadata
    {
        private readonly IReadOnlyDictionary<string, FinalizedVersionRange> _finalizedFeatures;
        private readonly long? _finalizedFeaturesEpoch;
        private readonly IReadOnlyDictionary<string, SupportedVersionRange> _supportedFeatures;

        /// <summary>
        /// Creates feature metadata.
        /// </summary>
        /// <param name="finalizedFeatures">Feature name to finalized version range.</param>
        /// <param name="finalizedFeaturesEpoch">The epoch of the finalized features, or null when not reported.</param>
        /// <param name="supportedFeatures">Feature name to supported version range.</param>
        public FeatureMetadata(IReadOnlyDictionary<string, FinalizedVersionRange> finalizedFeatures, long? finalizedFeaturesEpoch,
            IReadOnlyDictionary<string, SupportedVersionRange> supportedFeatures)
        {
            _finalizedFeatures = finalizedFeatures;
            _finalizedFeaturesEpoch = finalizedFeaturesEpoch;
            _supportedFeatures = supportedFeatures;
        }

        /// <summary>
        /// Returns the finalized version ranges, by feature name.
        /// </summary>
        public IReadOnlyDictionary<string, FinalizedVersionRange> FinalizedFeatures() => _finalizedFeatures;

        /// <summary>
        /// Returns the epoch of the finalized features, or null when not reported.
        /// </summary>
        public long? FinalizedFeaturesEpoch() => _finalizedFeaturesEpoch;

        /// <summary>
        /// Returns the supported version ranges, by feature name.
        /// </summary>
        public IReadOnlyDictionary<string, SupportedVersionRange> SupportedFeatures() => _supportedFeatures;
    }
}
