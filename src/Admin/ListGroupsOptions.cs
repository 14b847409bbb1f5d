using System;
using System.Collections.Generic;
using Confluent.Kafka.Common;
using Confluent.Kafka.Internal;

namespace Confluent.Kafka.Admin;

/// <summary>
/// Options for the list groups request. Each filter is empty until set, and an empty filter lets
/// every group through.
/// </summary>
public sealed class ListGroupsOptions
{
    private int? _timeoutMs;
    private IReadOnlyCollection<GroupState> _groupStates = Array.Empty<GroupState>();
    private IReadOnlyCollection<GroupType> _types = Array.Empty<GroupType>();
    private IReadOnlyCollection<string> _protocolTypes = Array.Empty<string>();

    internal OptionSetters Setters { get; } = new();

    /// <summary>
    /// The request timeout, in milliseconds. If <b>null</b>, the global default is used.
    /// </summary>
    public int? TimeoutMs() => _timeoutMs;

    /// <param name="timeoutMs">The new request timeout, in milliseconds.</param>
    /// <returns>This instance.</returns>
    public ListGroupsOptions TimeoutMs(int? timeoutMs)
    {
        this._timeoutMs = timeoutMs;
        // Records the call by member name, even when the value passed is null.
        Setters.Ran(nameof(TimeoutMs));
        return this;
    }

    /// <summary>
    /// The group states to list the groups in.
    /// </summary>
    public IReadOnlyCollection<GroupState> GroupStates() => _groupStates;

    /// <param name="groupStates">Only groups in one of these states are listed.</param>
    /// <returns>This instance.</returns>
    public ListGroupsOptions InGroupStates(IReadOnlyCollection<GroupState> groupStates)
    {
        this._groupStates = groupStates;
        Setters.Ran(nameof(InGroupStates));
        return this;
    }

    /// <summary>
    /// The group types to list the groups of.
    /// </summary>
    public IReadOnlyCollection<GroupType> Types() => _types;

    /// <param name="types">Only groups of one of these types are listed.</param>
    /// <returns>This instance.</returns>
    public ListGroupsOptions WithTypes(IReadOnlyCollection<GroupType> types)
    {
        this._types = types;
        Setters.Ran(nameof(WithTypes));
        return this;
    }

    /// <summary>
    /// The protocol types to list the groups of.
    /// </summary>
    public IReadOnlyCollection<string> ProtocolTypes() => _protocolTypes;

    /// <param name="protocolTypes">Only groups with one of these protocol types are listed.</param>
    /// <returns>This instance.</returns>
    public ListGroupsOptions WithProtocolTypes(IReadOnlyCollection<string> protocolTypes)
    {
        this._protocolTypes = protocolTypes;
        Setters.Ran(nameof(WithProtocolTypes));
        return this;
    }
}
