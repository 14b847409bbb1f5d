/*
 * Quota match kinds with fixed numbers; Exact is 0 and so the default.
 */
namespace Confluent.Kafka.Common.Quota
{
    public enum ClientQuotaMatchType
    {
        Exact = 0,
        Default = 1,
        Specified = 2
    }
}
