/*
 * Wraps a native consumer with typed deserialization and forwards every IConsumer call to it, one
 * call per member. The Create methods settle the key and value deserializers with
 * ConfiguredSerdes.Deserializers, build the native consumer from the result, and keep the resolved
 * deserializers. The constructor casts each deserializer to two optional richer interfaces once;
 * Poll then passes the plain and cast forms to the native side, which returns typed records. Apart
 * from those seven references, all state, including subscriptions, assignment, positions and
 * commits, lives in the wrapped native consumer.
 */
using Confluent.Kafka.Common;
using Confluent.Kafka.Common.Serialization;
using Confluent.Kafka.Internal;
using System;
using System.Collections.Generic;

namespace Confluent.Kafka.Consumer
{
    /**
     * A Kafka client that consumes records from a Kafka cluster.
     *
     * <P>This client transparently handles the failure of Kafka brokers, and transparently adapts as topic partitions
     * it fetches migrate within the cluster. This client also interacts with the server to allow groups of
     * consumers to load balance consumption using <a href="#consumergroups">consumer groups</a>.
     *
     * <P>
     * The consumer maintains TCP connections to the necessary brokers to fetch data.
     * Failure to close the consumer after use will leak these connections.
     * The consumer is not thread-safe.
     */
    public sealed class KafkaConsumer<TKey, TValue> : IConsumer<TKey, TValue>
    {
        /// <summary>
        /// The only stateful member; every operation below reads or changes it, and nothing here
        /// checks whether it has been closed or disposed.
        /// </summary>
        private readonly NativeConsumer _native;
        private readonly IDeserializer<TKey> _keyDeserializer;
        private readonly IDeserializer<TValue> _valueDeserializer;
        /// <summary>
        /// Null when the key or value deserializer does not implement the headers-aware interface,
        /// because the constructor fills these with the 'as' operator.
        /// </summary>
        private readonly IDeserializerWithHeaders<TKey> _keyWithHeaders;
        private readonly IDeserializerWithHeaders<TValue> _valueWithHeaders;
        /// <summary>
        /// Null when the deserializer does not implement the read-only-memory interface; like the
        /// headers-aware fields, it is set once and never changes.
        /// </summary>
        private readonly IDeserializerWithReadOnlyMemory<TKey> _keyWithMemory;
        private readonly IDeserializerWithReadOnlyMemory<TValue> _valueWithMemory;

        /// <summary>
        /// The 'as' casts run here, once per consumer, so each Poll reuses the results instead of
        /// testing the deserializer types on every call.
        /// </summary>
        private KafkaConsumer(NativeConsumer native, IDeserializer<TKey> keyDeserializer, IDeserializer<TValue> valueDeserializer)
        {
            _native = native;
            _keyDeserializer = keyDeserializer;
            _valueDeserializer = valueDeserializer;
            _keyWithHeaders = keyDeserializer as IDeserializerWithHeaders<TKey>;
            _valueWithHeaders = valueDeserializer as IDeserializerWithHeaders<TValue>;
            _keyWithMemory = keyDeserializer as IDeserializerWithReadOnlyMemory<TKey>;
            _valueWithMemory = valueDeserializer as IDeserializerWithReadOnlyMemory<TValue>;
        }

        /// <summary>
        /// Passes null for both deserializers, which leaves ConfiguredSerdes.Deserializers to
        /// settle them together with the configs.
        /// </summary>
        public static KafkaConsumer<TKey, TValue> Create(IReadOnlyDictionary<string, object> configs)
        {
            return Create(configs, null, null);
        }

        public static KafkaConsumer<TKey, TValue> Create(IReadOnlyDictionary<string, object> configs, IDeserializer<TKey> keyDeserializer, IDeserializer<TValue> valueDeserializer)
        {
            // The native consumer is built from serdes.Configs, not the caller's configs, and the
            // instance stores serdes.Key and serdes.Value rather than the arguments. Whatever the
            // resolution step returns is therefore what Poll uses.
            ConfiguredSerdes<IDeserializer<TKey>, IDeserializer<TValue>> serdes = ConfiguredSerdes.Deserializers(configs, keyDeserializer, valueDeserializer);
            var native = NativeConsumer.Create(serdes.Configs, false, serdes);
            return new KafkaConsumer<TKey, TValue>(native, serdes.Key, serdes.Value);
        }

        /// <summary>
        /// Resolves deserializers the same way as Create but builds the native side with
        /// NativeConsumer.CreateMock. That call takes the autoOffsetReset string and the serdes
        /// instead of serdes.Configs, so the configs reach the native side only through the serdes
        /// object.
        /// </summary>
        internal static KafkaConsumer<TKey, TValue> CreateOverMock(
            IReadOnlyDictionary<string, object> configs,
            IDeserializer<TKey> keyDeserializer,
            IDeserializer<TValue> valueDeserializer,
            string autoOffsetReset)
        {
            ConfiguredSerdes<IDeserializer<TKey>, IDeserializer<TValue>> serdes = ConfiguredSerdes.Deserializers(configs, keyDeserializer, valueDeserializer);
            var native = NativeConsumer.CreateMock(autoOffsetReset, false, serdes);
            return new KafkaConsumer<TKey, TValue>(native, serdes.Key, serdes.Value);
        }

        /// <summary>
        /// Gives internal code direct access to the wrapped native consumer, bypassing this
        /// wrapper's forwarding.
        /// </summary>
        internal NativeConsumer Native => _native;

        #region IConsumer<TKey, TValue>

        /// <summary>
        /// All six deserializer references go to the native side, which builds the ConsumerRecords.
        /// Passing the cast forms next to the plain ones lets it use a richer interface where one
        /// was found, since the cast fields are null otherwise.
        /// </summary>
        public ConsumerRecords<TKey, TValue> Poll(TimeSpan timeout)
        {
            return _native.PollTyped(timeout, _keyDeserializer, _keyWithHeaders, _keyWithMemory,
                _valueDeserializer, _valueWithHeaders, _valueWithMemory);
        }

        public void Subscribe(IReadOnlyCollection<string> topics)
        {
            // Subscription, assignment, pause and seek calls pass their arguments on unchanged;
            // any argument checks belong to the native consumer.
            _native.Subscribe(topics);
        }

        public void Subscribe(IReadOnlyCollection<string> topics, IConsumerRebalanceListener callback)
        {
            _native.Subscribe(topics, callback);
        }

        public void Subscribe(SubscriptionPattern pattern)
        {
            _native.Subscribe(pattern);
        }

        public void Subscribe(SubscriptionPattern pattern, IConsumerRebalanceListener callback)
        {
            _native.Subscribe(pattern, callback);
        }

        public void Unsubscribe()
        {
            _native.Unsubscribe();
        }

        public void Assign(IReadOnlyCollection<TopicPartition> partitions)
        {
            _native.Assign(partitions);
        }

        public void Pause(IReadOnlyCollection<TopicPartition> partitions)
        {
            _native.Pause(partitions);
        }

        public void Resume(IReadOnlyCollection<TopicPartition> partitions)
        {
            _native.Resume(partitions);
        }

        public void SeekToBeginning(IReadOnlyCollection<TopicPartition> partitions)
        {
            _native.SeekToBeginning(partitions);
        }

        public void SeekToEnd(IReadOnlyCollection<TopicPartition> partitions)
        {
            _native.SeekToEnd(partitions);
        }

        public long Position(TopicPartition partition)
        {
            return _native.Position(partition);
        }

        public long Position(TopicPartition partition, TimeSpan timeout)
        {
            return _native.Position(partition, timeout);
        }

        /// <summary>
        /// The overloads without offsets go to CommitSync, and the overloads with an offsets
        /// dictionary go to the separate CommitSyncOffsets.
        /// </summary>
        public void Commit()
        {
            _native.CommitSync();
        }

        public void Commit(TimeSpan timeout)
        {
            _native.CommitSync(timeout);
        }

        public void Commit(IReadOnlyDictionary<TopicPartition, OffsetAndMetadata> offsets)
        {
            _native.CommitSyncOffsets(offsets);
        }

        public void Commit(IReadOnlyDictionary<TopicPartition, OffsetAndMetadata> offsets, TimeSpan timeout)
        {
            _native.CommitSyncOffsets(offsets, timeout);
        }

        /// <summary>
        /// Query methods return the native result as is; no copying or wrapping happens here.
        /// </summary>
        public IReadOnlyDictionary<TopicPartition, OffsetAndMetadata> Committed(IReadOnlyCollection<TopicPartition> partitions)
        {
            return _native.Committed(partitions);
        }

        public IReadOnlyDictionary<TopicPartition, OffsetAndMetadata> Committed(IReadOnlyCollection<TopicPartition> partitions, TimeSpan timeout)
        {
            return _native.Committed(partitions, timeout);
        }

        public IReadOnlyDictionary<TopicPartition, OffsetAndTimestamp> OffsetsForTimes(IReadOnlyDictionary<TopicPartition, long> timestampsToSearch)
        {
            return _native.OffsetsForTimes(timestampsToSearch);
        }

        public IReadOnlyDictionary<TopicPartition, OffsetAndTimestamp> OffsetsForTimes(IReadOnlyDictionary<TopicPartition, long> timestampsToSearch, TimeSpan timeout)
        {
            return _native.OffsetsForTimes(timestampsToSearch, timeout);
        }

        public IReadOnlyDictionary<TopicPartition, long> BeginningOffsets(IReadOnlyCollection<TopicPartition> partitions)
        {
            return _native.BeginningOffsets(partitions);
        }

        public IReadOnlyDictionary<TopicPartition, long> BeginningOffsets(IReadOnlyCollection<TopicPartition> partitions, TimeSpan timeout)
        {
            return _native.BeginningOffsets(partitions, timeout);
        }

        public IReadOnlyDictionary<TopicPartition, long> EndOffsets(IReadOnlyCollection<TopicPartition> partitions)
        {
            return _native.EndOffsets(partitions);
        }

        public IReadOnlyDictionary<TopicPartition, long> EndOffsets(IReadOnlyCollection<TopicPartition> partitions, TimeSpan timeout)
        {
            return _native.EndOffsets(partitions, timeout);
        }

        public IReadOnlyList<PartitionInfo> PartitionsFor(string topic)
        {
            return _native.PartitionsFor(topic);
        }

        public IReadOnlyList<PartitionInfo> PartitionsFor(string topic, TimeSpan timeout)
        {
            return _native.PartitionsFor(topic, timeout);
        }

        public IReadOnlyDictionary<string, IReadOnlyList<PartitionInfo>> ListTopics()
        {
            return _native.ListTopics();
        }

        public IReadOnlyDictionary<string, IReadOnlyList<PartitionInfo>> ListTopics(TimeSpan timeout)
        {
            return _native.ListTopics(timeout);
        }

        /// <summary>
        /// Close maps to CloseSync; Dispose further down calls the native Dispose, so the two reach
        /// different native members.
        /// </summary>
        public void Close()
        {
            _native.CloseSync();
        }

        public void Close(CloseOptions option)
        {
            _native.CloseSync(option);
        }

        public void Seek(TopicPartition partition, long offset)
        {
            _native.Seek(partition, offset);
        }

        /// <summary>
        /// Seeking to an OffsetAndMetadata uses the native SeekWithMetadata entry, separate from
        /// the plain offset Seek.
        /// </summary>
        public void Seek(TopicPartition partition, OffsetAndMetadata offsetAndMetadata)
        {
            _native.SeekWithMetadata(partition, offsetAndMetadata);
        }

        public long? CurrentLag(TopicPartition topicPartition)
        {
            return _native.CurrentLag(topicPartition);
        }

        /// <summary>
        /// Forwarded directly; how it interrupts a blocking call depends on the native consumer.
        /// </summary>
        public void Wakeup()
        {
            _native.Wakeup();
        }

        public IConsumerGroupMetadata GroupMetadata()
        {
            return _native.GroupMetadata();
        }

        public IReadOnlyCollection<TopicPartition> Assignment()
        {
            return _native.Assignment();
        }

        public IReadOnlyCollection<string> Subscription()
        {
            return _native.Subscription();
        }

        public IReadOnlyCollection<TopicPartition> Paused()
        {
            return _native.Paused();
        }

        public void EnforceRebalance()
        {
            // The parameterless form passes a null reason to the same native method that the
            // reason overload uses.
            _native.EnforceRebalance(null);
        }

        public void EnforceRebalance(string reason)
        {
            _native.EnforceRebalance(reason);
        }

        /// <summary>
        /// Each asynchronous commit overload maps to the CommitAsync overload with the same
        /// arguments. Whether a callback runs is decided on the native side.
        /// </summary>
        public void CommitAsync()
        {
            _native.CommitAsync();
        }

        public void CommitAsync(IOffsetCommitCallback callback)
        {
            _native.CommitAsync(callback);
        }

        public void CommitAsync(IReadOnlyDictionary<TopicPartition, OffsetAndMetadata> offsets, IOffsetCommitCallback callback)
        {
            _native.CommitAsync(offsets, callback);
        }

        public IReadOnlyDictionary<MetricName, IMetric> Metrics()
        {
            return _native.Metrics();
        }

        /// <summary>
        /// Releases the native consumer by forwarding Dispose; this wrapper holds nothing else to
        /// release.
        /// </summary>
        public void Dispose()
        {
            _native.Dispose();
        }

        #endregion
    }
}
