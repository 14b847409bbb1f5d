using Confluent.Kafka.Internal;

namespace Confluent.Kafka.Admin;

/// <summary>
/// Options for the describe producers request.
/// </summary>
public sealed class DescribeProducersOptions
{
    private int? _timeoutMs;
    /// <summary>
    /// Null until the setter is called, which takes a plain int, so a recorded BrokerId always
    /// has a value.
    /// </summary>
    private int? _brokerId;

    internal OptionSetters Setters { get; } = new();

    /// <summary>
    /// The request timeout, in milliseconds. If <b>null</b>, the global default is used.
    /// </summary>
    public int? TimeoutMs() => _timeoutMs;

    /// <param name="timeoutMs">The new request timeout, in milliseconds.</param>
    /// <returns>This instance.</returns>
    public DescribeProducersOptions TimeoutMs(int? timeoutMs)
    {
        this._timeoutMs = timeoutMs;
        // Records the call by member name, even when the value passed is null.
        Setters.Ran(nameof(TimeoutMs));
        return this;
    }

    /// <summary>
    /// The id of the broker to send the request to, or null to send it to each partition's
    /// leader.
    /// </summary>
    public int? BrokerId() => _brokerId;

    /// <param name="brokerId">The id of the broker to send the request to.</param>
    /// <returns>This instance.</returns>
    public DescribeProducersOptions BrokerId(int brokerId)
    {
        this._brokerId = brokerId;
        Setters.Ran(nameof(BrokerId));
        return this;
    }
}
