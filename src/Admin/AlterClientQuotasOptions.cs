using Confluent.Kafka.Internal;

namespace Confluent.Kafka.Admin;

/// <summary>
/// Options for the alter client quotas request.
/// </summary>
public sealed class AlterClientQuotasOptions
{
    private int? _timeoutMs;
    /// <summary>
    /// False until the setter is called, so the quotas are altered unless ValidateOnly(true) is
    /// called.
    /// </summary>
    private bool _validateOnly;

    internal OptionSetters Setters { get; } = new();

    /// <summary>
    /// The request timeout, in milliseconds. If <b>null</b>, the global default is used.
    /// </summary>
    public int? TimeoutMs() => _timeoutMs;

    /// <param name="timeoutMs">The new request timeout, in milliseconds.</param>
    /// <returns>This instance.</returns>
    public AlterClientQuotasOptions TimeoutMs(int? timeoutMs)
    {
        this._timeoutMs = timeoutMs;
        // Records the call by member name, even when the value passed is null.
        Setters.Ran(nameof(TimeoutMs));
        return this;
    }

    /// <summary>
    /// Whether the request should only be validated, without altering the quotas.
    /// </summary>
    public bool ValidateOnly() => _validateOnly;

    /// <param name="validateOnly">If true, the request is only validated and no quota is altered.</param>
    /// <returns>This instance.</returns>
    public AlterClientQuotasOptions ValidateOnly(bool validateOnly)
    {
        this._validateOnly = validateOnly;
        Setters.Ran(nameof(ValidateOnly));
        return this;
    }
}
