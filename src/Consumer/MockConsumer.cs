using System;
using System.Collections.Generic;
using Confluent.Kafka.Common;
using Confluent.Kafka.Common.Errors;
using Confluent.Kafka.Internal;

namespace Confluent.Kafka.Consumer
{
    /// <summary>
    ///     A consumer that does not communicate with a Kafka cluster. Everything
    ///     it does runs in process, for test purposes.
    /// </summary>
    public sealed class MockConsumer<TKey, TValue> : IConsumer<TKey, TValue>
    {
        //
        // Backed by a native client in mock mode. Records are resolved to
        // typed .NET objects through MockRecordSlots.
        //

        private readonly NativeConsumer _native;
        /// <summary>
        /// One slot table per consumer. AddRecord, Poll, Rebalance and LosePartitions all resolve
        /// records through this same instance.
        /// </summary>
        private readonly MockRecordSlots<TKey, TValue> _slots = new MockRecordSlots<TKey, TValue>();

        /// <param name="offsetResetStrategy">
        ///     "earliest", "latest" or "none": how the mock positions a
        ///     partition with no committed offset.
        /// </param>
        public MockConsumer(string offsetResetStrategy)
        {
            // The second argument is always false for mocks built here. offsetResetStrategy is
            // handed on unchecked, so a value other than the three listed is only caught, if at
            // all, by the native mock.
            _native = NativeConsumer.CreateMock(offsetResetStrategy, false);
            // When the native mock is torn down, the record slots are
            // released with it.
            _native.OnTornDown(_slots.Clear);
        }

        /// <summary>
        /// Typed keys and values come back out of the native mock only because Poll reads the same
        /// slot table that AddRecord filled.
        /// </summary>
        public ConsumerRecords<TKey, TValue> Poll(TimeSpan timeout)
        {
            return _native.PollResolved<TKey, TValue>(timeout, _slots);
        }

        //
        // Subscription and assignment
        //

        public void Subscribe(IReadOnlyCollection<string> topics) => _native.Subscribe(topics);

        /// <summary>
        /// This listener is the one that Rebalance and LosePartitions notify in tests.
        /// </summary>
        public void Subscribe(IReadOnlyCollection<string> topics, IConsumerRebalanceListener callback)
            => _native.Subscribe(topics, callback);

        /// <summary>
        /// Pattern subscriptions replace topic lists in the same native mock, so Subscription()
        /// reflects whichever call came last.
        /// </summary>
        public void Subscribe(SubscriptionPattern pattern) => _native.Subscribe(pattern);

        public void Subscribe(SubscriptionPattern pattern, IConsumerRebalanceListener callback)
            => _native.Subscribe(pattern, callback);

        public void Unsubscribe() => _native.Unsubscribe();

        public void Assign(IReadOnlyCollection<TopicPartition> partitions) => _native.Assign(partitions);


        //
        // Positions and pausing
        //

        public void Pause(IReadOnlyCollection<TopicPartition> partitions) => _native.Pause(partitions);

        public void Resume(IReadOnlyCollection<TopicPartition> partitions) => _native.Resume(partitions);

        public void SeekToBeginning(IReadOnlyCollection<TopicPartition> partitions)
            => _native.SeekToBeginning(partitions);

        public void SeekToEnd(IReadOnlyCollection<TopicPartition> partitions) => _native.SeekToEnd(partitions);

        public long Position(TopicPartition partition) => _native.Position(partition);

        public long Position(TopicPartition partition, TimeSpan timeout) => _native.Position(partition, timeout);


        //
        // Committed offsets
        //

        public void Commit() => _native.CommitSync();

        /// <summary>
        /// A failure set with SetOffsetsException is raised by the next commit, whichever of these
        /// overloads makes it.
        /// </summary>
        public void Commit(TimeSpan timeout) => _native.CommitSync(timeout);

        /// <summary>
        /// Commits exactly the given offsets, not the current positions.
        /// </summary>
        public void Commit(IReadOnlyDictionary<TopicPartition, OffsetAndMetadata> offsets)
            => _native.CommitSyncOffsets(offsets);

        public void Commit(IReadOnlyDictionary<TopicPartition, OffsetAndMetadata> offsets, TimeSpan timeout)
            => _native.CommitSyncOffsets(offsets, timeout);

        public IReadOnlyDictionary<TopicPartition, OffsetAndMetadata> Committed(
            IReadOnlyCollection<TopicPartition> partitions) => _native.Committed(partitions);

        public IReadOnlyDictionary<TopicPartition, OffsetAndMetadata> Committed(
            IReadOnlyCollection<TopicPartition> partitions, TimeSpan timeout) => _native.Committed(partitions, timeout);


        //
        // Offsets for times and watermarks
        //

        public IReadOnlyDictionary<TopicPartition, OffsetAndTimestamp> OffsetsForTimes(
            IReadOnlyDictionary<TopicPartition, long> timestampsToSearch)
            => _native.OffsetsForTimes(timestampsToSearch);

        public IReadOnlyDictionary<TopicPartition, OffsetAndTimestamp> OffsetsForTimes(
            IReadOnlyDictionary<TopicPartition, long> timestampsToSearch, TimeSpan timeout)
            => _native.OffsetsForTimes(timestampsToSearch, timeout);

        public IReadOnlyDictionary<TopicPartition, long> BeginningOffsets(IReadOnlyCollection<TopicPartition> partitions)
            => _native.BeginningOffsets(partitions);

        public IReadOnlyDictionary<TopicPartition, long> BeginningOffsets(IReadOnlyCollection<TopicPartition> partitions,
            TimeSpan timeout) => _native.BeginningOffsets(partitions, timeout);

        public IReadOnlyDictionary<TopicPartition, long> EndOffsets(IReadOnlyCollection<TopicPartition> partitions)
            => _native.EndOffsets(partitions);

        public IReadOnlyDictionary<TopicPartition, long> EndOffsets(IReadOnlyCollection<TopicPartition> partitions,
            TimeSpan timeout) => _native.EndOffsets(partitions, timeout);


        //
        // Partition and topic metadata
        //

        public IReadOnlyList<PartitionInfo> PartitionsFor(string topic) => _native.PartitionsFor(topic);

        public IReadOnlyList<PartitionInfo> PartitionsFor(string topic, TimeSpan timeout)
            => _native.PartitionsFor(topic, timeout);

        public IReadOnlyDictionary<string, IReadOnlyList<PartitionInfo>> ListTopics() => _native.ListTopics();

        public IReadOnlyDictionary<string, IReadOnlyList<PartitionInfo>> ListTopics(TimeSpan timeout)
            => _native.ListTopics(timeout);


        //
        // Leaving
        //

        public void Close() => _native.CloseSync();

        /// <summary>
        /// The options pass straight through; this class does not interpret them.
        /// </summary>
        public void Close(CloseOptions option) => _native.CloseSync(option);


        //
        // Position, lag, wakeup and group membership
        //

        public void Seek(TopicPartition partition, long offset) => _native.Seek(partition, offset);

        /// <summary>
        /// Goes through SeekWithMetadata rather than Seek, so the whole OffsetAndMetadata reaches
        /// the native mock, not only its offset.
        /// </summary>
        public void Seek(TopicPartition partition, OffsetAndMetadata offsetAndMetadata)
            => _native.SeekWithMetadata(partition, offsetAndMetadata);

        /// <summary>
        /// Nullable result: callers must handle the case where no lag value is returned.
        /// </summary>
        public long? CurrentLag(TopicPartition topicPartition) => _native.CurrentLag(topicPartition);

        public void Wakeup() => _native.Wakeup();

        public IConsumerGroupMetadata GroupMetadata() => _native.GroupMetadata();

        public IReadOnlyCollection<TopicPartition> Assignment() => _native.Assignment();

        public IReadOnlyCollection<string> Subscription() => _native.Subscription();

        public IReadOnlyCollection<TopicPartition> Paused() => _native.Paused();


        //
        // Asynchronous operations
        //

        public void EnforceRebalance() => _native.EnforceRebalance(null);

        /// <summary>
        /// The parameterless overload passes a null reason; this one passes the caller's text
        /// unchanged.
        /// </summary>
        public void EnforceRebalance(string reason)
            => _native.EnforceRebalance(reason);

        public void CommitAsync() => _native.CommitAsync();

        public void CommitAsync(IOffsetCommitCallback callback) => _native.CommitAsync(callback);

        public void CommitAsync(IReadOnlyDictionary<TopicPartition, OffsetAndMetadata> offsets,
            IOffsetCommitCallback callback) => _native.CommitAsync(offsets, callback);


        //
        // Metrics
        //

        public IReadOnlyDictionary<MetricName, IMetric> Metrics() => _native.Metrics();


        //
        // Test hooks: the state the native mock keeps and the records and
        // failures the next polls return.
        //

        /// <summary>
        ///     Updates the native mock's record of the beginning (earliest)
        ///     offsets.
        /// </summary>
        public void UpdateBeginningOffsets(IReadOnlyDictionary<TopicPartition, long> newOffsets)
            => _native.UpdateBeginningOffsets(newOffsets);

        /// <summary>
        ///     Updates the native mock's record of the log end (latest) offsets.
        /// </summary>
        public void UpdateEndOffsets(IReadOnlyDictionary<TopicPartition, long> newOffsets)
            => _native.UpdateEndOffsets(newOffsets);

        /// <summary>
        ///     Updates the native mock's record of the partitions a topic has.
        /// </summary>
        public void UpdatePartitions(string topic, IReadOnlyList<PartitionInfo> partitions)
            => _native.UpdatePartitions(topic, partitions);

        /// <summary>
        ///     Adds a record that the next poll returns.
        /// </summary>
        public void AddRecord(ConsumerRecord<TKey, TValue> record)
            => _native.AddRecord(record, _slots);

        /// <summary>
        ///     The next poll throws this exception instead.
        /// </summary>
        public void SetPollException(KafkaException exception) => _native.SetPollException(exception);

        /// <summary>
        ///     The next commit or offsets request fails with this exception.
        /// </summary>
        public void SetOffsetsException(KafkaException exception) => _native.SetOffsetsException(exception);

        /// <summary>
        ///     Updates the native mock's record of the duration offsets.
        /// </summary>
        public void UpdateDurationOffsets(IReadOnlyDictionary<TopicPartition, long> newOffsets)
            => _native.UpdateDurationOffsets(newOffsets);

        /// <summary>
        ///     Schedules a poll task that does nothing.
        /// </summary>
        public void ScheduleNopPollTask() => _native.ScheduleNopPollTask();

        /// <summary>
        ///     Sets the maximum number of records a poll returns.
        /// </summary>
        public void SetMaxPollRecords(long maxPollRecords) => _native.SetMaxPollRecords(maxPollRecords);

        /// <summary>
        ///     The timeout the most recent poll was made with, or null
        ///     if the consumer never polled.
        /// </summary>
        public TimeSpan? LastPollTimeout() => _native.LastPollTimeout();

        /// <summary>
        ///     Whether the mock consumer has been closed.
        /// </summary>
        public bool Closed() => _native.MockClosed();

        /// <summary>
        ///     Revokes the current assignment and assigns a new one, notifying
        ///     the registered rebalance listener.
        /// </summary>
        public void Rebalance(IReadOnlyCollection<TopicPartition> newAssignment)
            => _native.Rebalance(newAssignment, _slots);

        /// <summary>
        ///     Simulates the loss of the named partitions without an offset
        ///     commit.
        /// </summary>
        public void LosePartitions(IReadOnlyCollection<TopicPartition> partitionsLost)
            => _native.LosePartitions(partitionsLost, _slots);

        /// <summary>
        /// Frees the native mock. The slot table is cleared by the teardown hook registered in the
        /// constructor, not here.
        /// </summary>
        public void Dispose()
        {
            _native.Dispose();
        }
    }
}
