using System;
using System.Collections.Generic;
using Confluent.Kafka.Internal;

namespace Confluent.Kafka.Admin;

/// <summary>
/// Options for the remove members from consumer group request. Built without members, the
/// request removes every member of the group; built with members, it removes only those.
/// </summary>
public sealed class RemoveMembersFromConsumerGroupOptions
{
    private int? _timeoutMs;
    /// <summary>
    /// Null until the setter is called; a null reason is sent as no reason.
    /// </summary>
    private string _reason;
    /// <summary>
    /// Fixed at construction: the native options take the members when they are created.
    /// </summary>
    private readonly IReadOnlyCollection<MemberToRemove> _members;
    private readonly bool _removeAll;

    /// <summary>
    /// Removes every member of the group.
    /// </summary>
    public RemoveMembersFromConsumerGroupOptions()
    {
        _members = Array.Empty<MemberToRemove>();
        _removeAll = true;
    }

    /// <param name="members">The members to remove; the collection is copied.</param>
    public RemoveMembersFromConsumerGroupOptions(IReadOnlyCollection<MemberToRemove> members)
    {
        _members = new List<MemberToRemove>(members);
    }

    internal OptionSetters Setters { get; } = new();

    /// <summary>
    /// The members to remove; empty when every member is removed.
    /// </summary>
    public IReadOnlyCollection<MemberToRemove> Members() => _members;

    /// <summary>
    /// Whether every member of the group is removed, which is the case when the options were
    /// built without members.
    /// </summary>
    public bool RemoveAll() => _removeAll;

    /// <summary>
    /// The request timeout, in milliseconds. If <b>null</b>, the global default is used.
    /// </summary>
    public int? TimeoutMs() => _timeoutMs;

    /// <param name="timeoutMs">The new request timeout, in milliseconds.</param>
    /// <returns>This instance.</returns>
    public RemoveMembersFromConsumerGroupOptions TimeoutMs(int? timeoutMs)
    {
        this._timeoutMs = timeoutMs;
        // Records the call by member name, even when the value passed is null.
        Setters.Ran(nameof(TimeoutMs));
        return this;
    }

    /// <summary>
    /// The reason given for removing the members, or null for none.
    /// </summary>
    public string Reason() => _reason;

    /// <param name="reason">The reason given for removing the members.</param>
    /// <returns>This instance.</returns>
    public RemoveMembersFromConsumerGroupOptions Reason(string reason)
    {
        this._reason = reason;
        Setters.Ran(nameof(Reason));
        return this;
    }
}
