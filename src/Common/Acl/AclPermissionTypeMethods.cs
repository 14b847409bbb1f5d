using System;

namespace Confluent.Kafka.Common.Acl
{
    /// <summary>
    ///     Methods for the AclPermissionType enum.
    /// </summary>
    public static class AclPermissionTypeMethods
    {
        /// <summary>
        ///     The AclPermissionType with the given code; UNKNOWN for a code not defined.
        /// </summary>
        public static AclPermissionType FromCode(byte code)
        {
            return Enum.IsDefined((AclPermissionType)code) ? (AclPermissionType)code : AclPermissionType.UNKNOWN;
        }
    }
}
