using System;
using System.Collections.Generic;
using Confluent.Kafka.Common;
using Confluent.Kafka.Internal;
using Confluent.Kafka.Internal.Interop;

namespace Confluent.Kafka.Admin;

/// <summary>
/// The result of the topic description operation.
/// </summary>
public sealed class DescribeTopicsResult
{
    // Exactly one of these two dictionaries is populated: ids when the request named topics by id,
    // names otherwise.
    private readonly IReadOnlyDictionary<Uuid, KafkaFuture<TopicDescription>> _topicIdValues;
    private readonly IReadOnlyDictionary<string, KafkaFuture<TopicDescription>> _topicNameValues;

    // Keeps the native result alive while this instance is reachable.
    private readonly SafeAdminResultHandle _native;

    private DescribeTopicsResult(
        IReadOnlyDictionary<string, IKafkaFutureImpl<TopicDescription>> nameFutures,
        IReadOnlyDictionary<Uuid, IKafkaFutureImpl<TopicDescription>> idFutures,
        SafeAdminResultHandle native)
    {
        _topicNameValues = nameFutures == null ? null : SyncAdminFutures.OfEach(nameFutures, StringComparer.Ordinal);
        _topicIdValues = idFutures == null ? null : SyncAdminFutures.OfEach(idFutures, EqualityComparer<Uuid>.Default);
        _native = native;
    }

    /// <summary>
    /// Return a map of topic IDs to futures which can be used to obtain the description of each
    /// topic, if the request used topic IDs. Otherwise return null.
    /// </summary>
    public IReadOnlyDictionary<Uuid, KafkaFuture<TopicDescription>> TopicIdValues() => _topicIdValues;

    /// <summary>
    /// Return a map of topic names to futures which can be used to obtain the description of each
    /// topic, if the request used topic names. Otherwise return null.
    /// </summary>
    public IReadOnlyDictionary<string, KafkaFuture<TopicDescription>> TopicNameValues() => _topicNameValues;

    /// <summary>
    /// Return a future which yields a map of topic names to descriptions, if the request used topic
    /// names. Otherwise return null. It fails if any of the descriptions failed.
    /// </summary>
    public KafkaFuture<IReadOnlyDictionary<string, TopicDescription>> AllTopicNames()
        => _topicNameValues == null ? null
            : SyncAdminFutures.GatherAll(_topicNameValues, StringComparer.Ordinal);

    /// <summary>
    /// Return a future which yields a map of topic IDs to descriptions, if the request used topic
    /// IDs. Otherwise return null. It fails if any of the descriptions failed.
    /// </summary>
    public KafkaFuture<IReadOnlyDictionary<Uuid, TopicDescription>> AllTopicIds()
        => _topicIdValues == null ? null
            : SyncAdminFutures.GatherAll(_topicIdValues, EqualityComparer<Uuid>.Default);

    /// <summary>
    /// The native client fills exactly one of the two maps, and the other is null.
    /// </summary>
    internal static DescribeTopicsResult OfClient((
        IReadOnlyDictionary<string, IKafkaFutureImpl<TopicDescription>> nameFutures,
        IReadOnlyDictionary<Uuid, IKafkaFutureImpl<TopicDescription>> idFutures,
        SafeAdminResultHandle native) native)
        => new(native.nameFutures, native.idFutures, native.native);
}
