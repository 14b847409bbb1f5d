/*
 * Group states: values 0 to 5 match ClassicGroupState by name and number, and 6 to 8 extend it.
 */
namespace Confluent.Kafka.Common
{
    public enum GroupState
    {
        UNKNOWN = 0,
        PREPARING_REBALANCE = 1,
        COMPLETING_REBALANCE = 2,
        STABLE = 3,
        DEAD = 4,
        EMPTY = 5,
        ASSIGNING = 6,
        RECONCILING = 7,
        NOT_READY = 8
    }
}
