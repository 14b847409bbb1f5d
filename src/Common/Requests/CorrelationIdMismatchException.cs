/*
 * Exception type for a response whose correlation id does not match its request's. It keeps both
 * ids so that a handler can read them from RequestCorrelationId and ResponseCorrelationId.
 */
using System;
using Confluent.Kafka.Internal;

namespace Confluent.Kafka.Common.Requests
{
    /// <summary>
    /// A response's correlation id does not match the request's.
    /// </summary>
    public class CorrelationIdMismatchException : KafkaException
    {
        /// <summary>
        /// -1 when unknown.
        /// </summary>
        private readonly int _requestCorrelationId;
        /// <summary>
        /// Stored exactly as passed; neither id is range-checked.
        /// </summary>
        private readonly int _responseCorrelationId;

        /// <summary>
        /// The public path supplies default(CoreError) and no inner exception, then stores both ids
        /// through the internal constructor.
        /// </summary>
        public CorrelationIdMismatchException(string message, int requestCorrelationId, int responseCorrelationId)
            : this(default(CoreError), message, null, requestCorrelationId, responseCorrelationId) { }

        internal CorrelationIdMismatchException(CoreError error, string message, Exception innerException, int requestCorrelationId, int responseCorrelationId)
            : base(error, message, innerException)
        {
            _requestCorrelationId = requestCorrelationId;
            _responseCorrelationId = responseCorrelationId;
        }

        /// <summary>
        /// Returns the request id unchanged, which may be -1 as noted on its field.
        /// </summary>
        public int RequestCorrelationId() => _requestCorrelationId;

        public int ResponseCorrelationId() => _responseCorrelationId;

        /// <summary>
        /// Constant for every instance, independent of either id.
        /// </summary>
        internal override int FfiId => -24;
    }
}
