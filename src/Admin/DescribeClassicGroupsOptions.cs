using Confluent.Kafka.Internal;

namespace Confluent.Kafka.Admin;

/// <summary>
/// Options for describe classic groups API method.
/// </summary>
public sealed class DescribeClassicGroupsOptions
{
    private int? _timeoutMs;
    /// <summary>
    /// False until the setter is called.
    /// </summary>
    private bool _includeAuthorizedOperations;

    internal OptionSetters Setters { get; } = new();

    /// <summary>
    /// The request timeout, in milliseconds. If <b>null</b>, the global default is used.
    /// </summary>
    public int? TimeoutMs() => _timeoutMs;

    /// <param name="timeoutMs">The new request timeout, in milliseconds.</param>
    /// <returns>This instance.</returns>
    public DescribeClassicGroupsOptions TimeoutMs(int? timeoutMs)
    {
        this._timeoutMs = timeoutMs;
        // Records the call by member name, even when the value passed is null.
        Setters.Ran(nameof(TimeoutMs));
        return this;
    }

    /// <summary>
    /// A bool value to include authorized describe group operations in the ClassicGroupDescription.
    /// </summary>
    public bool IncludeAuthorizedOperations() => _includeAuthorizedOperations;

    /// <param name="includeAuthorizedOperations">
    /// A bool value to include authorized describe group operations in the ClassicGroupDescription.
    /// </param>
    /// <returns>This instance.</returns>
    public DescribeClassicGroupsOptions IncludeAuthorizedOperations(bool includeAuthorizedOperations)
    {
        this._includeAuthorizedOperations = includeAuthorizedOperations;
        // Records the call by member name, whichever value is passed.
        Setters.Ran(nameof(IncludeAuthorizedOperations));
        return this;
    }
}
