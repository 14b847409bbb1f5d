using System;
using System.Collections.Generic;
using Confluent.Kafka.Common.Security.Auth;
using Confluent.Kafka.Internal;

namespace Confluent.Kafka.Admin;

/// <summary>
/// Options for the create delegation token request.
/// </summary>
public sealed class CreateDelegationTokenOptions
{
    private int? _timeoutMs;
    /// <summary>
    /// Empty until the setter is called. The client requires a non-null list, and the mock
    /// clients reject an empty one.
    /// </summary>
    private IReadOnlyList<KafkaPrincipal> _renewers = Array.Empty<KafkaPrincipal>();
    /// <summary>
    /// Null until the setter is called; a null owner is not sent.
    /// </summary>
    private KafkaPrincipal _owner;
    /// <summary>
    /// -1 until the setter is called. The lifetime reaches the request only once the setter has
    /// run, so until then the cluster's own maximum applies.
    /// </summary>
    private long _maxLifetimeMs = -1;

    internal OptionSetters Setters { get; } = new();

    /// <summary>
    /// The request timeout, in milliseconds. If <b>null</b>, the global default is used.
    /// </summary>
    public int? TimeoutMs() => _timeoutMs;

    /// <param name="timeoutMs">The new request timeout, in milliseconds.</param>
    /// <returns>This instance.</returns>
    public CreateDelegationTokenOptions TimeoutMs(int? timeoutMs)
    {
        this._timeoutMs = timeoutMs;
        // Records the call by member name, even when the value passed is null.
        Setters.Ran(nameof(TimeoutMs));
        return this;
    }

    /// <summary>
    /// The principals allowed to renew the token.
    /// </summary>
    public IReadOnlyList<KafkaPrincipal> Renewers() => _renewers;

    /// <param name="renewers">The principals allowed to renew the token.</param>
    /// <returns>This instance.</returns>
    public CreateDelegationTokenOptions Renewers(IReadOnlyList<KafkaPrincipal> renewers)
    {
        this._renewers = renewers;
        Setters.Ran(nameof(Renewers));
        return this;
    }

    /// <summary>
    /// The principal the token is created for, or null for the requesting principal.
    /// </summary>
    public KafkaPrincipal Owner() => _owner;

    /// <param name="owner">The principal the token is created for.</param>
    /// <returns>This instance.</returns>
    public CreateDelegationTokenOptions Owner(KafkaPrincipal owner)
    {
        this._owner = owner;
        Setters.Ran(nameof(Owner));
        return this;
    }

    /// <summary>
    /// The longest the token may live, in milliseconds, or -1 when not set.
    /// </summary>
    public long MaxLifetimeMs() => _maxLifetimeMs;

    /// <param name="maxLifetimeMs">The longest the token may live, in milliseconds.</param>
    /// <returns>This instance.</returns>
    public CreateDelegationTokenOptions MaxLifetimeMs(long maxLifetimeMs)
    {
        this._maxLifetimeMs = maxLifetimeMs;
        Setters.Ran(nameof(MaxLifetimeMs));
        return this;
    }
}
