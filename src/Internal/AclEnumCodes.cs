// Maps the request-side ACL binding enums (operation / permission type / resource / pattern type)
// to their byte wire code, falling back to UNKNOWN for values outside the byte range.
using Confluent.Kafka.Common.Acl;
using Confluent.Kafka.Common.Resource;

namespace Confluent.Kafka.Internal;

internal static class AclEnumCodes
{
    /// <summary>
    /// The uint cast makes negative values exceed byte.MaxValue too (-1 becomes 4294967295), so
    /// they map to UNKNOWN along with anything above 255. Codes within 0..255 are left to FromCode.
    /// </summary>
    internal static AclOperation DefinedOrUnknown(AclOperation value) =>
        (uint)value <= byte.MaxValue ? AclOperationMethods.FromCode((byte)value) : AclOperation.UNKNOWN;

    internal static AclPermissionType DefinedOrUnknown(AclPermissionType value) =>
        (uint)value <= byte.MaxValue ? AclPermissionTypeMethods.FromCode((byte)value) : AclPermissionType.UNKNOWN;

    internal static ResourceType DefinedOrUnknown(ResourceType value) =>
        (uint)value <= byte.MaxValue ? ResourceTypeMethods.FromCode((byte)value) : ResourceType.UNKNOWN;

    internal static PatternType DefinedOrUnknown(PatternType value) =>
        (uint)value <= byte.MaxValue ? PatternTypeMethods.FromCode((byte)value) : PatternType.UNKNOWN;
}
