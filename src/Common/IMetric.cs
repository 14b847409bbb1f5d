namespace Confluent.Kafka.Common
{
    /// <summary>
    ///     A client metric.
    /// </summary>
    public interface IMetric
    {
        /// <summary>
        ///     Returns Metric's MetricName.
        /// </summary>
        public MetricName MetricName();

        /// <summary>
        ///     Returns Metric's value instance.
        /// </summary>
        public object MetricValue();
    }
}
