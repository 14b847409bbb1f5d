using Confluent.Kafka.Internal;

namespace Confluent.Kafka.Admin;

/// <summary>
/// Options for the describe features request.
/// </summary>
public sealed class DescribeFeaturesOptions
{
    private int? _timeoutMs;
    /// <summary>
    /// Null until the setter is called; a null node id is sent as 0.
    /// </summary>
    private int? _nodeId;

    internal OptionSetters Setters { get; } = new();

    /// <summary>
    /// The request timeout, in milliseconds. If <b>null</b>, the global default is used.
    /// </summary>
    public int? TimeoutMs() => _timeoutMs;

    /// <param name="timeoutMs">The new request timeout, in milliseconds.</param>
    /// <returns>This instance.</returns>
    public DescribeFeaturesOptions TimeoutMs(int? timeoutMs)
    {
        this._timeoutMs = timeoutMs;
        // Records the call by member name, even when the value passed is null.
        Setters.Ran(nameof(TimeoutMs));
        return this;
    }

    /// <summary>
    /// The id of the node to describe the features of, or null when not set.
    /// </summary>
    public int? NodeId() => _nodeId;

    /// <param name="nodeId">The id of the node to describe the features of.</param>
    /// <returns>This instance.</returns>
    public DescribeFeaturesOptions NodeId(int? nodeId)
    {
        this._nodeId = nodeId;
        Setters.Ran(nameof(NodeId));
        return this;
    }
}
