using Confluent.Kafka.Common;
using Confluent.Kafka.Internal;
using Confluent.Kafka.Internal.Interop;

namespace Confluent.Kafka.Admin
{
    /// <summary>
    /// The result of a DescribeFeatures request: one future for the feature metadata.
    /// </summary>
    public sealed class DescribeFeaturesResult
    {
        private readonly IKafkaFutureImpl<FeatureMetadata> _featureMetadata;
        private readonly SafeAdminResultHandle _native;

        private DescribeFeaturesResult(IKafkaFutureImpl<FeatureMetadata> featureMetadata, SafeAdminResultHandle native)
        {
            _featureMetadata = featureMetadata;
            _native = native;
        }

        /// <summary>
        /// Returns a future which yields the finalized and supported features.
        /// </summary>
        public KafkaFuture<FeatureMetadata> FeatureMetadata() => SyncAdminFutures.Of(_featureMetadata);

        internal static DescribeFeaturesResult OfClient((IKafkaFutureImpl<FeatureMetadata> featureMetadata, SafeAdminResultHandle native) native)
        {
            return new DescribeFeaturesResult(native.featureMetadata, native.native);
        }
    }
}
