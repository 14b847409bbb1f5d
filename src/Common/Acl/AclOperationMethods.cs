using System;

namespace Confluent.Kafka.Common.Acl
{
    /// <summary>
    ///     Methods for the AclOperation enum.
    /// </summary>
    public static class AclOperationMethods
    {
        /// <summary>
        ///     The AclOperation with the given code; UNKNOWN for a code not defined.
        /// </summary>
        public static AclOperation FromCode(byte code)
        {
            return Enum.IsDefined((AclOperation)code) ? (AclOperation)code : AclOperation.UNKNOWN;
        }
    }
}
