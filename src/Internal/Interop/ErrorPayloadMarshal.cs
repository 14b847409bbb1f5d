/*
 * Builds typed Kafka exceptions from a native error handle, filling each exception's payload from
 * the matching native view. Each Read method has two overloads. The short one uses
 * NativeViews.Instance, and the longer one takes an IViewSource, so the view lookup can be
 * replaced. A zero view, which NativeViews also returns for a zero error, leaves a default
 * payload: empty or null collections, null strings and zero numbers. Field reads go through Call,
 * which throws when the native out-error is set. Lists and maps are copied by the AndDestroy
 * helpers, and the divergent-offsets map is destroyed explicitly. Every exception built here is
 * given default(CoreError).
 */
using System;
using System.Collections.Generic;
using Confluent.Kafka.Common;
using Confluent.Kafka.Common.Errors;
using Confluent.Kafka.Common.Metrics;
using Confluent.Kafka.Common.Requests;
using Confluent.Kafka.Consumer;

namespace Confluent.Kafka.Internal.Interop
{
    /// <summary>
    ///     Copies the variable exception payloads out of native error objects into
    ///     the managed exception types. Each accessor is answered from the matching
    ///     payload view: an absent view leaves the exception's default payload.
    /// </summary>
    internal static class ErrorPayloadMarshal
    {
        /// <summary>
        /// One member for each payload kind. NativeViews.Get maps each member to its own native
        /// view accessor.
        /// </summary>
        internal enum View
        {
            TopicAuthorization,
            GroupAuthorization,
            InvalidTopic,
            ResourceNotFound,
            DuplicateResource,
            RecordTooLarge,
            ThrottlingQuotaExceeded,
            QuotaViolation,
            ConsumerOffsetOutOfRange,
            ConsumerLogTruncation,
            ConsumerNoOffsetForPartition,
        }

        /// <summary>
        ///     Supplies the payload views of an error.
        /// </summary>
        internal interface IViewSource
        {
            /// <summary>
            /// Returns the payload view of error for the given kind, or zero when there is none. A
            /// zero result makes the Read methods fall back to their default payloads.
            /// </summary>
            IntPtr Get(IntPtr error, View view);
        }

        /// <summary>
        ///     The production <see cref="IViewSource"/>: asks the native side.
        ///     A null error yields a null view.
        /// </summary>
        internal sealed class NativeViews : IViewSource
        {
            /// <summary>
            /// The single instance used by the short overloads. The private constructor prevents
            /// other instances.
            /// </summary>
            internal static readonly NativeViews Instance = new NativeViews();

            private NativeViews()
            {
            }

            public IntPtr Get(IntPtr error, View view)
            {
                // A zero error returns zero without calling native code, so every Read method
                // still builds its exception with a default payload.
                if (error == IntPtr.Zero)
                {
                    return IntPtr.Zero;
                }

                IntPtr outErr = IntPtr.Zero;

                // A View value outside the enum throws ArgumentOutOfRangeException before any
                // native call is made.
                IntPtr result = view switch
                {
                    View.TopicAuthorization => NativeMethods.ErrorTopicAuthorizationView(error, ref outErr),
                    View.GroupAuthorization => NativeMethods.ErrorGroupAuthorizationView(error, ref outErr),
                    View.InvalidTopic => NativeMethods.ErrorInvalidTopicView(error, ref outErr),
                    View.ResourceNotFound => NativeMethods.ErrorResourceNotFoundView(error, ref outErr),
                    View.DuplicateResource => NativeMethods.ErrorDuplicateResourceView(error, ref outErr),
                    View.RecordTooLarge => NativeMethods.ErrorRecordTooLargeView(error, ref outErr),
                    View.ThrottlingQuotaExceeded => NativeMethods.ErrorThrottlingQuotaExceededView(error, ref outErr),
                    View.QuotaViolation => NativeMethods.ErrorQuotaViolationView(error, ref outErr),
                    View.ConsumerOffsetOutOfRange => NativeMethods.ErrorConsumerOffsetOutOfRangeView(error, ref outErr),
                    View.ConsumerLogTruncation => NativeMethods.ErrorConsumerLogTruncationView(error, ref outErr),
                    View.ConsumerNoOffsetForPartition => NativeMethods.ErrorConsumerNoOffsetForPartitionView(error, ref outErr),
                    _ => throw new ArgumentOutOfRangeException(nameof(view)),
                };

                // The native failure is checked after the switch, so a failed view lookup throws
                // instead of returning a partial view.
                KafkaException.ThrowIfFfiFailed(ref outErr);
                return result;
            }
        }

        /// <summary>
        /// The shape of the per-view field getters passed to Call: they take a view and report
        /// failure through the out-pointer.
        /// </summary>
        private delegate IntPtr Accessor(IntPtr self, ref IntPtr outErr);

        /// <summary>
        /// The short overload, used with the native views; the overloads below follow the same
        /// pattern.
        /// </summary>
        internal static Exception ReadTopicAuthorizationException(string message, Exception innerException, IntPtr error) =>
            ReadTopicAuthorizationException(message, innerException, error, NativeViews.Instance);

        internal static Exception ReadTopicAuthorizationException(string message, Exception innerException, IntPtr error, IViewSource views)
        {
            IntPtr view = views.Get(error, View.TopicAuthorization);
            // Both a zero view and a zero list from the accessor give an empty collection, through
            // StringsAndDestroy.
            IReadOnlyCollection<string> unauthorizedTopics = view == IntPtr.Zero
                ? Array.Empty<string>()
                : StringsAndDestroy(Call(NativeMethods.TopicAuthorizationErrorUnauthorizedTopics, view));

            return new TopicAuthorizationException(default(CoreError), message, innerException, unauthorizedTopics);
        }

        internal static Exception ReadGroupAuthorizationException(string message, Exception innerException, IntPtr error) =>
            ReadGroupAuthorizationException(message, innerException, error, NativeViews.Instance);

        internal static Exception ReadGroupAuthorizationException(string message, Exception innerException, IntPtr error, IViewSource views)
        {
            IntPtr view = views.Get(error, View.GroupAuthorization);

            // A zero view leaves groupId null rather than an empty string.
            string groupId = view == IntPtr.Zero
                ? null
                : Utf8Marshal.PtrToString(Call(NativeMethods.GroupAuthorizationErrorGroupId, view));

            return new GroupAuthorizationException(default(CoreError), message, innerException, groupId);
        }

        internal static Exception ReadInvalidTopicException(string message, Exception innerException, IntPtr error) =>
            ReadInvalidTopicException(message, innerException, error, NativeViews.Instance);

        internal static Exception ReadInvalidTopicException(string message, Exception innerException, IntPtr error, IViewSource views)
        {
            IntPtr view = views.Get(error, View.InvalidTopic);
            IReadOnlyCollection<string> invalidTopics = view == IntPtr.Zero
                ? Array.Empty<string>()
                : StringsAndDestroy(Call(NativeMethods.InvalidTopicErrorInvalidTopics, view));

            return new InvalidTopicException(default(CoreError), message, innerException, invalidTopics);
        }

        internal static Exception ReadResourceNotFoundException(string message, Exception innerException, IntPtr error) =>
            ReadResourceNotFoundException(message, innerException, error, NativeViews.Instance);

        internal static Exception ReadResourceNotFoundException(string message, Exception innerException, IntPtr error, IViewSource views)
        {
            IntPtr view = views.Get(error, View.ResourceNotFound);

            // A zero view leaves the resource null.
            string resource = view == IntPtr.Zero
                ? null
                : Utf8Marshal.PtrToString(Call(NativeMethods.ResourceNotFoundErrorResource, view));

            return new ResourceNotFoundException(default(CoreError), message, innerException, resource);
        }

        internal static Exception ReadDuplicateResourceException(string message, Exception innerException, IntPtr error) =>
            ReadDuplicateResourceException(message, innerException, error, NativeViews.Instance);

        internal static Exception ReadDuplicateResourceException(string message, Exception innerException, IntPtr error, IViewSource views)
        {
            IntPtr view = views.Get(error, View.DuplicateResource);

            // Same rule as the not-found case: a zero view leaves the resource null.
            string resource = view == IntPtr.Zero
                ? null
                : Utf8Marshal.PtrToString(Call(NativeMethods.DuplicateResourceErrorResource, view));

            return new DuplicateResourceException(default(CoreError), message, innerException, resource);
        }

        internal static Exception ReadRecordTooLargeException(string message, Exception innerException, IntPtr error) =>
            ReadRecordTooLargeException(message, innerException, error, NativeViews.Instance);

        internal static Exception ReadRecordTooLargeException(string message, Exception innerException, IntPtr error, IViewSource views)
        {
            IntPtr view = views.Get(error, View.RecordTooLarge);

            // Unlike the other collection payloads, a zero view or a zero map leaves partitions
            // null here, not empty.
            IReadOnlyDictionary<TopicPartition, long> partitions = null;
            if (view != IntPtr.Zero)
            {
                IntPtr map = Call(NativeMethods.RecordTooLargeErrorRecordTooLargePartitions, view);
                partitions = map == IntPtr.Zero ? null : LongOffsetMapMarshal.CopyOutAndDestroy(map);
            }

            return new RecordTooLargeException(default(CoreError), message, innerException, partitions);
        }

        internal static Exception ReadThrottlingQuotaExceededException(string message, Exception innerException, IntPtr error) =>
            ReadThrottlingQuotaExceededException(message, innerException, error, NativeViews.Instance);

        internal static Exception ReadThrottlingQuotaExceededException(string message, Exception innerException, IntPtr error, IViewSource views)
        {
            IntPtr view = views.Get(error, View.ThrottlingQuotaExceeded);

            // Defaults to 0 ms when there is no view; otherwise the value is read directly without
            // going through Call.
            int throttleTimeMs = 0;
            if (view != IntPtr.Zero)
            {
                IntPtr outErr = IntPtr.Zero;
                throttleTimeMs = NativeMethods.ThrottlingQuotaExceededErrorThrottleTimeMs(view, ref outErr);
                KafkaException.ThrowIfFfiFailed(ref outErr);
            }

            return new ThrottlingQuotaExceededException(default(CoreError), message, innerException, throttleTimeMs);
        }

        internal static Exception ReadQuotaViolationException(string message, Exception innerException, IntPtr error) =>
            ReadQuotaViolationException(message, innerException, error, NativeViews.Instance);

        internal static Exception ReadQuotaViolationException(string message, Exception innerException, IntPtr error, IViewSource views)
        {
            IntPtr view = views.Get(error, View.QuotaViolation);

            // Without a view, the metric has an empty name and a boxed 0.0 value, and both value
            // and bound are 0.0. The caller's message is kept.
            if (view == IntPtr.Zero)
            {
                return new QuotaViolationException(
                    default(CoreError),
                    message,
                    innerException,
                    new KafkaMetric(EmptyMetricName(), (object)0d),
                    0d,
                    0d);
            }

            IntPtr outErr = IntPtr.Zero;

            // The name, value and bound are each checked right after they are read, so a failure
            // stops before the metric is built.
            IntPtr metricName = NativeMethods.QuotaViolationErrorMetricName(view, ref outErr);
            KafkaException.ThrowIfFfiFailed(ref outErr);

            double value = NativeMethods.QuotaViolationErrorValue(view, ref outErr);
            KafkaException.ThrowIfFfiFailed(ref outErr);

            double bound = NativeMethods.QuotaViolationErrorBound(view, ref outErr);
            KafkaException.ThrowIfFfiFailed(ref outErr);

            // A zero metric-name pointer falls back to the empty name. The value is boxed as
            // object for the KafkaMetric constructor.
            var metric = new KafkaMetric(
                metricName == IntPtr.Zero
                    ? EmptyMetricName()
                    : MetricsViewMarshal.CopyOutName(metricName),
                (object)value);

            // Recompute the canonical message from the copied payload.
            string canonicalMessage = new QuotaViolationException(metric, value, bound).Message;

            // When a view exists, the caller's message is replaced by the recomputed one, while
            // innerException is still passed through.
            return new QuotaViolationException(default(CoreError), canonicalMessage, innerException, metric, value, bound);
        }

        internal static Exception ReadOffsetOutOfRangeException(string message, Exception innerException, IntPtr error) =>
            ReadOffsetOutOfRangeException(message, innerException, error, NativeViews.Instance);

        internal static Exception ReadOffsetOutOfRangeException(string message, Exception innerException, IntPtr error, IViewSource views)
        {
            IntPtr view = views.Get(error, View.ConsumerOffsetOutOfRange);
            // A zero view gives the shared empty dictionary instead of allocating a new one.
            IReadOnlyDictionary<TopicPartition, long> partitions = view == IntPtr.Zero
                ? EmptyReadOnlyDictionary<TopicPartition, long>.Instance
                : LongOffsetMapMarshal.CopyOutAndDestroy(Call(NativeMethods.ConsumerOffsetOutOfRangeErrorOffsetOutOfRangePartitions, view));

            return new Confluent.Kafka.Consumer.OffsetOutOfRangeException(default(CoreError), message, innerException, partitions);
        }

        internal static Exception ReadLogTruncationException(string message, Exception innerException, IntPtr error) =>
            ReadLogTruncationException(message, innerException, error, NativeViews.Instance);

        internal static Exception ReadLogTruncationException(string message, Exception innerException, IntPtr error, IViewSource views)
        {
            IntPtr view = views.Get(error, View.ConsumerLogTruncation);

            // Without a view, both payload dictionaries are the shared empty instances.
            if (view == IntPtr.Zero)
            {
                return new LogTruncationException(
                    default(CoreError),
                    message,
                    innerException,
                    EmptyReadOnlyDictionary<TopicPartition, long>.Instance,
                    EmptyReadOnlyDictionary<TopicPartition, OffsetAndMetadata>.Instance);
            }

            // The out-of-range offsets are copied, and their map released, before the divergent
            // map is fetched.
            IReadOnlyDictionary<TopicPartition, long> offsets = LongOffsetMapMarshal.CopyOutAndDestroy(
                Call(NativeMethods.ConsumerLogTruncationErrorOffsetOutOfRangePartitions, view));

            // Unlike the other maps, this one is destroyed explicitly below rather than through an
            // AndDestroy helper.
            IntPtr divergentMap = Call(NativeMethods.ConsumerLogTruncationErrorDivergentOffsets, view);
            IReadOnlyDictionary<TopicPartition, OffsetAndMetadata> divergent;

            try
            {
                divergent = OffsetMapMarshal.CopyOut(divergentMap);
            }
            finally
            {
                // Runs even if CopyOut throws. A destroy failure is thrown from here, and under C#
                // rules it then propagates in place of any exception from the copy.
                IntPtr destroyError = IntPtr.Zero;
                NativeMethods.MapDestroy(divergentMap, ref destroyError);
                KafkaException.ThrowIfFfiFailed(ref destroyError);
            }

            return new LogTruncationException(default(CoreError), message, innerException, offsets, divergent);
        }

        internal static Exception ReadNoOffsetForPartitionException(string message, Exception innerException, IntPtr error) =>
            ReadNoOffsetForPartitionException(message, innerException, error, NativeViews.Instance);

        internal static Exception ReadNoOffsetForPartitionException(string message, Exception innerException, IntPtr error, IViewSource views)
        {
            IntPtr view = views.Get(error, View.ConsumerNoOffsetForPartition);

            if (view == IntPtr.Zero)
            {
                // Without a view, the payload is an empty array rather than a set.
                return new NoOffsetForPartitionException(default(CoreError), message, innerException, Array.Empty<TopicPartition>());
            }

            IReadOnlyCollection<TopicPartition> partitions = TopicPartitionListMarshal.CopyOutAndDestroy(
                Call(NativeMethods.ConsumerNoOffsetForPartitionErrorPartitions, view));

            // The copied partitions are put into a HashSet, so entries that are equal by
            // TopicPartition equality appear only once.
            return new NoOffsetForPartitionException(default(CoreError), message, innerException, new HashSet<TopicPartition>(partitions));
        }

        /// <summary>
        /// Reads neither the error nor any view. Both ids are always -1.
        /// </summary>
        internal static Exception ReadCorrelationIdMismatchException(string message, Exception innerException, IntPtr error) =>
            new CorrelationIdMismatchException(default(CoreError), message, innerException, -1, -1);

        /// <summary>
        /// Calls one view field getter and throws if its out-error is set, so callers only ever see
        /// results from successful calls.
        /// </summary>
        private static IntPtr Call(Accessor accessor, IntPtr view)
        {
            IntPtr outErr = IntPtr.Zero;
            IntPtr result = accessor(view, ref outErr);
            KafkaException.ThrowIfFfiFailed(ref outErr);
            return result;
        }

        /// <summary>
        /// A zero list gives an empty array; otherwise the list is copied and passed on for
        /// destruction.
        /// </summary>
        private static IReadOnlyCollection<string> StringsAndDestroy(IntPtr list) =>
            list == IntPtr.Zero ? Array.Empty<string>() : StringListMarshal.CopyOutAndDestroy(list);

        /// <summary>
        /// Three empty strings and the shared empty dictionary, used wherever a quota payload has
        /// no metric name.
        /// </summary>
        private static MetricName EmptyMetricName() =>
            new MetricName(string.Empty, string.Empty, string.Empty, EmptyReadOnlyDictionary<string, string>.Instance);
    }
}
