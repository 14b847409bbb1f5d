/*
 * Exception type for a metric that exceeded its quota bound. The public constructor builds the
 * message from the metric name and both numbers and keeps all three values for Metric, Value and
 * Bound.
 */
using System;
using Confluent.Kafka.Internal;

namespace Confluent.Kafka.Common.Metrics
{
    /// <summary>
    ///     A metric went past its quota bound.
    /// </summary>
    public class QuotaViolationException : KafkaException
    {
        private readonly KafkaMetric _metric;
        private readonly double _value;
        private readonly double _bound;

        /// <summary>
        ///     The message names the metric, its value and the bound.
        /// </summary>
        public QuotaViolationException(KafkaMetric metric, double value, double bound)
            : this(default(CoreError), "'" + metric.MetricName() + "' violated quota. Actual: " + JavaText.DoubleToString(value)
                + ", Threshold: " + JavaText.DoubleToString(bound), null, metric, value, bound)
        {
        }

        /// <summary>
        /// Shared by the public constructor, which supplies default(CoreError) and no inner
        /// exception; this constructor stores the three values without checking them and uses the
        /// message exactly as given.
        /// </summary>
        internal QuotaViolationException(CoreError error, string message, Exception innerException, KafkaMetric metric, double value, double bound)
            : base(error, message, innerException)
        {
            _metric = metric;
            _value = value;
            _bound = bound;
        }

        public KafkaMetric Metric() => _metric;

        public double Value() => _value;

        public double Bound() => _bound;

        /// <summary>
        /// Fixed value that does not depend on the metric or the numbers.
        /// </summary>
        internal override int FfiId => -26;
    }
}
