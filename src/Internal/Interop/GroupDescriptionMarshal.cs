/*
 * Converts native admin results for group listings and group descriptions into the public model
 * objects. CopyOutListings and CopyOutErrors walk a native list by index and leave that list
 * handle to the caller. The two description readers call one getter per field, each checked by
 * ThrowIfFfiFailed before the next runs. Member lists are copied and destroyed as soon as they are
 * read, while authorized-operations and topic-partition handles go straight to the other marshals'
 * CopyOutAndDestroy methods. Raw epochs and flags become nullable values through OptionalEpoch and
 * sign checks.
 */
using System;
using System.Collections.Generic;
using Confluent.Kafka.Admin;
using Confluent.Kafka.Common;
using Confluent.Kafka.Common.Acl;

namespace Confluent.Kafka.Internal.Interop
{
    // Pulls describe-consumer-groups / describe-classic-groups /
    // list-groups results out of the opaque FFI handles into the public
    // model classes. Consumer and classic descriptions are separate
    // concrete shapes.
    internal static class GroupDescriptionMarshal
    {
        internal static IReadOnlyCollection<GroupListing> CopyOutListings(IntPtr list)
        {
            // The list handle is only read here; nothing in this method frees it.
            IntPtr error = IntPtr.Zero;
            int size = NativeMethods.ListSize(list, ref error);
            KafkaException.ThrowIfFfiFailed(ref error);
            var listings = new List<GroupListing>(size);
            for (int i = 0; i < size; i++)
            {
                IntPtr listing = NativeMethods.ListGet(list, i, ref error);
                KafkaException.ThrowIfFfiFailed(ref error);
                listings.Add(CopyOutListing(listing));
            }
            return listings;
        }

        internal static IReadOnlyCollection<Exception> CopyOutErrors(IntPtr list)
        {
            IntPtr error = IntPtr.Zero;
            int size = NativeMethods.ListSize(list, ref error);
            KafkaException.ThrowIfFfiFailed(ref error);
            var errors = new List<Exception>(size);
            for (int i = 0; i < size; i++)
            {
                IntPtr kafkaError = NativeMethods.ListGet(list, i, ref error);
                KafkaException.ThrowIfFfiFailed(ref error);
                // FromFfiError may return null for an entry. Such entries are dropped, so the
                // result can hold fewer exceptions than the native list has slots.
                Exception ex = KafkaException.FromFfiError(kafkaError, false);
                if (ex != null)
                {
                    errors.Add(ex);
                }
            }
            return errors;
        }

        internal static ConsumerGroupDescription CopyOutConsumerGroupDescription(IntPtr description)
        {
            IntPtr error = IntPtr.Zero;
            IntPtr groupIdPtr = NativeMethods.ConsumerGroupDescriptionGroupId(description, ref error);
            KafkaException.ThrowIfFfiFailed(ref error);
            sbyte isSimpleConsumerGroup = NativeMethods.ConsumerGroupDescriptionIsSimpleConsumerGroup(description, ref error);
            KafkaException.ThrowIfFfiFailed(ref error);
            IntPtr membersHandle = NativeMethods.ConsumerGroupDescriptionMembers(description, ref error);
            KafkaException.ThrowIfFfiFailed(ref error);
            // The member list is copied and destroyed before the remaining getters run, so a throw
            // from any later getter does not leave it allocated.
            List<MemberDescription> members = CopyOutMembersAndDestroy(membersHandle);
            IntPtr assignorPtr = NativeMethods.ConsumerGroupDescriptionPartitionAssignor(description, ref error);
            KafkaException.ThrowIfFfiFailed(ref error);
            IntPtr groupTypePtr = NativeMethods.ConsumerGroupDescriptionType(description, ref error);
            KafkaException.ThrowIfFfiFailed(ref error);
            IntPtr groupStatePtr = NativeMethods.ConsumerGroupDescriptionGroupState(description, ref error);
            KafkaException.ThrowIfFfiFailed(ref error);
            IntPtr coordinatorPtr = NativeMethods.ConsumerGroupDescriptionCoordinator(description, ref error);
            KafkaException.ThrowIfFfiFailed(ref error);
            IntPtr authOpsHandle = NativeMethods.ConsumerGroupDescriptionAuthorizedOperations(description, ref error);
            KafkaException.ThrowIfFfiFailed(ref error);
            IReadOnlyCollection<AclOperation> authorizedOperations = AuthorizedOperationsMarshal.CopyOutAndDestroy(authOpsHandle);
            int groupEpochRaw = NativeMethods.ConsumerGroupDescriptionGroupEpoch(description, ref error);
            KafkaException.ThrowIfFfiFailed(ref error);
            int targetAssignmentEpochRaw = NativeMethods.ConsumerGroupDescriptionTargetAssignmentEpoch(description, ref error);
            KafkaException.ThrowIfFfiFailed(ref error);

            // Null handling differs per field. A null group id becomes "", while a null assignor
            // stays null. A zero type or state handle becomes the enum's zero value through
            // GetValueOrDefault, and the coordinator is passed with the null-forgiving operator.
            // Any nonzero simple-group byte means true, and epochs of -1 become null.
            return new ConsumerGroupDescription(
                Utf8Marshal.PtrToString(groupIdPtr) ?? string.Empty,
                isSimpleConsumerGroup != 0,
                members,
                Utf8Marshal.PtrToString(assignorPtr),
                GroupMarshal.TypeFrom(groupTypePtr).GetValueOrDefault(),
                GroupMarshal.StateFrom(groupStatePtr).GetValueOrDefault(),
                NodeMarshal.CopyOut(coordinatorPtr)!,
                authorizedOperations,
                OptionalEpoch(groupEpochRaw),
                OptionalEpoch(targetAssignmentEpochRaw));
        }

        internal static ClassicGroupDescription CopyOutClassicGroupDescription(IntPtr description)
        {
            IntPtr error = IntPtr.Zero;
            IntPtr groupIdPtr = NativeMethods.ClassicGroupDescriptionGroupId(description, ref error);
            KafkaException.ThrowIfFfiFailed(ref error);
            IntPtr protocolPtr = NativeMethods.ClassicGroupDescriptionProtocol(description, ref error);
            KafkaException.ThrowIfFfiFailed(ref error);
            IntPtr protocolTypePtr = NativeMethods.ClassicGroupDescriptionProtocolData(description, ref error);
            KafkaException.ThrowIfFfiFailed(ref error);
            IntPtr membersHandle = NativeMethods.ClassicGroupDescriptionMembers(description, ref error);
            KafkaException.ThrowIfFfiFailed(ref error);
            List<MemberDescription> members = CopyOutMembersAndDestroy(membersHandle);
            IntPtr stateMaybePtr = NativeMethods.ClassicGroupDescriptionState(description, ref error);
            KafkaException.ThrowIfFfiFailed(ref error);
            IntPtr coordinatorPtr = NativeMethods.ClassicGroupDescriptionCoordinator(description, ref error);
            KafkaException.ThrowIfFfiFailed(ref error);
            IntPtr authOpsHandle = NativeMethods.ClassicGroupDescriptionAuthorizedOperations(description, ref error);
            KafkaException.ThrowIfFfiFailed(ref error);

            // Unlike the consumer shape, every string here falls back to "" when null and there
            // are no epochs. The state comes from ClassicStateFrom, whose null for a zero handle
            // becomes the ClassicGroupState zero value.
            return new ClassicGroupDescription(
                Utf8Marshal.PtrToString(groupIdPtr) ?? string.Empty,
                Utf8Marshal.PtrToString(protocolPtr) ?? string.Empty,
                Utf8Marshal.PtrToString(protocolTypePtr) ?? string.Empty,
                members,
                GroupMarshal.ClassicStateFrom(stateMaybePtr).GetValueOrDefault(),
                NodeMarshal.CopyOut(coordinatorPtr)!,
                AuthorizedOperationsMarshal.CopyOutAndDestroy(authOpsHandle));
        }

        private static GroupListing CopyOutListing(IntPtr listing)
        {
            IntPtr error = IntPtr.Zero;
            IntPtr groupIdPtr = NativeMethods.GroupListingGroupId(listing, ref error);
            KafkaException.ThrowIfFfiFailed(ref error);
            IntPtr groupTypePtr = NativeMethods.GroupListingType(listing, ref error);
            KafkaException.ThrowIfFfiFailed(ref error);
            IntPtr protocolPtr = NativeMethods.GroupListingProtocol(listing, ref error);
            KafkaException.ThrowIfFfiFailed(ref error);
            IntPtr groupStatePtr = NativeMethods.GroupListingGroupState(listing, ref error);
            KafkaException.ThrowIfFfiFailed(ref error);

            // Type and state stay nullable here instead of going through GetValueOrDefault, so a
            // listing without a type or state handle reports null rather than an enum value.
            return new GroupListing(
                Utf8Marshal.PtrToString(groupIdPtr) ?? string.Empty,
                GroupMarshal.TypeFrom(groupTypePtr),
                Utf8Marshal.PtrToString(protocolPtr) ?? string.Empty,
                GroupMarshal.StateFrom(groupStatePtr));
        }

        private static List<MemberDescription> CopyOutMembersAndDestroy(IntPtr list)
        {
            // A zero handle gives an empty list, so descriptions built through this path never
            // carry a null member collection.
            if (list == IntPtr.Zero)
            {
                return new List<MemberDescription>();
            }
            try
            {
                IntPtr error = IntPtr.Zero;
                int size = NativeMethods.ListSize(list, ref error);
                KafkaException.ThrowIfFfiFailed(ref error);
                var members = new List<MemberDescription>(size);
                for (int i = 0; i < size; i++)
                {
                    IntPtr member = NativeMethods.ListGet(list, i, ref error);
                    KafkaException.ThrowIfFfiFailed(ref error);
                    members.Add(CopyOutMember(member));
                }
                return members;
            }
            finally
            {
                // Destroy runs whether copying succeeded or threw. Its error is freed rather than
                // thrown, so it cannot replace an exception leaving the try block.
                IntPtr destroyError = IntPtr.Zero;
                NativeMethods.ListDestroy(list, ref destroyError);
                if (destroyError != IntPtr.Zero)
                {
                    NativeMethods.ErrorDestroy(destroyError);
                }
            }
        }

        private static MemberDescription CopyOutMember(IntPtr member)
        {
            IntPtr error = IntPtr.Zero;
            IntPtr consumerIdPtr = NativeMethods.MemberDescriptionConsumerId(member, ref error);
            KafkaException.ThrowIfFfiFailed(ref error);
            IntPtr groupInstanceIdPtr = NativeMethods.MemberDescriptionGroupInstanceId(member, ref error);
            KafkaException.ThrowIfFfiFailed(ref error);
            IntPtr rackIdPtr = NativeMethods.MemberDescriptionRackId(member, ref error);
            KafkaException.ThrowIfFfiFailed(ref error);
            IntPtr clientIdPtr = NativeMethods.MemberDescriptionClientId(member, ref error);
            KafkaException.ThrowIfFfiFailed(ref error);
            IntPtr hostPtr = NativeMethods.MemberDescriptionHost(member, ref error);
            KafkaException.ThrowIfFfiFailed(ref error);
            IntPtr assignmentHandle = NativeMethods.MemberDescriptionAssignment(member, ref error);
            KafkaException.ThrowIfFfiFailed(ref error);
            // Either assignment handle may be zero; CopyOutAssignment then yields null, which the
            // constructor still receives through the null-forgiving operator.
            MemberAssignment? assignment = CopyOutAssignment(assignmentHandle);
            IntPtr targetAssignmentHandle = NativeMethods.MemberDescriptionTargetAssignment(member, ref error);
            KafkaException.ThrowIfFfiFailed(ref error);
            MemberAssignment? targetAssignment = CopyOutAssignment(targetAssignmentHandle);
            int memberEpochRaw = NativeMethods.MemberDescriptionMemberEpoch(member, ref error);
            KafkaException.ThrowIfFfiFailed(ref error);
            sbyte upgradedRaw = NativeMethods.MemberDescriptionUpgraded(member, ref error);
            KafkaException.ThrowIfFfiFailed(ref error);
            // Consumer id, client id and host are passed with ! and are not replaced when null,
            // while instance id and rack id are plain nullable strings. The upgraded byte is
            // tri-state: negative means absent, 0 means false and any positive value true, so -1
            // gives null and 1 gives true.
            return new MemberDescription(
                Utf8Marshal.PtrToString(consumerIdPtr)!,
                Utf8Marshal.PtrToString(groupInstanceIdPtr),
                Utf8Marshal.PtrToString(rackIdPtr),
                Utf8Marshal.PtrToString(clientIdPtr)!,
                Utf8Marshal.PtrToString(hostPtr)!,
                assignment!,
                targetAssignment!,
                OptionalEpoch(memberEpochRaw),
                upgradedRaw < 0 ? null : upgradedRaw != 0);
        }

        private static MemberAssignment? CopyOutAssignment(IntPtr assignment)
        {
            // A zero handle means no assignment and is returned as null rather than as an empty
            // MemberAssignment.
            if (assignment == IntPtr.Zero)
            {
                return null;
            }
            IntPtr error = IntPtr.Zero;
            IntPtr topicPartitionsHandle = NativeMethods.MemberAssignmentTopicPartitions(assignment, ref error);
            KafkaException.ThrowIfFfiFailed(ref error);
            // The topic-partition handle is handed to TopicPartitionListMarshal.CopyOutAndDestroy;
            // the assignment handle itself is not freed here.
            return new MemberAssignment(TopicPartitionListMarshal.CopyOutAndDestroy(topicPartitionsHandle));
        }

        // A raw epoch of -1 means "not present".
        private static int? OptionalEpoch(int epoch)
        {
            // Only exactly -1 maps to null, so other negatives such as -2 pass through as values.
            // By contrast, ToEpoch in FeatureMetadataMarshal treats every negative as absent.
            return epoch == -1 ? (int?)null : epoch;
        }
    }
}
