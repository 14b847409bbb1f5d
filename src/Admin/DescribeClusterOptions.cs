using Confluent.Kafka.Internal;

namespace Confluent.Kafka.Admin;

/// <summary>
/// Options for describe cluster API method.
/// </summary>
public sealed class DescribeClusterOptions
{
    private int? _timeoutMs;
    /// <summary>
    /// False until the setter is called.
    /// </summary>
    private bool _includeAuthorizedOperations;
    /// <summary>
    /// False until the setter is called, so fenced brokers are left out unless requested.
    /// </summary>
    private bool _includeFencedBrokers;

    /// <summary>
    /// Each setter records its member name here after storing the value.
    /// </summary>
    internal OptionSetters Setters { get; } = new();

    /// <summary>
    /// The request timeout, in milliseconds. If <b>null</b>, the global default is used.
    /// </summary>
    public int? TimeoutMs() => _timeoutMs;

    /// <param name="timeoutMs">The new request timeout, in milliseconds.</param>
    /// <returns>This instance.</returns>
    public DescribeClusterOptions TimeoutMs(int? timeoutMs)
    {
        this._timeoutMs = timeoutMs;
        // Records the call by member name, even when the value passed is null.
        Setters.Ran(nameof(TimeoutMs));
        return this;
    }

    /// <summary>
    /// A bool value to include authorized cluster operations in the cluster description.
    /// </summary>
    public bool IncludeAuthorizedOperations() => _includeAuthorizedOperations;

    /// <param name="includeAuthorizedOperations">
    /// A bool value to include authorized cluster operations in the cluster description.
    /// </param>
    /// <returns>This instance.</returns>
    public DescribeClusterOptions IncludeAuthorizedOperations(bool includeAuthorizedOperations)
    {
        this._includeAuthorizedOperations = includeAuthorizedOperations;
        Setters.Ran(nameof(IncludeAuthorizedOperations));
        return this;
    }

    /// <summary>
    /// A bool value to include fenced brokers in the cluster description.
    /// </summary>
    public bool IncludeFencedBrokers() => _includeFencedBrokers;

    /// <param name="includeFencedBrokers">
    /// A bool value to include fenced brokers in the cluster description.
    /// </param>
    /// <returns>This instance.</returns>
    public DescribeClusterOptions IncludeFencedBrokers(bool includeFencedBrokers)
    {
        this._includeFencedBrokers = includeFencedBrokers;
        // Records the call by member name, whichever value is passed.
        Setters.Ran(nameof(IncludeFencedBrokers));
        return this;
    }
}
