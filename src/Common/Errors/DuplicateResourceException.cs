using System;
using Confluent.Kafka.Internal;

namespace Confluent.Kafka.Common.Errors
{
    /// <summary>
    /// A resource to create exists already.
    /// </summary>
    public class DuplicateResourceException : ApiException
    {
        /// <summary>
        /// Null when the error names no resource.
        /// </summary>
        private readonly string _resource;

        public DuplicateResourceException(string message) : base(message) { }
        public DuplicateResourceException(string message, Exception innerException) : base(message, innerException) { }
        internal DuplicateResourceException(CoreError error, string message, Exception innerException, string resource) : base(error, message, innerException) { _resource = resource; }

        public string Resource() { return _resource; }

        internal override int FfiId => 92;
    }
}
