/*
 * Retriable exception for an exceeded throttling quota that can carry a throttle time in
 * milliseconds, which ThrottleTimeMs() returns unchanged.
 */
using System;
using Confluent.Kafka.Internal;

namespace Confluent.Kafka.Common.Errors
{
    public class ThrottlingQuotaExceededException : RetriableException {
        /// <summary>
        /// Left at 0 when the message-only constructor is used, so a reading of 0 cannot be told
        /// apart from an explicit zero.
        /// </summary>
        private readonly int _throttleTimeMs;

        public ThrottlingQuotaExceededException(string message) : base(message) { }
        public ThrottlingQuotaExceededException(int throttleTimeMs, string message) : base(message) {
            _throttleTimeMs = throttleTimeMs;
        }
        /// <summary>
        /// Internal form takes the throttle time last, after the core error, message and cause.
        /// </summary>
        internal ThrottlingQuotaExceededException(CoreError error, string message, Exception innerException, int throttleTimeMs) : base(error, message, innerException) { _throttleTimeMs = throttleTimeMs; }

        public int ThrottleTimeMs() {
            return _throttleTimeMs;
        }

        /// <summary>
        /// Fixed FfiId 89.
        /// </summary>
        internal override int FfiId { get { return 89; } }
    }
}
