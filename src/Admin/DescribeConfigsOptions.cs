using Confluent.Kafka.Internal;

namespace Confluent.Kafka.Admin;

/// <summary>
/// Options for the describe configs API method.
/// </summary>
public sealed class DescribeConfigsOptions
{
    private int? _timeoutMs;
    /// <summary>
    /// False until the setter is called.
    /// </summary>
    private bool _includeSynonyms;
    /// <summary>
    /// False until the setter is called.
    /// </summary>
    private bool _includeDocumentation;

    internal OptionSetters Setters { get; } = new();

    /// <summary>
    /// The request timeout, in milliseconds. If <b>null</b>, the global default is used.
    /// </summary>
    public int? TimeoutMs() => _timeoutMs;

    /// <param name="timeoutMs">The new request timeout, in milliseconds.</param>
    /// <returns>This instance.</returns>
    public DescribeConfigsOptions TimeoutMs(int? timeoutMs)
    {
        this._timeoutMs = timeoutMs;
        // Records the call by member name, even when the value passed is null.
        Setters.Ran(nameof(TimeoutMs));
        return this;
    }

    /// <summary>
    /// <c>true</c> if the returned <see cref="ConfigEntry"/> should include synonyms.
    /// </summary>
    public bool IncludeSynonyms() => _includeSynonyms;

    /// <param name="includeSynonyms">The new value to send on each request.</param>
    /// <returns>This instance.</returns>
    public DescribeConfigsOptions IncludeSynonyms(bool includeSynonyms)
    {
        this._includeSynonyms = includeSynonyms;
        // Records the call by member name, whichever value is passed.
        Setters.Ran(nameof(IncludeSynonyms));
        return this;
    }

    /// <summary>
    /// <c>true</c> if the returned <see cref="ConfigEntry"/> should include
    /// documentation of the configuration.
    /// </summary>
    public bool IncludeDocumentation() => _includeDocumentation;

    /// <param name="includeDocumentation">The new value to send on each request.</param>
    /// <returns>This instance.</returns>
    public DescribeConfigsOptions IncludeDocumentation(bool includeDocumentation)
    {
        this._includeDocumentation = includeDocumentation;
        // Records the call by member name, whichever value is passed.
        Setters.Ran(nameof(IncludeDocumentation));
        return this;
    }
}
