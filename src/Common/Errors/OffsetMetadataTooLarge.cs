/*
 * ApiException subtype with parameterless, message, cause and message-with-cause constructors plus
 * an internal CoreError one, all forwarding to the base; FfiId is fixed.
 */
using Confluent.Kafka.Internal;
using System;

namespace Confluent.Kafka.Common.Errors
{
    public class OffsetMetadataTooLarge : ApiException
    {
        /// <summary>
        /// Sets no message or cause itself.
        /// </summary>
        public OffsetMetadataTooLarge() { }

        public OffsetMetadataTooLarge(string message) : base(message) { }

        public OffsetMetadataTooLarge(Exception innerException) : base(innerException) { }

        public OffsetMetadataTooLarge(string message, Exception innerException) : base(message, innerException) { }

        internal OffsetMetadataTooLarge(CoreError error, string message, System.Exception innerException)
            : base(error, message, innerException) { }

        internal override int FfiId => 12;
    }
}
