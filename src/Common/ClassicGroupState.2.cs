/*
 * Classic group states with fixed numbers; UNKNOWN, 0, is the default.
 */
namespace Confluent.Kafka.Common
{
    public enum ClassicGroupState
    {
        UNKNOWN = 0,
        PREPARING_REBALANCE = 1,
        COMPLETING_REBALANCE = 2,
        STABLE = 3,
        DEAD = 4,
        EMPTY = 5,
    }
}
