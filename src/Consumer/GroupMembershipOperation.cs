/*
 * Group membership choices with fixed numbers; LEAVE_GROUP is 0, the default.
 */
namespace Confluent.Kafka.Consumer
{
    public enum GroupMembershipOperation
    {
        LEAVE_GROUP = 0,
        REMAIN_IN_GROUP = 1,
        DEFAULT = 2,
    }  
}
