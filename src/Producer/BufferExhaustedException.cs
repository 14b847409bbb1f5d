using System;
using Confluent.Kafka.Common.Errors;

namespace Confluent.Kafka.Producer
{
    /// <summary>The producer's buffer for a partition is exhausted.</summary>
    public class BufferExhaustedException : Confluent.Kafka.Common.Errors.TimeoutException
    {
        /// <summary>Creates an exception with the given report.</summary>
        public BufferExhaustedException(string message): base(message) { }

        /// <summary>
        /// Carries the core error through to the base type. The public constructor has no way to
        /// supply one.
        /// </summary>
        internal BufferExhaustedException(Confluent.Kafka.Internal.CoreError error, string message, Exception innerException): base(error, message, innerException) { }
        /// <summary>
        /// Overrides the identifier inherited from the timeout base type, so this exception keeps
        /// an identity of its own.
        /// </summary>
        internal override int FfiId => -28;
    }
}
