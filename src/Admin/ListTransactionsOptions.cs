using System;
using System.Collections.Generic;
using Confluent.Kafka.Internal;

namespace Confluent.Kafka.Admin;

/// <summary>
/// Options for the list transactions request. Each filter is sent only once its setter has run.
/// </summary>
public sealed class ListTransactionsOptions
{
    private int? _timeoutMs;
    private IReadOnlyCollection<TransactionState> _filteredStates = Array.Empty<TransactionState>();
    private IReadOnlyCollection<long> _filteredProducerIds = Array.Empty<long>();
    /// <summary>
    /// -1 until the setter is called; the duration is sent only once the setter has run.
    /// </summary>
    private long _filteredDuration = -1;
    private string _filteredTransactionalIdPattern;

    internal OptionSetters Setters { get; } = new();

    /// <summary>
    /// The request timeout, in milliseconds. If <b>null</b>, the global default is used.
    /// </summary>
    public int? TimeoutMs() => _timeoutMs;

    /// <param name="timeoutMs">The new request timeout, in milliseconds.</param>
    /// <returns>This instance.</returns>
    public ListTransactionsOptions TimeoutMs(int? timeoutMs)
    {
        this._timeoutMs = timeoutMs;
        // Records the call by member name, even when the value passed is null.
        Setters.Ran(nameof(TimeoutMs));
        return this;
    }

    /// <summary>
    /// The states the listed transactions are in; empty for any state.
    /// </summary>
    public IReadOnlyCollection<TransactionState> FilteredStates() => _filteredStates;

    /// <param name="states">Only transactions in one of these states are listed.</param>
    /// <returns>This instance.</returns>
    public ListTransactionsOptions FilterStates(IReadOnlyCollection<TransactionState> states)
    {
        this._filteredStates = states;
        Setters.Ran(nameof(FilterStates));
        return this;
    }

    /// <summary>
    /// The producer ids of the listed transactions; empty for any producer.
    /// </summary>
    public IReadOnlyCollection<long> FilteredProducerIds() => _filteredProducerIds;

    /// <param name="producerIds">Only transactions of one of these producers are listed.</param>
    /// <returns>This instance.</returns>
    public ListTransactionsOptions FilterProducerIds(IReadOnlyCollection<long> producerIds)
    {
        this._filteredProducerIds = producerIds;
        Setters.Ran(nameof(FilterProducerIds));
        return this;
    }

    /// <summary>
    /// The shortest time, in milliseconds, the listed transactions have been running, or -1 when
    /// not set.
    /// </summary>
    public long FilteredDuration() => _filteredDuration;

    /// <param name="durationMs">Only transactions running at least this long, in milliseconds, are listed.</param>
    /// <returns>This instance.</returns>
    public ListTransactionsOptions FilterOnDuration(long durationMs)
    {
        this._filteredDuration = durationMs;
        Setters.Ran(nameof(FilterOnDuration));
        return this;
    }

    /// <summary>
    /// The pattern the transactional ids of the listed transactions match, or null for any id.
    /// </summary>
    public string FilteredTransactionalIdPattern() => _filteredTransactionalIdPattern;

    /// <param name="pattern">Only transactions whose transactional id matches this pattern are listed.</param>
    /// <returns>This instance.</returns>
    public ListTransactionsOptions FilterOnTransactionalIdPattern(string pattern)
    {
        this._filteredTransactionalIdPattern = pattern;
        Setters.Ran(nameof(FilterOnTransactionalIdPattern));
        return this;
    }
}
