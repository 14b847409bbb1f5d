/*
 * Exception type for bootstrap servers that cannot be resolved. It derives directly from
 * KafkaException, and its three constructors pass message, cause and core error straight through.
 */
using System;
using Confluent.Kafka.Internal;

namespace Confluent.Kafka.Common.Errors
{
    /// <summary>
    /// None of the bootstrap servers could be resolved.
    /// </summary>
    public class BootstrapResolutionException : KafkaException
    {
        public BootstrapResolutionException(string message) : base(message) { }
        public BootstrapResolutionException(string message, Exception innerException) : base(message, innerException) { }
        internal BootstrapResolutionException(CoreError error, string message, Exception innerException) : base(error, message, innerException) { }

        /// <summary>
        /// Constant per class; it does not depend on any constructor argument.
        /// </summary>
        internal override int FfiId => -29;
    }
}
