using Confluent.Kafka.Common;
using Confluent.Kafka.Internal;
using Confluent.Kafka.Internal.Interop;

namespace Confluent.Kafka.Admin
{
    /// <summary>
    /// The async result of a DescribeFeatures request: one future for the feature metadata.
    /// </summary>
    public sealed class AsyncDescribeFeaturesResult
    {
        private readonly IKafkaFutureImpl<FeatureMetadata> _featureMetadata;
        private readonly SafeAdminResultHandle _native;

        private AsyncDescribeFeaturesResult(IKafkaFutureImpl<FeatureMetadata> featureMetadata, SafeAdminResultHandle native)
        {
            _featureMetadata = featureMetadata;
            _native = native;
        }

        /// <summary>
        /// Returns a future which yields the finalized and supported features.
        /// </summary>
        public AsyncKafkaFuture<FeatureMetadata> FeatureMetadata() => AsyncAdminFutures.Of(_featureMetadata);

        internal static AsyncDescribeFeaturesResult OfClient((IKafkaFutureImpl<FeatureMetadata> featureMetadata, SafeAdminResultHandle native) native)
        {
            return new AsyncDescribeFeaturesResult(native.featureMetadata, native.native);
        }
    }
}
