/*
 * Turns a native metrics view into a dictionary that maps each metric name to a metric holding a
 * boxed scalar, and destroys the view when done. The view is walked with an iterator. For each
 * entry, CopyOutName reads three strings and copies and destroys the tags map, and CopyOutValue
 * reads the value according to its kind and destroys it. Nested finally blocks destroy the
 * iterator and then the view, so the view is destroyed even if destroying the iterator throws.
 */
using System;
using System.Collections.Generic;
using Confluent.Kafka.Common;

namespace Confluent.Kafka.Internal.Interop
{
    /// <summary>
    ///     Copy-out for the metrics view: pairs of name and scalar value, copied out and destroyed in
    ///     full here.
    /// </summary>
    internal static class MetricsViewMarshal
    {
        /// <summary>
        /// These are the kind codes compared against MetricValueEnum. Any other code falls to the
        /// double branch.
        /// </summary>
        private const int MetricValueKindString = 1;
        private const int MetricValueKindInt64 = 2;
        private const int MetricValueKindInt32 = 3;

        internal static IReadOnlyDictionary<MetricName, IMetric> CopyOutAndDestroy(nint view)
        {
            // Starts at zero so the finally has a value to pass even when creating the iterator
            // fails.
            nint iterator = IntPtr.Zero;
            try
            {
                nint iteratorErr = IntPtr.Zero;
                iterator = NativeMethods.MetricsViewIterator(view, ref iteratorErr);
                KafkaException.ThrowIfFfiFailed(ref iteratorErr);

                var result = new Dictionary<MetricName, IMetric>();
                while (true)
                {
                    nint outErr = IntPtr.Zero;
                    sbyte hasNext = NativeMethods.IteratorHasNext(iterator, ref outErr);
                    KafkaException.ThrowIfFfiFailed(ref outErr);
                    // A zero flag ends the walk. Any nonzero value means another entry follows.
                    if (hasNext == 0) break;

                    nint entry = NativeMethods.IteratorNext(iterator, ref outErr);
                    KafkaException.ThrowIfFfiFailed(ref outErr);
                    nint name = NativeMethods.MapEntryKey(entry, ref outErr);
                    KafkaException.ThrowIfFfiFailed(ref outErr);
                    nint value = NativeMethods.MapEntryValue(entry, ref outErr);
                    KafkaException.ThrowIfFfiFailed(ref outErr);

                    // The name is copied once and used both as the dictionary key and inside the
                    // metric. A repeated name overwrites the earlier entry.
                    MetricName key = CopyOutName(name);
                    result[key] = new Common.Metrics.KafkaMetric(key, CopyOutValue(value));
                }

                return result;
            }
            finally
            {
                try
                {
                    nint iterErr = IntPtr.Zero;
                    NativeMethods.IteratorDestroy(iterator, ref iterErr);
                    KafkaException.ThrowIfFfiFailed(ref iterErr);
                }
                finally
                {
                    // Runs even when destroying the iterator threw. An error thrown here replaces
                    // any exception already in flight.
                    nint viewErr = IntPtr.Zero;
                    NativeMethods.MetricsViewDestroy(view, ref viewErr);
                    KafkaException.ThrowIfFfiFailed(ref viewErr);
                }
            }
        }

        /// <summary>
        /// All four calls share one error slot. Each native call runs as an argument before
        /// ReadString, and ReadString checks the slot first, so a failed call throws before the
        /// next field is read.
        /// </summary>
        internal static MetricName CopyOutName(nint name)
        {
            nint err = IntPtr.Zero;
            string metricName = ReadString(NativeMethods.MetricNameName(name, ref err), ref err);
            string group = ReadString(NativeMethods.MetricNameGroup(name, ref err), ref err);
            string description = ReadString(NativeMethods.MetricNameDescription(name, ref err), ref err);
            nint tags = NativeMethods.MetricNameTags(name, ref err);
            // Checks the tags call, which has no ReadString wrapper to check it.
            KafkaException.ThrowIfFfiFailed(ref err);
            return new MetricName(metricName, group, description, CopyOutTagsAndDestroy(tags));
        }

        /// <summary>
        /// Tag keys compare ordinally, null keys or values become empty strings, and a repeated key
        /// overwrites the earlier one. The map is destroyed in the finally whether or not copying
        /// succeeds.
        /// </summary>
        private static Dictionary<string, string> CopyOutTagsAndDestroy(nint tags)
        {
            try
            {
                nint err = IntPtr.Zero;
                int size = NativeMethods.MapSize(tags, ref err);
                KafkaException.ThrowIfFfiFailed(ref err);
                var result = new Dictionary<string, string>(size, System.StringComparer.Ordinal);
                for (int i = 0; i < size; i++)
                {
                    // The key is read and its call checked before the value is requested.
                    string key = ReadString(NativeMethods.MapKey(tags, i, ref err), ref err);
                    result[key] = ReadString(NativeMethods.MapValue(tags, i, ref err), ref err);
                }

                return result;
            }
            finally
            {
                nint err = IntPtr.Zero;
                NativeMethods.MapDestroy(tags, ref err);
                KafkaException.ThrowIfFfiFailed(ref err);
            }
        }

        // The metric value is boxed as a string, long, int or double.
        private static object CopyOutValue(nint kafkaMetric)
        {
            nint err = IntPtr.Zero;
            // Only the value handle obtained below is destroyed in this method. The metric handle
            // is used only to reach it.
            nint metric = NativeMethods.KafkaMetricAsMetric(kafkaMetric, ref err);
            KafkaException.ThrowIfFfiFailed(ref err);
            nint value = NativeMethods.MetricMetricValue(metric, ref err);
            KafkaException.ThrowIfFfiFailed(ref err);
            try
            {
                int kind = NativeMethods.MetricValueEnum(value, ref err);
                KafkaException.ThrowIfFfiFailed(ref err);
                switch (kind)
                {
                    case MetricValueKindString:
                        return ReadString(NativeMethods.MetricValueAsString(value, ref err), ref err);
                    case MetricValueKindInt64:
                        // Stored as object so the long is boxed once and returned as is.
                        object int64 = NativeMethods.MetricValueAsLong(value, ref err);
                        KafkaException.ThrowIfFfiFailed(ref err);
                        return int64;
                    case MetricValueKindInt32:
                        object int32 = NativeMethods.MetricValueAsInt(value, ref err);
                        KafkaException.ThrowIfFfiFailed(ref err);
                        return int32;
                    default:
                        object float64 = NativeMethods.MetricValueAsDouble(value, ref err);
                        KafkaException.ThrowIfFfiFailed(ref err);
                        return float64;
                }
            }
            finally
            {
                nint destroyErr = IntPtr.Zero;
                NativeMethods.MetricValueDestroy(value, ref destroyErr);
                KafkaException.ThrowIfFfiFailed(ref destroyErr);
            }
        }

        /// <summary>
        /// Throws if the call that produced value set the error slot. Otherwise it converts the
        /// string, turning null into an empty string.
        /// </summary>
        private static string ReadString(nint value, ref nint outErr)
        {
            KafkaException.ThrowIfFfiFailed(ref outErr);
            return Utf8Marshal.PtrToString(value) ?? string.Empty;
        }
    }
}
