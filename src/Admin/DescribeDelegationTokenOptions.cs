using System.Collections.Generic;
using Confluent.Kafka.Common.Security.Auth;
using Confluent.Kafka.Internal;

namespace Confluent.Kafka.Admin;

/// <summary>
/// Options for the describe delegation token request.
/// </summary>
public sealed class DescribeDelegationTokenOptions
{
    private int? _timeoutMs;
    /// <summary>
    /// Null until the setter is called, which describes the tokens of every owner.
    /// </summary>
    private IReadOnlyList<KafkaPrincipal> _owners;

    internal OptionSetters Setters { get; } = new();

    /// <summary>
    /// The request timeout, in milliseconds. If <b>null</b>, the global default is used.
    /// </summary>
    public int? TimeoutMs() => _timeoutMs;

    /// <param name="timeoutMs">The new request timeout, in milliseconds.</param>
    /// <returns>This instance.</returns>
    public DescribeDelegationTokenOptions TimeoutMs(int? timeoutMs)
    {
        this._timeoutMs = timeoutMs;
        // Records the call by member name, even when the value passed is null.
        Setters.Ran(nameof(TimeoutMs));
        return this;
    }

    /// <summary>
    /// The owners whose tokens are described, or null for every owner.
    /// </summary>
    public IReadOnlyList<KafkaPrincipal> Owners() => _owners;

    /// <param name="owners">The owners whose tokens are described, or null for every owner.</param>
    /// <returns>This instance.</returns>
    public DescribeDelegationTokenOptions Owners(IReadOnlyList<KafkaPrincipal> owners)
    {
        this._owners = owners;
        Setters.Ran(nameof(Owners));
        return this;
    }
}
