/*
 * Concrete InvalidMetadataException subtype; each constructor passes its arguments straight to the
 * base, and the type adds only a fixed FfiId value.
 */
using Confluent.Kafka.Internal;
using System;

namespace Confluent.Kafka.Common.Errors
{
    public class FencedLeaderEpochException : InvalidMetadataException
    {
        public FencedLeaderEpochException(string message) : base(message) { }

        public FencedLeaderEpochException(string message, Exception innerException) : base(message, innerException) { }

        internal FencedLeaderEpochException(CoreError error, string message, System.Exception innerException)
            : base(error, message, innerException) { }

        /// <summary>
        /// Overrides the code that its base declares.
        /// </summary>
        internal override int FfiId => 74;
    }
}
