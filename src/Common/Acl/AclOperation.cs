/*
 * Names the operations an ACL can cover, each with a fixed number; UNKNOWN is 0 and so the default
 * value.
 */
namespace Confluent.Kafka.Common.Acl
{
    public enum AclOperation
    {
        UNKNOWN = 0,
        ANY = 1,
        ALL = 2,
        READ = 3,
        WRITE = 4,
        CREATE = 5,
        DELETE = 6,
        ALTER = 7,
        DESCRIBE = 8,
        CLUSTER_ACTION = 9,
        DESCRIBE_CONFIGS = 10,
        ALTER_CONFIGS = 11,
        IDEMPOTENT_WRITE = 12,
        CREATE_TOKENS = 13,
        DESCRIBE_TOKENS = 14,
        TWO_PHASE_COMMIT = 15
    }
}
