/*
 * Declares the P/Invoke entry points into the native "confluent_kafka" library that read fields of
 * admin result objects, get transaction-state values, build and release SCRAM credential
 * alterations, and set the isolation level on list-offsets options. Every entry uses the Cdecl
 * convention and takes opaque IntPtr handles in place of managed objects. Each one ends with a ref
 * IntPtr outErr that the native side can write, so callers pass a zeroed IntPtr and check it after
 * each call before they trust the return value. Scalar fields come back directly as sbyte, int,
 * long or ulong. Strings, collections and nested objects come back as further IntPtr handles that
 * the marshals must read with more calls.
 */
using System;
using System.Runtime.InteropServices;

namespace Confluent.Kafka.Internal.Interop
{
    /// <summary>
    ///     Accessors for the admin model objects the marshals copy out: topic listings and descriptions,
    ///     transaction listings, descriptions and states, SCRAM credential descriptions and alterations;
    ///     and the isolation-level setter of the list-offsets options.
    /// </summary>
    internal static partial class NativeMethods
    {
        /// <summary>Uuid accessors.</summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_Uuid_mostSignificantBits_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern ulong UuidMostSignificantBits(IntPtr uuid, ref IntPtr outErr);
        /// <summary>
        /// This returns the other 64-bit half of the same uuid handle. Together with the
        /// most-significant half it gives the full 128 bits (64 + 64), so both calls must get the
        /// same handle.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_Uuid_leastSignificantBits_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern ulong UuidLeastSignificantBits(IntPtr uuid, ref IntPtr outErr);

        /// <summary>Topic listing accessors.</summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_TopicListing_name_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr TopicListingName(IntPtr listing, ref IntPtr outErr);
        /// <summary>
        /// The topic id comes back as a pointer-sized handle, not as the id value. Its bits are
        /// read through further native calls.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_TopicListing_topicId_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr TopicListingTopicId(IntPtr listing, ref IntPtr outErr);
        /// <summary>
        /// The flag comes back as a raw sbyte, not a bool. The caller has to turn it into a managed
        /// boolean, for example by comparing it with zero.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_TopicListing_isInternal_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern sbyte TopicListingIsInternal(IntPtr listing, ref IntPtr outErr);

        /// <summary>Topic description accessors.</summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_TopicDescription_name_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr TopicDescriptionName(IntPtr description, ref IntPtr outErr);
        /// <summary>
        /// This is the same raw sbyte flag as in the listing accessor above, and it needs the same
        /// conversion by the caller.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_TopicDescription_isInternal_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern sbyte TopicDescriptionIsInternal(IntPtr description, ref IntPtr outErr);
        /// <summary>
        /// The partitions come back as one handle to a native collection, not as a managed array.
        /// Each element is then read by calls such as the partition-info accessors below.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_TopicDescription_partitions_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr TopicDescriptionPartitions(IntPtr description, ref IntPtr outErr);
        /// <summary>
        /// The authorized operations are also returned as a collection handle that the caller must
        /// walk.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_TopicDescription_authorizedOperations_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr TopicDescriptionAuthorizedOperations(IntPtr description, ref IntPtr outErr);
        /// <summary>
        /// As in the listing accessor, the description gives its topic id as a handle and not as a
        /// value.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_TopicDescription_topicId_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr TopicDescriptionTopicId(IntPtr description, ref IntPtr outErr);

        /// <summary>Topic partition info accessors.</summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_TopicPartitionInfo_partition_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int TopicPartitionInfoPartition(IntPtr info, ref IntPtr outErr);
        /// <summary>
        /// The partition number is returned directly as an int, but the leader comes back as a
        /// handle to a nested object.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_TopicPartitionInfo_leader_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr TopicPartitionInfoLeader(IntPtr info, ref IntPtr outErr);
        /// <summary>
        /// The replicas come back as a collection handle, and the caller must read each element.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_TopicPartitionInfo_replicas_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr TopicPartitionInfoReplicas(IntPtr info, ref IntPtr outErr);
        /// <summary>
        /// The in-sync replicas also come back as a collection handle.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_TopicPartitionInfo_isr_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr TopicPartitionInfoIsr(IntPtr info, ref IntPtr outErr);
        /// <summary>
        /// This handle is read in the same way as the replicas and in-sync-replica handles.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_TopicPartitionInfo_elr_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr TopicPartitionInfoElr(IntPtr info, ref IntPtr outErr);
        /// <summary>
        /// This handle is read in the same way as the elr handle above.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_TopicPartitionInfo_lastKnownElr_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr TopicPartitionInfoLastKnownElr(IntPtr info, ref IntPtr outErr);

        /// <summary>Transaction state singletons and their codes.</summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_TransactionState_ongoing_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr TransactionStateOngoing(ref IntPtr outErr);
        /// <summary>
        /// The state getters take no object handle, only outErr. Each returns a handle for one
        /// fixed state, which can be compared with the state handles that listings and descriptions
        /// return.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_TransactionState_prepareAbort_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr TransactionStatePrepareAbort(ref IntPtr outErr);
        /// <summary>
        /// This is a no-argument state getter like the one above.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_TransactionState_prepareCommit_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr TransactionStatePrepareCommit(ref IntPtr outErr);
        /// <summary>
        /// This is a no-argument state getter.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_TransactionState_completeAbort_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr TransactionStateCompleteAbort(ref IntPtr outErr);
        /// <summary>
        /// This is a no-argument state getter.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_TransactionState_completeCommit_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr TransactionStateCompleteCommit(ref IntPtr outErr);
        /// <summary>
        /// This is a no-argument state getter.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_TransactionState_empty_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr TransactionStateEmpty(ref IntPtr outErr);
        /// <summary>
        /// This is a no-argument state getter.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_TransactionState_prepareEpochFence_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr TransactionStatePrepareEpochFence(ref IntPtr outErr);
        /// <summary>
        /// This is a no-argument state getter. Its result is a state handle like the others.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_TransactionState_unknown_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr TransactionStateUnknown(ref IntPtr outErr);
        /// <summary>
        /// Turns a state handle into an int code, so a managed enum can be chosen by number instead
        /// of by comparing handles one after another.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_TransactionState__enum_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int TransactionStateEnum(IntPtr state, ref IntPtr outErr);

        /// <summary>Transaction listing accessors.</summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_TransactionListing_transactionalId_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr TransactionListingTransactionalId(IntPtr listing, ref IntPtr outErr);
        /// <summary>
        /// The producer id is a 64-bit long and is returned by value.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_TransactionListing_producerId_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern long TransactionListingProducerId(IntPtr listing, ref IntPtr outErr);
        /// <summary>
        /// The listing state is a handle. Pass it to TransactionStateEnum to get its int code.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_TransactionListing_state_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr TransactionListingState(IntPtr listing, ref IntPtr outErr);

        /// <summary>Transaction description accessors.</summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_TransactionDescription_coordinatorId_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int TransactionDescriptionCoordinatorId(IntPtr description, ref IntPtr outErr);
        /// <summary>
        /// The description state is a handle as well, and it is decoded in the same way as the
        /// listing state.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_TransactionDescription_state_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr TransactionDescriptionState(IntPtr description, ref IntPtr outErr);
        /// <summary>
        /// The producer id is returned as a 64-bit long, the same as in the listing accessor.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_TransactionDescription_producerId_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern long TransactionDescriptionProducerId(IntPtr description, ref IntPtr outErr);
        /// <summary>
        /// The epoch is returned as an int, while the producer id is a long.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_TransactionDescription_producerEpoch_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int TransactionDescriptionProducerEpoch(IntPtr description, ref IntPtr outErr);
        /// <summary>
        /// The timeout comes back in milliseconds as a long. The caller must convert it if it needs
        /// a TimeSpan.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_TransactionDescription_transactionTimeoutMs_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern long TransactionDescriptionTransactionTimeoutMs(IntPtr description, ref IntPtr outErr);
        /// <summary>
        /// The start time is a millisecond count returned as a long. Any conversion to a date is
        /// left to the caller.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_TransactionDescription_transactionStartTimeMs_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern long TransactionDescriptionTransactionStartTimeMs(IntPtr description, ref IntPtr outErr);
        /// <summary>
        /// The topic partitions come back as a collection handle and not as managed objects.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_TransactionDescription_topicPartitions_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr TransactionDescriptionTopicPartitions(IntPtr description, ref IntPtr outErr);

        /// <summary>SCRAM credential alterations.</summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_UserScramCredentialUpsertion_new_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr UserScramCredentialUpsertionNew(IntPtr user, sbyte mechanism, int iterations, IntPtr salt, int saltLength, IntPtr saltedPassword, int saltedPasswordLength, ref IntPtr outErr);
        /// <summary>
        /// The deletion constructor takes only a user handle and the sbyte mechanism. The upsertion
        /// constructor above also takes iterations and two byte buffers, each as a pointer plus an
        /// explicit int length, and that memory must stay valid for the whole call.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_UserScramCredentialDeletion_new_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr UserScramCredentialDeletionNew(IntPtr user, sbyte mechanism, ref IntPtr outErr);
        /// <summary>
        /// This entry returns void, so a failure can show only through outErr.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_UserScramCredentialAlteration_destroy_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void UserScramCredentialAlterationDestroy(IntPtr alteration, ref IntPtr outErr);

        /// <summary>List-offsets isolation level.</summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_ListOffsetsOptions_setIsolationLevel_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void ListOffsetsOptionsSetIsolationLevel(IntPtr options, IntPtr isolationLevel, ref IntPtr outErr);

        /// <summary>SCRAM credential description accessors.</summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_UserScramCredentialsDescription_name_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr UserScramCredentialsDescriptionName(IntPtr description, ref IntPtr outErr);
        /// <summary>
        /// The credential infos come back as a collection handle whose elements are read with the
        /// two accessors below.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_UserScramCredentialsDescription_credentialInfos_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr UserScramCredentialsDescriptionCredentialInfos(IntPtr description, ref IntPtr outErr);
        /// <summary>
        /// The mechanism is returned as an sbyte, the same type the alteration constructors take. A
        /// value read here can be passed back to them unchanged.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_ScramCredentialInfo_mechanism_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern sbyte ScramCredentialInfoMechanism(IntPtr info, ref IntPtr outErr);
        /// <summary>
        /// The iteration count is an int, the same type as the iterations parameter of the
        /// upsertion constructor.
        /// </summary>
        [DllImport("confluent_kafka", EntryPoint = "kafka_admin_ScramCredentialInfo_iterations_err", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int ScramCredentialInfoIterations(IntPtr info, ref IntPtr outErr);
    }
}
