/*
 * Group types with fixed numbers; UNKNOWN is 0 and so the default.
 */
namespace Confluent.Kafka.Common
{
    public enum GroupType
    {
        UNKNOWN = 0,
        CONSUMER = 1,
        CLASSIC = 2,
        SHARE = 3,
        STREAMS = 4,
    }
}
