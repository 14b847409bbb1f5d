/*
 * Abstract RefreshRetriableException subtype whose protected constructors let only subclasses
 * create it; it defines no FfiId of its own, and concrete subclasses such as NetworkException
 * override it.
 */
using Confluent.Kafka.Internal;
using System;

namespace Confluent.Kafka.Common.Errors
{
    public abstract class InvalidMetadataException : RefreshRetriableException
    {
        protected InvalidMetadataException() { }

        protected InvalidMetadataException(string message) : base(message) { }

        protected InvalidMetadataException(string message, Exception innerException) : base(message, innerException) { }

        protected InvalidMetadataException(Exception innerException) : base(innerException) { }

        /// <summary>
        /// Internal rather than protected, so subclasses in this assembly can pass a CoreError.
        /// </summary>
        internal InvalidMetadataException(CoreError error, string message, Exception innerException)
            : base(error, message, innerException) { }
    }
}
