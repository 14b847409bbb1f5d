using Confluent.Kafka.Internal;

namespace Confluent.Kafka.Admin;

/// <summary>
/// Options for the create partitions request.
/// </summary>
public sealed class CreatePartitionsOptions
{
    private int? _timeoutMs;
    /// <summary>
    /// False until the setter is called, so partitions are created unless ValidateOnly(true) is
    /// called.
    /// </summary>
    private bool _validateOnly;
    /// <summary>
    /// Defaults to true, unlike validate-only, so throttled requests are retried unless this is
    /// turned off.
    /// </summary>
    private bool _retryOnQuotaViolation = true;

    internal OptionSetters Setters { get; } = new();

    /// <summary>
    /// The request timeout, in milliseconds. If <b>null</b>, the global default is used.
    /// </summary>
    public int? TimeoutMs() => _timeoutMs;

    /// <param name="timeoutMs">The new request timeout, in milliseconds.</param>
    /// <returns>This instance.</returns>
    public CreatePartitionsOptions TimeoutMs(int? timeoutMs)
    {
        this._timeoutMs = timeoutMs;
        // Records the call by member name, even when the value passed is null.
        Setters.Ran(nameof(TimeoutMs));
        return this;
    }

    /// <summary>
    /// Whether the request should only be validated, without creating partitions.
    /// </summary>
    public bool ValidateOnly() => _validateOnly;

    /// <param name="validateOnly">If true, the request is only validated and no partition is created.</param>
    /// <returns>This instance.</returns>
    public CreatePartitionsOptions ValidateOnly(bool validateOnly)
    {
        this._validateOnly = validateOnly;
        Setters.Ran(nameof(ValidateOnly));
        return this;
    }

    /// <summary>
    /// Whether the request should be retried when it is throttled by a quota.
    /// </summary>
    public bool ShouldRetryOnQuotaViolation() => _retryOnQuotaViolation;

    /// <param name="retryOnQuotaViolation">If true, the client retries the request when throttled.</param>
    /// <returns>This instance.</returns>
    public CreatePartitionsOptions RetryOnQuotaViolation(bool retryOnQuotaViolation)
    {
        this._retryOnQuotaViolation = retryOnQuotaViolation;
        Setters.Ran(nameof(RetryOnQuotaViolation));
        return this;
    }
}
