/*
 * Two isolation levels with fixed numbers; READ_UNCOMMITTED is 0, the default.
 */
namespace Confluent.Kafka.Common
{
    public enum IsolationLevel
    {
        READ_UNCOMMITTED = 0,
        READ_COMMITTED = 1
    }
}
