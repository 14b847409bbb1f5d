/*
 * ApiException subtype with a public message-only constructor, an internal CoreError constructor
 * and a fixed FfiId.
 */
using Confluent.Kafka.Internal;

namespace Confluent.Kafka.Common.Errors
{
    public class FencedMemberEpochException : ApiException
    {
        public FencedMemberEpochException(string message) : base(message) { }

        internal FencedMemberEpochException(CoreError error, string message, System.Exception innerException)
            : base(error, message, innerException) { }

        /// <summary>
        /// Constant expression, so every instance reports the same code.
        /// </summary>
        internal override int FfiId => 110;
    }
}
