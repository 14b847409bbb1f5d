using Confluent.Kafka.Internal;

namespace Confluent.Kafka.Admin;

/// <summary>
/// Options for the list topics request.
/// </summary>
public sealed class ListTopicsOptions
{
    private int? _timeoutMs;
    /// <summary>
    /// False until the setter is called, so internal topics are left out unless requested.
    /// </summary>
    private bool _listInternal;

    internal OptionSetters Setters { get; } = new();

    /// <summary>
    /// The request timeout, in milliseconds. If <b>null</b>, the global default is used.
    /// </summary>
    public int? TimeoutMs() => _timeoutMs;

    /// <param name="timeoutMs">The new request timeout, in milliseconds.</param>
    /// <returns>This instance.</returns>
    public ListTopicsOptions TimeoutMs(int? timeoutMs)
    {
        this._timeoutMs = timeoutMs;
        // Records the call by member name, even when the value passed is null.
        Setters.Ran(nameof(TimeoutMs));
        return this;
    }

    /// <summary>
    /// Whether internal topics are listed as well.
    /// </summary>
    public bool ShouldListInternal() => _listInternal;

    /// <param name="listInternal">If true, internal topics are listed as well.</param>
    /// <returns>This instance.</returns>
    public ListTopicsOptions ListInternal(bool listInternal)
    {
        this._listInternal = listInternal;
        Setters.Ran(nameof(ListInternal));
        return this;
    }
}
