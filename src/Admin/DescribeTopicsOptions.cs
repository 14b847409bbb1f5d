using Confluent.Kafka.Internal;

namespace Confluent.Kafka.Admin;

/// <summary>
/// Options for the describe topics request.
/// </summary>
public sealed class DescribeTopicsOptions
{
    private int? _timeoutMs;
    /// <summary>
    /// False until the setter is called.
    /// </summary>
    private bool _includeAuthorizedOperations;
    /// <summary>
    /// -1 until the setter is called. The limit reaches the request only once the setter has run,
    /// so until then the cluster's own limit applies.
    /// </summary>
    private int _partitionSizeLimitPerResponse = -1;

    internal OptionSetters Setters { get; } = new();

    /// <summary>
    /// The request timeout, in milliseconds. If <b>null</b>, the global default is used.
    /// </summary>
    public int? TimeoutMs() => _timeoutMs;

    /// <param name="timeoutMs">The new request timeout, in milliseconds.</param>
    /// <returns>This instance.</returns>
    public DescribeTopicsOptions TimeoutMs(int? timeoutMs)
    {
        this._timeoutMs = timeoutMs;
        // Records the call by member name, even when the value passed is null.
        Setters.Ran(nameof(TimeoutMs));
        return this;
    }

    /// <summary>
    /// Whether the authorized operations of each topic are included in its description.
    /// </summary>
    public bool IncludeAuthorizedOperations() => _includeAuthorizedOperations;

    /// <param name="includeAuthorizedOperations">
    /// If true, the authorized operations of each topic are included in its description.
    /// </param>
    /// <returns>This instance.</returns>
    public DescribeTopicsOptions IncludeAuthorizedOperations(bool includeAuthorizedOperations)
    {
        this._includeAuthorizedOperations = includeAuthorizedOperations;
        Setters.Ran(nameof(IncludeAuthorizedOperations));
        return this;
    }

    /// <summary>
    /// The most partitions one response may describe, or -1 when not set.
    /// </summary>
    public int PartitionSizeLimitPerResponse() => _partitionSizeLimitPerResponse;

    /// <param name="partitionSizeLimitPerResponse">The most partitions one response may describe.</param>
    /// <returns>This instance.</returns>
    public DescribeTopicsOptions PartitionSizeLimitPerResponse(int partitionSizeLimitPerResponse)
    {
        this._partitionSizeLimitPerResponse = partitionSizeLimitPerResponse;
        Setters.Ran(nameof(PartitionSizeLimitPerResponse));
        return this;
    }
}
