using Confluent.Kafka.Common;
using Confluent.Kafka.Internal;
using Confluent.Kafka.Internal.Interop;

namespace Confluent.Kafka.Admin;

/// <summary>
/// The result of the remove members from consumer group operation. No futures are kept: each
/// accessor asks the native result afresh.
/// </summary>
public sealed class RemoveMembersFromConsumerGroupResult
{
    private readonly SafeAdminResultHandle _native;

    /// <summary>
    /// Whether the request removed every member, which decides how a missing member is reported.
    /// </summary>
    private readonly bool _removeAll;

    private RemoveMembersFromConsumerGroupResult(SafeAdminResultHandle native, bool removeAll)
    {
        _native = native;
        _removeAll = removeAll;
    }

    /// <summary>
    /// Return a future which indicates whether the given member was removed.
    /// </summary>
    /// <exception cref="IllegalArgumentException">If the member is null.</exception>
    public KafkaFuture MemberResult(MemberToRemove member)
    {
        NativeAdminClient.RequireRequestedMember(member, _removeAll);
        return SyncAdminFutures.Of(NativeAdminClient.RemoveMembersFromConsumerGroupMemberResult(_native, member, AdminFlavour.Sync));
    }

    /// <summary>
    /// Return a future which succeeds only if every member was removed.
    /// </summary>
    public KafkaFuture All()
        => SyncAdminFutures.Of(NativeAdminClient.RemoveMembersFromConsumerGroupAll(_native, AdminFlavour.Sync));

    /// <summary>
    /// Only the options' remove-all mode is kept; the members themselves are looked up in the
    /// native result.
    /// </summary>
    internal static RemoveMembersFromConsumerGroupResult OfClient(SafeAdminResultHandle native, RemoveMembersFromConsumerGroupOptions options)
        => new(native, options.RemoveAll());
}
