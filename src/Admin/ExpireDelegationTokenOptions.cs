using Confluent.Kafka.Internal;

namespace Confluent.Kafka.Admin;

/// <summary>
/// Options for the expire delegation token request.
/// </summary>
public sealed class ExpireDelegationTokenOptions
{
    private int? _timeoutMs;
    /// <summary>
    /// -1 until the setter is called. The period reaches the request only once the setter has
    /// run, so until then the cluster's own default applies.
    /// </summary>
    private long _expiryTimePeriodMs = -1;

    internal OptionSetters Setters { get; } = new();

    /// <summary>
    /// The request timeout, in milliseconds. If <b>null</b>, the global default is used.
    /// </summary>
    public int? TimeoutMs() => _timeoutMs;

    /// <param name="timeoutMs">The new request timeout, in milliseconds.</param>
    /// <returns>This instance.</returns>
    public ExpireDelegationTokenOptions TimeoutMs(int? timeoutMs)
    {
        this._timeoutMs = timeoutMs;
        // Records the call by member name, even when the value passed is null.
        Setters.Ran(nameof(TimeoutMs));
        return this;
    }

    /// <summary>
    /// How long from now the token expires, in milliseconds, or -1 when not set.
    /// </summary>
    public long ExpiryTimePeriodMs() => _expiryTimePeriodMs;

    /// <param name="expiryTimePeriodMs">How long from now the token expires, in milliseconds.</param>
    /// <returns>This instance.</returns>
    public ExpireDelegationTokenOptions ExpiryTimePeriodMs(long expiryTimePeriodMs)
    {
        this._expiryTimePeriodMs = expiryTimePeriodMs;
        Setters.Ran(nameof(ExpiryTimePeriodMs));
        return this;
    }
}
