namespace Confluent.Kafka.Common.Metrics
{
    /// <summary>
    ///     A client metric: its name and the value it had when it was read.
    /// </summary>
    public sealed class KafkaMetric : IMetric
    {
        private readonly MetricName _metricName;
        private readonly object _value;

        public KafkaMetric(MetricName metricName, object value)
        {
            _metricName = metricName;
            _value = value;
        }

        public MetricName MetricName() => _metricName;

        /// <summary>
        ///     The value: a string, long, int or double.
        /// </summary>
        public object MetricValue() => _value;
    }
}
