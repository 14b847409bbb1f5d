using Confluent.Kafka.Internal;

namespace Confluent.Kafka.Admin;

/// <summary>
/// Options for the list offsets request.
/// </summary>
public sealed class ListOffsetsOptions
{
    private int? _timeoutMs;
    /// <summary>
    /// READ_UNCOMMITTED until the setter is called. Written qualified because the IsolationLevel
    /// methods hide the enum's name inside this class.
    /// </summary>
    private Common.IsolationLevel _isolationLevel = Common.IsolationLevel.READ_UNCOMMITTED;

    internal OptionSetters Setters { get; } = new();

    /// <summary>
    /// The request timeout, in milliseconds. If <b>null</b>, the global default is used.
    /// </summary>
    public int? TimeoutMs() => _timeoutMs;

    /// <param name="timeoutMs">The new request timeout, in milliseconds.</param>
    /// <returns>This instance.</returns>
    public ListOffsetsOptions TimeoutMs(int? timeoutMs)
    {
        this._timeoutMs = timeoutMs;
        // Records the call by member name, even when the value passed is null.
        Setters.Ran(nameof(TimeoutMs));
        return this;
    }

    /// <summary>
    /// The isolation level the offsets are read at.
    /// </summary>
    public Common.IsolationLevel IsolationLevel() => _isolationLevel;

    /// <param name="isolationLevel">The isolation level to read the offsets at.</param>
    /// <returns>This instance.</returns>
    public ListOffsetsOptions IsolationLevel(Common.IsolationLevel isolationLevel)
    {
        this._isolationLevel = isolationLevel;
        Setters.Ran(nameof(IsolationLevel));
        return this;
    }
}
