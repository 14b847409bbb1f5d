/*
 * ACL permission kinds with fixed numbers; UNKNOWN is 0, the default.
 */
namespace Confluent.Kafka.Common.Acl
{
    public enum AclPermissionType
    {
        UNKNOWN = 0,
        ANY = 1,
        DENY = 2,
        ALLOW = 3
    }
}
