/*
 * Resource pattern types with fixed numbers; UNKNOWN is 0, the default.
 */
namespace Confluent.Kafka.Common.Resource
{
    public enum PatternType
    {
        UNKNOWN = 0,
        ANY = 1,
        MATCH = 2,
        LITERAL = 3,
        PREFIXED = 4
    }
}
