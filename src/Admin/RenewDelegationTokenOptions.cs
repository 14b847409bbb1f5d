using Confluent.Kafka.Internal;

namespace Confluent.Kafka.Admin;

/// <summary>
/// Options for the renew delegation token request.
/// </summary>
public sealed class RenewDelegationTokenOptions
{
    private int? _timeoutMs;
    /// <summary>
    /// -1 until the setter is called. The period reaches the request only once the setter has
    /// run, so until then the cluster's own period applies.
    /// </summary>
    private long _renewTimePeriodMs = -1;

    internal OptionSetters Setters { get; } = new();

    /// <summary>
    /// The request timeout, in milliseconds. If <b>null</b>, the global default is used.
    /// </summary>
    public int? TimeoutMs() => _timeoutMs;

    /// <param name="timeoutMs">The new request timeout, in milliseconds.</param>
    /// <returns>This instance.</returns>
    public RenewDelegationTokenOptions TimeoutMs(int? timeoutMs)
    {
        this._timeoutMs = timeoutMs;
        // Records the call by member name, even when the value passed is null.
        Setters.Ran(nameof(TimeoutMs));
        return this;
    }

    /// <summary>
    /// How long the renewal extends the token, in milliseconds, or -1 when not set.
    /// </summary>
    public long RenewTimePeriodMs() => _renewTimePeriodMs;

    /// <param name="renewTimePeriodMs">How long the renewal extends the token, in milliseconds.</param>
    /// <returns>This instance.</returns>
    public RenewDelegationTokenOptions RenewTimePeriodMs(long renewTimePeriodMs)
    {
        this._renewTimePeriodMs = renewTimePeriodMs;
        Setters.Ran(nameof(RenewTimePeriodMs));
        return this;
    }
}
