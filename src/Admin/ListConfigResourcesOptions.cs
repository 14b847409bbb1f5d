/*
 * Holds an optional timeout for listing config resources. The fluent setter stores the value,
 * records its name through Setters, and returns the same instance for chaining.
 */
using Confluent.Kafka.Internal;

namespace Confluent.Kafka.Admin;

public sealed class ListConfigResourcesOptions
{
    private int? _timeoutMs;

    public int? TimeoutMs()
        => _timeoutMs;

    public ListConfigResourcesOptions TimeoutMs(int? timeoutMs)
    {
        _timeoutMs = timeoutMs;
        Setters.Ran("TimeoutMs");
        return this;
    }

    internal OptionSetters Setters { get; } = new();
}
