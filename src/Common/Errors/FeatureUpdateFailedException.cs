/*
 * Exception type for a feature update that failed. It derives from ApiException, and its
 * constructors hand message, cause and core error to the base unchanged.
 */
using System;
using Confluent.Kafka.Internal;

namespace Confluent.Kafka.Common.Errors
{
    /// <summary>
    /// A feature update failed.
    /// </summary>
    public class FeatureUpdateFailedException : ApiException
    {
        public FeatureUpdateFailedException(string message) : base(message) { }
        public FeatureUpdateFailedException(string message, Exception innerException) : base(message, innerException) { }
        internal FeatureUpdateFailedException(CoreError error, string message, Exception innerException) : base(error, message, innerException) { }

        /// <summary>
        /// Fixed per-class value, not read from the instance.
        /// </summary>
        internal override int FfiId => 96;
    }
}
