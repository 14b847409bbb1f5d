/*
 * Picks the options object that goes with each admin request, based on its input. Every method
 * returns the caller's options untouched when they are non-null. Otherwise it returns a fresh
 * default options instance when the input is non-null and passes that method's test, and null in
 * every other case. The tests are: an empty collection, names or ids that are all empty, a filter
 * reporting IsUnknown, a blank feature key, or a malformed partition. The private Any* helpers
 * stop at the first entry that counts, so one such entry is enough to decide the result.
 */
using System;
using System.Collections.Generic;
using Confluent.Kafka.Admin;
using Confluent.Kafka.Common;
using Confluent.Kafka.Common.Acl;
using Confluent.Kafka.Common.Config;

namespace Confluent.Kafka.Internal
{
    /// <summary>
    /// Stateless. Every method reads only its arguments, except CreateTopics, which also rewrites
    /// its ref argument.
    /// </summary>
    internal static class AdminEarlyReturns
    {
        /// <summary>
        /// When options are null and newTopics is non-null, the ref argument is replaced by a List
        /// copy before the scan, so the caller continues with that copy whatever the result. A
        /// topic counts only when it is non-null and Name() is non-empty. For example, [null, a
        /// topic with an empty name] gives new CreateTopicsOptions, while a single named topic
        /// gives null.
        /// </summary>
        internal static CreateTopicsOptions CreateTopics(ref IReadOnlyCollection<NewTopic> newTopics,
                                                         CreateTopicsOptions options)
        {
            if (options != null || newTopics == null)
            {
                return options;
            }

            List<NewTopic> list = new List<NewTopic>(newTopics);
            newTopics = list;
            bool hasTopicName = list.Exists(topic => topic != null && !string.IsNullOrEmpty(topic.Name()));
            return hasTopicName ? null : new CreateTopicsOptions();
        }

        /// <summary>
        /// A null topics, or any non-null non-empty name, gives null. An empty list, or one like
        /// ["", null], gives new DeleteTopicsOptions.
        /// </summary>
        internal static DeleteTopicsOptions DeleteTopics(IReadOnlyCollection<string> topics, DeleteTopicsOptions options)
        {
            DeleteTopicsOptions effective = options;
            if (options == null)
            {
                if (topics == null || AnyTopicName(topics))
                {
                    return null;
                }

                effective = new DeleteTopicsOptions();
            }

            return effective;
        }

        /// <summary>
        /// Tries the name form first and the id form second. A null topics, or a collection of
        /// neither type, fails both type tests and gives null. Ids count when they are not equal to
        /// Uuid.ZERO_UUID, so an id collection holding only that value gives new
        /// DeleteTopicsOptions.
        /// </summary>
        internal static DeleteTopicsOptions DeleteTopics(TopicCollection topics, DeleteTopicsOptions options)
        {
            DeleteTopicsOptions effective = options;
            if (options == null)
            {
                // A null TopicNames() counts as having a name, so such a collection does not
                // qualify here.
                bool onlyOmittableNames = topics is TopicCollection.TopicNameCollection
                    && !AnyTopicName(((TopicCollection.TopicNameCollection)topics).TopicNames());
                if (!onlyOmittableNames)
                {
                    bool onlyOmittableIds = topics is TopicCollection.TopicIdCollection
                        && !AnyTopicId(((TopicCollection.TopicIdCollection)topics).TopicIds());
                    if (!onlyOmittableIds)
                    {
                        return null;
                    }
                }

                effective = new DeleteTopicsOptions();
            }

            return effective;
        }

        internal static DescribeTopicsOptions DescribeTopics(IReadOnlyCollection<string> topicNames,
                                                             DescribeTopicsOptions options)
        {
            DescribeTopicsOptions effective = options;
            if (options == null)
            {
                if (topicNames == null || AnyTopicName(topicNames))
                {
                    return null;
                }

                effective = new DescribeTopicsOptions();
            }

            return effective;
        }

        /// <summary>
        /// Unlike the DeleteTopics overload, only a name collection can qualify. When options are
        /// null, an id collection gives null whatever ids it holds.
        /// </summary>
        internal static DescribeTopicsOptions DescribeTopics(TopicCollection topics, DescribeTopicsOptions options)
        {
            DescribeTopicsOptions effective = options;
            if (options == null)
            {
                bool onlyOmittableNames = topics is TopicCollection.TopicNameCollection
                    && !AnyTopicName(((TopicCollection.TopicNameCollection)topics).TopicNames());
                if (!onlyOmittableNames)
                {
                    return null;
                }

                effective = new DescribeTopicsOptions();
            }

            return effective;
        }

        /// <summary>
        /// The test runs the opposite way to the topic methods: a non-null filter whose IsUnknown()
        /// is false gives null, and only a filter reporting IsUnknown() gives new
        /// DescribeAclsOptions.
        /// </summary>
        internal static DescribeAclsOptions DescribeAcls(AclBindingFilter filter, DescribeAclsOptions options)
        {
            DescribeAclsOptions effective = options;
            if (options == null)
            {
                if (filter == null || !filter.IsUnknown())
                {
                    return null;
                }

                effective = new DescribeAclsOptions();
            }

            return effective;
        }

        /// <summary>
        /// Only an empty collection yields fresh options; a null one, or one holding a single
        /// resource, gives null. IncrementalAlterConfigs, DescribeLogDirs, AlterReplicaLogDirs,
        /// DescribeReplicaLogDirs and CreatePartitions all apply this same Count test.
        /// </summary>
        internal static DescribeConfigsOptions DescribeConfigs(IReadOnlyCollection<ConfigResource> resources,
                                                               DescribeConfigsOptions options)
        {
            DescribeConfigsOptions effective = options;
            if (options == null)
            {
                if (resources == null || resources.Count != 0)
                {
                    return null;
                }

                effective = new DescribeConfigsOptions();
            }

            return effective;
        }

        internal static AlterConfigsOptions IncrementalAlterConfigs(
            IReadOnlyDictionary<ConfigResource, IReadOnlyCollection<AlterConfigOp>> configs,
            AlterConfigsOptions options)
        {
            AlterConfigsOptions effective = options;
            if (options == null)
            {
                if (configs == null || configs.Count != 0)
                {
                    return null;
                }

                effective = new AlterConfigsOptions();
            }

            return effective;
        }

        internal static DescribeLogDirsOptions DescribeLogDirs(IReadOnlyCollection<int> brokers,
                                                               DescribeLogDirsOptions options)
        {
            DescribeLogDirsOptions effective = options;
            if (options == null)
            {
                if (brokers == null || brokers.Count != 0)
                {
                    return null;
                }

                effective = new DescribeLogDirsOptions();
            }

            return effective;
        }

        internal static AlterReplicaLogDirsOptions AlterReplicaLogDirs(
            IReadOnlyDictionary<TopicPartitionReplica, string> replicaAssignment,
            AlterReplicaLogDirsOptions options)
        {
            AlterReplicaLogDirsOptions effective = options;
            if (options == null)
            {
                if (replicaAssignment == null || replicaAssignment.Count != 0)
                {
                    return null;
                }

                effective = new AlterReplicaLogDirsOptions();
            }

            return effective;
        }

        internal static DescribeReplicaLogDirsOptions DescribeReplicaLogDirs(
            IReadOnlyCollection<TopicPartitionReplica> replicas,
            DescribeReplicaLogDirsOptions options)
        {
            DescribeReplicaLogDirsOptions effective = options;
            if (options == null)
            {
                if (replicas == null || replicas.Count != 0)
                {
                    return null;
                }

                effective = new DescribeReplicaLogDirsOptions();
            }

            return effective;
        }

        internal static CreatePartitionsOptions CreatePartitions(
            IReadOnlyDictionary<string, NewPartitions> newPartitions, CreatePartitionsOptions options)
        {
            CreatePartitionsOptions effective = options;
            if (options == null)
            {
                if (newPartitions == null || newPartitions.Count != 0)
                {
                    return null;
                }

                effective = new CreatePartitionsOptions();
            }

            return effective;
        }

        /// <summary>
        /// The opposite of the Count-based methods: an empty collection gives null. Fresh options
        /// come only when some entry is null, has a null or empty Topic(), or has a negative
        /// Partition(). For example, [("t", 0), ("t", -1)] gives new options.
        /// </summary>
        internal static ListPartitionReassignmentsOptions ListPartitionReassignments(
            IReadOnlyCollection<TopicPartition> partitions,
            ListPartitionReassignmentsOptions options)
        {
            ListPartitionReassignmentsOptions effective = options;
            if (options == null)
            {
                if (partitions == null || !AnyInvalidPartition(partitions))
                {
                    return null;
                }

                effective = new ListPartitionReassignmentsOptions();
            }

            return effective;
        }

        /// <summary>
        /// Fresh options come for an empty dictionary, or for a non-empty one with at least one key
        /// that JavaText.IsBlank accepts. A null dictionary, or one whose keys are all rejected by
        /// IsBlank, gives null.
        /// </summary>
        internal static UpdateFeaturesOptions UpdateFeatures(
            IReadOnlyDictionary<string, FeatureUpdate> featureUpdates,
            UpdateFeaturesOptions options)
        {
            UpdateFeaturesOptions effective = options;
            if (options == null)
            {
                if (featureUpdates == null || (featureUpdates.Count != 0 && !AnyBlankFeature(featureUpdates.Keys)))
                {
                    return null;
                }

                effective = new UpdateFeaturesOptions();
            }

            return effective;
        }

        /// <summary>
        /// Stops at the first key JavaText.IsBlank accepts; an empty sequence gives false.
        /// </summary>
        private static bool AnyBlankFeature(IEnumerable<string> features)
        {
            foreach (string feature in features)
            {
                if (JavaText.IsBlank(feature))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Whether any of the names is non-empty. A null sequence counts as having one.
        /// </summary>
        private static bool AnyTopicName(IEnumerable<string> names)
        {
            if (names == null)
            {
                return true;
            }

            foreach (string name in names)
            {
                if (!string.IsNullOrEmpty(name))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Whether any identifier is significant, with the same null handling as <see cref="AnyTopicName"/>.
        /// </summary>
        private static bool AnyTopicId(IEnumerable<Uuid> ids)
        {
            if (ids == null)
            {
                return true;
            }

            foreach (Uuid id in ids)
            {
                if (!id.Equals(Uuid.ZERO_UUID))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Unlike AnyTopicName, this helper has no null guard; its only caller checks partitions
        /// for null before calling it.
        /// </summary>
        private static bool AnyInvalidPartition(IEnumerable<TopicPartition> partitions)
        {
            foreach (TopicPartition partition in partitions)
            {
                if (partition == null || string.IsNullOrEmpty(partition.Topic()) || partition.Partition() < 0)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
