using System;
using System.Collections.Generic;
using Confluent.Kafka.Common;

namespace Confluent.Kafka.Consumer
{
    /// <summary>
    ///     The public surface shared by <see cref="KafkaConsumer{TKey,TValue}"/> and
    ///     <see cref="MockConsumer{TKey,TValue}"/>.
    /// </summary>
    public interface IConsumer<TKey, TValue> : IDisposable
    {
        /// <summary>
        ///     Fetches records from the assigned or subscribed partitions, waiting up to the timeout when none
        ///     are available.
        /// </summary>
        ConsumerRecords<TKey, TValue> Poll(TimeSpan timeout);

        /// <summary>
        ///     Subscribes to the given topics.
        /// </summary>
        void Subscribe(IReadOnlyCollection<string> topics);

        /// <summary>
        ///     Subscribes to the given topics; the listener is told of the partitions revoked and assigned.
        /// </summary>
        void Subscribe(IReadOnlyCollection<string> topics, IConsumerRebalanceListener callback);

        /// <summary>
        ///     Subscribes to the topics matching the pattern.
        /// </summary>
        void Subscribe(SubscriptionPattern pattern);

        /// <summary>
        ///     Subscribes to the topics matching the pattern; the listener is told of the partitions revoked and
        ///     assigned.
        /// </summary>
        void Subscribe(SubscriptionPattern pattern, IConsumerRebalanceListener callback);

        /// <summary>
        ///     Drops the subscription and the partitions assigned through it.
        /// </summary>
        void Unsubscribe();

        /// <summary>
        ///     Assigns the given partitions to the consumer by hand.
        /// </summary>
        void Assign(IReadOnlyCollection<TopicPartition> partitions);

        /// <summary>
        ///     Stops fetching from the given partitions.
        /// </summary>
        void Pause(IReadOnlyCollection<TopicPartition> partitions);

        /// <summary>
        ///     Resumes fetching from the given paused partitions.
        /// </summary>
        void Resume(IReadOnlyCollection<TopicPartition> partitions);

        /// <summary>
        ///     Moves the position of the given partitions to their first offset.
        /// </summary>
        void SeekToBeginning(IReadOnlyCollection<TopicPartition> partitions);

        /// <summary>
        ///     Moves the position of the given partitions to their end.
        /// </summary>
        void SeekToEnd(IReadOnlyCollection<TopicPartition> partitions);

        /// <summary>
        ///     The offset of the next record that will be fetched from the partition.
        /// </summary>
        long Position(TopicPartition partition);

        /// <summary>
        ///     The offset of the next record that will be fetched from the partition, waiting up to the timeout.
        /// </summary>
        long Position(TopicPartition partition, TimeSpan timeout);

        /// <summary>
        ///     Commits the current positions of the assigned partitions.
        /// </summary>
        void Commit();

        /// <summary>
        ///     Commits the current positions of the assigned partitions, waiting up to the timeout.
        /// </summary>
        void Commit(TimeSpan timeout);

        /// <summary>
        ///     Commits the given offsets.
        /// </summary>
        void Commit(IReadOnlyDictionary<TopicPartition, OffsetAndMetadata> offsets);

        /// <summary>
        ///     Commits the given offsets, waiting up to the timeout.
        /// </summary>
        void Commit(IReadOnlyDictionary<TopicPartition, OffsetAndMetadata> offsets, TimeSpan timeout);

        /// <summary>
        ///     The last committed offsets of the given partitions; a partition with none maps to null.
        /// </summary>
        IReadOnlyDictionary<TopicPartition, OffsetAndMetadata> Committed(IReadOnlyCollection<TopicPartition> partitions);

        /// <summary>
        ///     The last committed offsets of the given partitions, waiting up to the timeout; a partition with
        ///     none maps to null.
        /// </summary>
        IReadOnlyDictionary<TopicPartition, OffsetAndMetadata> Committed(IReadOnlyCollection<TopicPartition> partitions, TimeSpan timeout);

        /// <summary>
        ///     For each partition, the earliest offset whose timestamp is at least the given timestamp.
        /// </summary>
        IReadOnlyDictionary<TopicPartition, OffsetAndTimestamp> OffsetsForTimes(IReadOnlyDictionary<TopicPartition, long> timestampsToSearch);

        /// <summary>
        ///     For each partition, the earliest offset whose timestamp is at least the given timestamp, waiting
        ///     up to the timeout.
        /// </summary>
        IReadOnlyDictionary<TopicPartition, OffsetAndTimestamp> OffsetsForTimes(IReadOnlyDictionary<TopicPartition, long> timestampsToSearch, TimeSpan timeout);

        /// <summary>
        ///     The first offset of each of the given partitions.
        /// </summary>
        IReadOnlyDictionary<TopicPartition, long> BeginningOffsets(IReadOnlyCollection<TopicPartition> partitions);

        /// <summary>
        ///     The first offset of each of the given partitions, waiting up to the timeout.
        /// </summary>
        IReadOnlyDictionary<TopicPartition, long> BeginningOffsets(IReadOnlyCollection<TopicPartition> partitions, TimeSpan timeout);

        /// <summary>
        ///     The end offset of each of the given partitions.
        /// </summary>
        IReadOnlyDictionary<TopicPartition, long> EndOffsets(IReadOnlyCollection<TopicPartition> partitions);

        /// <summary>
        ///     The end offset of each of the given partitions, waiting up to the timeout.
        /// </summary>
        IReadOnlyDictionary<TopicPartition, long> EndOffsets(IReadOnlyCollection<TopicPartition> partitions, TimeSpan timeout);

        /// <summary>
        ///     The partitions of the topic.
        /// </summary>
        IReadOnlyList<PartitionInfo> PartitionsFor(string topic);

        /// <summary>
        ///     The partitions of the topic, waiting up to the timeout.
        /// </summary>
        IReadOnlyList<PartitionInfo> PartitionsFor(string topic, TimeSpan timeout);

        /// <summary>
        ///     The partitions of every topic the consumer may read.
        /// </summary>
        IReadOnlyDictionary<string, IReadOnlyList<PartitionInfo>> ListTopics();

        /// <summary>
        ///     The partitions of every topic the consumer may read, waiting up to the timeout.
        /// </summary>
        IReadOnlyDictionary<string, IReadOnlyList<PartitionInfo>> ListTopics(TimeSpan timeout);

        /// <summary>
        ///     Closes the consumer.
        /// </summary>
        void Close();

        /// <summary>
        ///     Closes the consumer with the given options.
        /// </summary>
        void Close(CloseOptions option);

        /// <summary>
        ///     Sets the offset the next poll fetches from for the partition.
        /// </summary>
        void Seek(TopicPartition partition, long offset);

        /// <summary>
        ///     Sets the offset the next poll fetches from for the partition.
        /// </summary>
        void Seek(TopicPartition partition, OffsetAndMetadata offsetAndMetadata);

        /// <summary>
        ///     The number of records between the position and the end of the partition, or null if unknown.
        /// </summary>
        long? CurrentLag(TopicPartition topicPartition);

        /// <summary>
        ///     Makes the current or next blocking call of the consumer throw, from any thread.
        /// </summary>
        void Wakeup();

        /// <summary>
        ///     The consumer's group metadata.
        /// </summary>
        IConsumerGroupMetadata GroupMetadata();

        /// <summary>
        ///     The partitions currently assigned to the consumer.
        /// </summary>
        IReadOnlyCollection<TopicPartition> Assignment();

        /// <summary>
        ///     The topics the consumer is subscribed to.
        /// </summary>
        IReadOnlyCollection<string> Subscription();

        /// <summary>
        ///     The partitions currently paused.
        /// </summary>
        IReadOnlyCollection<TopicPartition> Paused();

        /// <summary>
        ///     Asks the group to rebalance.
        /// </summary>
        void EnforceRebalance();

        /// <summary>
        ///     Asks the group to rebalance, giving the reason.
        /// </summary>
        void EnforceRebalance(string reason);

        /// <summary>
        ///     Commits the current positions of the assigned partitions without waiting.
        /// </summary>
        void CommitAsync();

        /// <summary>
        ///     Commits the current positions of the assigned partitions without waiting; the callback is told of
        ///     the outcome.
        /// </summary>
        void CommitAsync(IOffsetCommitCallback callback);

        /// <summary>
        ///     Commits the given offsets without waiting; the callback is told of the outcome.
        /// </summary>
        void CommitAsync(IReadOnlyDictionary<TopicPartition, OffsetAndMetadata> offsets, IOffsetCommitCallback callback);

        /// <summary>
        ///     The consumer's metrics.
        /// </summary>
        IReadOnlyDictionary<MetricName, IMetric> Metrics();
    }
}
