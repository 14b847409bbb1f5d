using System;
using Confluent.Kafka.Internal;

namespace Confluent.Kafka.Common.Errors
{
    /// <summary>
    /// The voter is a member of the voter set already.
    /// </summary>
    public class DuplicateVoterException : ApiException
    {
        public DuplicateVoterException(string message) : base(message) { }
        public DuplicateVoterException(string message, Exception innerException) : base(message, innerException) { }
        internal DuplicateVoterException(CoreError error, string message, Exception innerException) : base(error, message, innerException) { }

        internal override int FfiId => 126;
    }
}
