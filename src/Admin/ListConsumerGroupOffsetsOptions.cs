/*
 * Holds the optional timeout and the require-stable flag for listing consumer group offsets. Each
 * fluent setter stores its value, records its name through Setters, and returns this instance for
 * chaining.
 */
using Confluent.Kafka.Internal;

namespace Confluent.Kafka.Admin;

public sealed class ListConsumerGroupOffsetsOptions
{
    private int? _timeoutMs;
    /// <summary>
    /// False until RequireStable(bool) is called.
    /// </summary>
    private bool _requireStable;

    public int? TimeoutMs()
        => _timeoutMs;

    public ListConsumerGroupOffsetsOptions TimeoutMs(int? timeoutMs)
    {
        _timeoutMs = timeoutMs;
        Setters.Ran("TimeoutMs");
        return this;
    }

    public bool RequireStable()
        => _requireStable;

    public ListConsumerGroupOffsetsOptions RequireStable(bool requireStable)
    {
        _requireStable = requireStable;
        Setters.Ran("RequireStable");
        return this;
    }

    internal OptionSetters Setters { get; } = new();
}
