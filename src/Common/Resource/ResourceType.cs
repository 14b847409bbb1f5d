/*
 * Resource types with fixed numbers; UNKNOWN is 0, so default(ResourceType) is UNKNOWN.
 */
namespace Confluent.Kafka.Common.Resource
{
    public enum ResourceType
    {
        UNKNOWN = 0,
        ANY = 1,
        TOPIC = 2,
        GROUP = 3,
        CLUSTER = 4,
        TRANSACTIONAL_ID = 5,
        DELEGATION_TOKEN = 6,
        USER = 7
    }
}
