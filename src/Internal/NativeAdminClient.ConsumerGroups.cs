/*
 * Wraps the native admin client's consumer-group and log-directory requests: group deletion,
 * member removal, group listing, consumer and classic group description, offset deletion results
 * and log-dir description. Each request method runs between EnterUse and ExitUse and checks its
 * arguments first. It then marshals strings and ids into pinned memory and a temporary native
 * list, and issues the native call through CallWithOptions with a freshly built native options
 * object. Finally it starts futures over the returned result handle. Options are translated by
 * replaying each recorded setter name through a per-type switch. Every pin, list and native handle
 * made for a call is released in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Confluent.Kafka.Admin;
using Confluent.Kafka.Common;
using Confluent.Kafka.Internal.Interop;

namespace Confluent.Kafka.Internal
{
	internal sealed partial class NativeAdminClient : IDisposable
	{
		/// <summary>
		/// Builds a native copy of the partition and starts a future that resolves from that
		/// partition's entry in the result. It carries no value (s_noValue), so the future only
		/// reports success or failure.
		/// </summary>
		internal static IKafkaFutureImpl<object> DeleteConsumerGroupOffsetsPartitionResult(SafeAdminResultHandle result, TopicPartition partition, AdminFlavour flavour)
		{
			// A null partition or one with no topic cannot match a requested entry, so it is
			// rejected before anything native is allocated.
			if (partition == null || partition.Topic() == null)
			{
				throw new IllegalArgumentException("Partition " + JavaText.ValueOf(partition) + " was not included in the original request");
			}

			// The finally block below destroys this native partition whether StartResultFuture
			// returns or throws.
			IntPtr native = NewResultTopicPartition(partition);
			try
			{
				return StartResultFuture(result, new ResultFuture((nint res, out nint err) => s_deleteConsumerGroupOffsetsPartitionResult(res, native, out err)), s_noValue, flavour);
			}
			finally
			{
				DestroyTopicPartition(native);
			}
		}

		/// <summary>
		/// Future for the request's overall outcome rather than for any one partition.
		/// </summary>
		internal static IKafkaFutureImpl<object> DeleteConsumerGroupOffsetsAll(SafeAdminResultHandle result, AdminFlavour flavour)
		{
			return StartResultFuture(result, s_deleteConsumerGroupOffsetsAll, s_noValue, flavour);
		}

		/// <summary>
		/// Null options pass null setters through `options?.Setters`. The destroy delegate is
		/// handed over so the builder can release the native object if it needs to.
		/// </summary>
		internal static IntPtr NewDeleteConsumerGroupOffsetsOptions(DeleteConsumerGroupOffsetsOptions options)
		{
			return AdminOptionsMarshal.Build(
				s_newDeleteConsumerGroupOffsetsOptions, options, options?.Setters,
				s_setDeleteConsumerGroupOffsetsOption, s_destroyDeleteConsumerGroupOffsetsOptions);
		}

		internal static void FreeDeleteConsumerGroupOffsetsOptions(IntPtr native) =>
			AdminOptionsMarshal.Free(native, s_destroyDeleteConsumerGroupOffsetsOptions);

		/// <summary>
		/// Replays one recorded setter name onto the native options. Any name without a case
		/// throws, so every setter the options type can record needs a case here.
		/// </summary>
		private static void SetDeleteConsumerGroupOffsetsOption(IntPtr native, DeleteConsumerGroupOffsetsOptions options, string setter, ref IntPtr outErr)
		{
			switch (setter)
			{
				case nameof(DeleteConsumerGroupOffsetsOptions.TimeoutMs):
					// The managed timeout goes through ToNativeTimeoutMs before it reaches the C
					// setter.
					NativeMethods.DeleteConsumerGroupOffsetsOptionsSetTimeoutMs(native, ToNativeTimeoutMs(options.TimeoutMs()), ref outErr);
					break;
				default:
					throw new InvalidOperationException("DeleteConsumerGroupOffsetsOptions has no C setter for " + setter + ".");
			}
		}

		/// <summary>
		/// Returns the result handle together with the per-group futures, which read from that
		/// handle.
		/// </summary>
		internal (IReadOnlyDictionary<string, IKafkaFutureImpl<object>> Futures, SafeAdminResultHandle Result) DeleteConsumerGroups(IReadOnlyCollection<string> groupIds, DeleteConsumerGroupsOptions options)
		{
			// EnterUse comes before the argument checks, and ExitUse sits in finally, so a thrown
			// ArgumentNullException still balances the pair.
			EnterUse();
			try
			{
				if (groupIds == null)
				{
					throw new ArgumentNullException(nameof(groupIds));
				}

				// Only the list returned by DistinctNames is pinned and sent; the caller's
				// collection is not passed to native code.
				var distinct = DistinctNames(groupIds, nameof(groupIds));
				var result = CallWithGroupIds(
					distinct,
					() => NewDeleteConsumerGroupsOptions(options),
					s_destroyDeleteConsumerGroupsOptions,
					s_adminDeleteConsumerGroupsWithOptions,
					s_destroyDeleteConsumerGroupsResult);
				// Future keys use ordinal comparison, so group ids that differ only in case are
				// separate entries.
				var futures = StartMapFutures(result, s_deleteConsumerGroupsDeletedGroups, s_stringKey, StringComparer.Ordinal, s_noValue);
				return (futures, result);
			}
			finally
			{
				ExitUse();
			}
		}

		internal static IntPtr NewDeleteConsumerGroupsOptions(DeleteConsumerGroupsOptions options)
		{
			return AdminOptionsMarshal.Build(
				s_newDeleteConsumerGroupsOptions, options, options?.Setters,
				s_setDeleteConsumerGroupsOption, s_destroyDeleteConsumerGroupsOptions);
		}

		internal static void FreeDeleteConsumerGroupsOptions(IntPtr native) =>
			AdminOptionsMarshal.Free(native, s_destroyDeleteConsumerGroupsOptions);

		private static void SetDeleteConsumerGroupsOption(IntPtr native, DeleteConsumerGroupsOptions options, string setter, ref IntPtr outErr)
		{
			switch (setter)
			{
				case nameof(DeleteConsumerGroupsOptions.TimeoutMs):
					NativeMethods.DeleteConsumerGroupsOptionsSetTimeoutMs(native, ToNativeTimeoutMs(options.TimeoutMs()), ref outErr);
					break;
				default:
					throw new InvalidOperationException("DeleteConsumerGroupsOptions has no C setter for " + setter + ".");
			}
		}

		/// <summary>
		/// Returns only the result handle. Per-member and overall futures are started later through
		/// RemoveMembersFromConsumerGroupMemberResult and RemoveMembersFromConsumerGroupAll.
		/// </summary>
		internal SafeAdminResultHandle RemoveMembersFromConsumerGroup(string groupId, RemoveMembersFromConsumerGroupOptions options)
		{
			EnterUse();
			try
			{
				if (groupId == null)
				{
					throw new ArgumentNullException(nameof(groupId));
				}

				if (options == null)
				{
					throw new ArgumentNullException(nameof(options));
				}

				// Every string that will be marshaled is checked for NUL before any pin or native
				// options object exists, so a rejected request leaves nothing to free.
				NativeStrings.Validate(groupId, "An admin request string must not contain a NUL character: such a string cannot be passed to the native client unchanged.", nameof(groupId));
				NativeStrings.Validate(options.Reason(), "An admin request string must not contain a NUL character: such a string cannot be passed to the native client unchanged.", nameof(options));
				foreach (var member in options.Members())
				{
					NativeStrings.Validate(member.GroupInstanceId(), "An admin request string must not contain a NUL character: such a string cannot be passed to the native client unchanged.", nameof(options));
				}

				// The `using` declaration keeps the group id pinned until the end of the try
				// block, which is after the native call inside CallWithOptions has returned.
				using var group = Utf8Marshal.Pin(groupId);
				return CallWithOptions(NewRemoveMembersFromConsumerGroupOptions(options), s_destroyRemoveMembersFromConsumerGroupOptions,
					(admin, opts, out err) => NativeMethods.AdminRemoveMembersFromConsumerGroupWithOptions(admin, group.Pointer, opts, out err),
					s_destroyRemoveMembersFromConsumerGroupResult);
			}
			finally
			{
				ExitUse();
			}
		}

		/// <summary>
		/// A null member gets a different message depending on whether the request was in removeAll
		/// mode.
		/// </summary>
		internal static void RequireRequestedMember(MemberToRemove member, bool removeAll)
		{
			if (member == null)
			{
				throw new IllegalArgumentException(removeAll
					? "The method: memberResult is not applicable in 'removeAll' mode"
					: "Member null was not included in the original request");
			}
		}

		/// <summary>
		/// The member's id is checked again here because it is marshaled anew to build the lookup
		/// key.
		/// </summary>
		internal static IKafkaFutureImpl<object> RemoveMembersFromConsumerGroupMemberResult(SafeAdminResultHandle result, MemberToRemove member, AdminFlavour flavour)
		{
			NativeStrings.Validate(member.GroupInstanceId(), "An admin request string must not contain a NUL character: such a string cannot be passed to the native client unchanged.", nameof(member));

			// This native member exists only as a lookup key. It is destroyed in finally once
			// StartResultFuture returns or throws.
			var native = NewNativeMemberToRemove(member);
			try
			{
				return StartResultFuture(result, new ResultFuture((nint res, out nint err) => s_removeMembersFromConsumerGroupMemberResult(res, native, out err)), s_noValue, flavour);
			}
			finally
			{
				DestroyMemberToRemove(native);
			}
		}

		internal static IKafkaFutureImpl<object> RemoveMembersFromConsumerGroupAll(SafeAdminResultHandle result, AdminFlavour flavour) =>
			StartResultFuture(result, s_removeMembersFromConsumerGroupAll, s_noValue, flavour);

		/// <summary>
		/// Unlike the other builders, `options.Setters` is read without a null check.
		/// RemoveMembersFromConsumerGroup rejects null options before calling this.
		/// </summary>
		internal static IntPtr NewRemoveMembersFromConsumerGroupOptions(RemoveMembersFromConsumerGroupOptions options)
		{
			// A custom New delegate is used because the native options must be created with the
			// member list already attached.
			return AdminOptionsMarshal.Build(
				new AdminOptionsMarshal.New((ref IntPtr err) => NewRemoveMembersOptionsWithMembers(options, ref err)), options, options.Setters,
				s_setRemoveMembersFromConsumerGroupOption, s_destroyRemoveMembersFromConsumerGroupOptions);
		}

		internal static void FreeRemoveMembersFromConsumerGroupOptions(IntPtr native) =>
			AdminOptionsMarshal.Free(native, s_destroyRemoveMembersFromConsumerGroupOptions);

		/// <summary>
		/// The native options are created either empty (removeAll) or carrying a native list of
		/// member handles.
		/// </summary>
		private static IntPtr NewRemoveMembersOptionsWithMembers(RemoveMembersFromConsumerGroupOptions options, ref IntPtr outErr)
		{
			// In removeAll mode the native options carry no member list.
			if (options.RemoveAll())
			{
				return NativeMethods.RemoveMembersFromConsumerGroupOptionsNew(ref outErr);
			}

			// Member handles are collected as they are made, so if one creation throws, the
			// finally block still destroys the ones created so far.
			var natives = new List<IntPtr>(options.Members().Count);
			var list = IntPtr.Zero;
			try
			{
				foreach (var member in options.Members())
				{
					natives.Add(NewNativeMemberToRemove(member));
				}
				// NewList receives an array copy of the handles; the managed List itself is never
				// passed to native code.
				list = NewList(natives.ToArray());
				return NativeMethods.RemoveMembersFromConsumerGroupOptionsWithMembers(list, ref outErr);
			}
			finally
			{
				// The list and the member handles are destroyed only after
				// RemoveMembersFromConsumerGroupOptionsWithMembers has returned.
				DestroyList(list);
				foreach (var member in natives)
				{
					DestroyMemberToRemove(member);
				}
			}
		}

		/// <summary>
		/// A null reason is sent as a zero pointer. Otherwise the reason is pinned as UTF-8 only
		/// for the duration of the native setter call.
		/// </summary>
		private static void SetRemoveMembersFromConsumerGroupOption(IntPtr native, RemoveMembersFromConsumerGroupOptions options, string setter, ref IntPtr outErr)
		{
			switch (setter)
			{
				case nameof(RemoveMembersFromConsumerGroupOptions.Reason):
					var reason = options.Reason();
					if (reason == null)
					{
						NativeMethods.RemoveMembersFromConsumerGroupOptionsSetReason(native, IntPtr.Zero, ref outErr);
						break;
					}
					using (var pin = Utf8Marshal.Pin(reason))
					{
						NativeMethods.RemoveMembersFromConsumerGroupOptionsSetReason(native, pin.Pointer, ref outErr);
					}
					break;
				case nameof(RemoveMembersFromConsumerGroupOptions.TimeoutMs):
					NativeMethods.RemoveMembersFromConsumerGroupOptionsSetTimeoutMs(native, ToNativeTimeoutMs(options.TimeoutMs()), ref outErr);
					break;
				default:
					throw new InvalidOperationException("RemoveMembersFromConsumerGroupOptions has no C setter for " + setter + ".");
			}
		}

		/// <summary>
		/// Pins the group instance id, creates the native member, and unpins before checking the
		/// error. ThrowIfFfiFailed then turns a set error pointer into an exception.
		/// </summary>
		private static IntPtr NewNativeMemberToRemove(MemberToRemove member)
		{
			var error = IntPtr.Zero;
			IntPtr handle;
			using (var groupInstanceId = Utf8Marshal.Pin(member.GroupInstanceId()))
			{
				handle = NativeMethods.MemberToRemoveNew(groupInstanceId.Pointer, ref error);
			}
			KafkaException.ThrowIfFfiFailed(ref error);
			return handle;
		}

		/// <summary>
		/// A zero handle is ignored, which lets cleanup loops pass handles unconditionally. An
		/// error from the destroy call is released rather than thrown.
		/// </summary>
		private static void DestroyMemberToRemove(IntPtr member)
		{
			if (member == IntPtr.Zero)
			{
				return;
			}

			var err = IntPtr.Zero;
			NativeMethods.MemberToRemoveDestroy(member, ref err);
			ReleaseError(err);
		}

		/// <summary>
		/// One native call feeds three futures over the same result: all listings, valid listings
		/// and errors. Null options skip validation entirely.
		/// </summary>
		internal (IKafkaFutureImpl<IReadOnlyCollection<GroupListing>> AllGroups, IKafkaFutureImpl<IReadOnlyCollection<GroupListing>> ValidGroups, IKafkaFutureImpl<IReadOnlyCollection<Exception>> Errors, SafeAdminResultHandle Result) ListGroups(ListGroupsOptions options)
		{
			EnterUse();
			try
			{
				// A protocol type with a NUL inside could not be passed to the native client unchanged.
				if (options != null)
				{
					// Each protocol type is checked for NUL here, before SetProtocolTypes pins it.
					foreach (var protocolType in options.ProtocolTypes())
					{
						NativeStrings.Validate(protocolType, "An admin request string must not contain a NUL character: such a string cannot be passed to the native client unchanged.", nameof(options));
					}

					// Only named GroupState and GroupType members can be passed to the native client.
					RequireDefinedFilter(options.GroupStates(), GroupMarshal.NameFromState, nameof(ListGroupsOptions), nameof(ListGroupsOptions.GroupStates));
					RequireDefinedFilter(options.Types(), GroupMarshal.NameFromType, nameof(ListGroupsOptions), nameof(ListGroupsOptions.Types));
				}
				// Native options are built only after every check has passed, so a rejected filter
				// allocates nothing native.
				var result = CallWithOptions(NewListGroupsOptions(options), s_destroyListGroupsOptions, NativeMethods.AdminListGroups, s_destroyListGroupsResult);
				// StartOwnedFuture receives a copy-out delegate that turns the native listing
				// collection into managed GroupListing objects.
				var all = StartOwnedFuture(result, s_listGroupsAll, s_copyOutGroupListings);
				var valid = StartOwnedFuture(result, s_listGroupsValid, s_copyOutGroupListings);
				var errors = StartOwnedFuture(result, s_listGroupsErrors, s_copyOutGroupErrors);
				return (all, valid, errors, result);
			}
			finally
			{
				ExitUse();
			}
		}

		internal static IntPtr NewListGroupsOptions(ListGroupsOptions options)
		{
			return AdminOptionsMarshal.Build(
				s_newListGroupsOptions, options, options?.Setters,
				s_setListGroupsOption, s_destroyListGroupsOptions);
		}

		internal static void FreeListGroupsOptions(IntPtr native) =>
			AdminOptionsMarshal.Free(native, s_destroyListGroupsOptions);

		private static void SetListGroupsOption(IntPtr native, ListGroupsOptions options, string setter, ref IntPtr outErr)
		{
			switch (setter)
			{
				case nameof(ListGroupsOptions.TimeoutMs):
					NativeMethods.ListGroupsOptionsSetTimeoutMs(native, ToNativeTimeoutMs(options.TimeoutMs()), ref outErr);
					break;
				case nameof(ListGroupsOptions.InGroupStates):
					// The InGroupStates setter sends the whole GroupStates collection;
					// RequireDefinedFilter has already checked it when options were non-null.
					SetSingletonList(native, options.GroupStates(), GroupMarshal.StateSingleton, s_listGroupsOptionsInGroupStates, ref outErr);
					break;
				case nameof(ListGroupsOptions.WithTypes):
					SetSingletonList(native, options.Types(), GroupMarshal.TypeSingleton, s_listGroupsOptionsWithTypes, ref outErr);
					break;
				case nameof(ListGroupsOptions.WithProtocolTypes):
					SetProtocolTypes(native, options.ProtocolTypes(), ref outErr);
					break;
				default:
					throw new InvalidOperationException("ListGroupsOptions has no C setter for " + setter + ".");
			}
		}

		/// <summary>
		/// Converts each value to a native element with `singleton`, wraps the elements in a native
		/// list, and hands that list to `set`. The list is destroyed in finally even if `set`
		/// throws.
		/// </summary>
		private static void SetSingletonList<T>(IntPtr native, IReadOnlyCollection<T> values, Func<T, IntPtr> singleton, ListSetter set, ref IntPtr outErr)
		{
			// The array is sized from Count up front. For example, three states give a three-slot
			// array filled in enumeration order.
			var natives = new IntPtr[values.Count];
			var i = 0;
			foreach (var value in values)
			{
				natives[i++] = singleton(value);
			}
			var list = NewList(natives);
			try
			{
				set(native, list, ref outErr);
			}
			finally
			{
				DestroyList(list);
			}
		}

		/// <summary>
		/// Pins each protocol type as UTF-8 and passes the pointers in a native list. Each pin is
		/// added to `pins` as soon as it is made, so a later failing Pin still releases the earlier
		/// ones.
		/// </summary>
		private static void SetProtocolTypes(IntPtr native, IReadOnlyCollection<string> protocolTypes, ref IntPtr outErr)
		{
			var pins = new List<Utf8Marshal.PinnedUtf8String>(protocolTypes.Count);
			var list = IntPtr.Zero;
			try
			{
				var natives = new IntPtr[protocolTypes.Count];
				var i = 0;
				foreach (var value in protocolTypes)
				{
					var pin = Utf8Marshal.Pin(value);
					pins.Add(pin);
					natives[i++] = pin.Pointer;
				}
				list = NewList(natives);
				// The list holds pointers into the pins, so the pins are released only after this
				// native call has returned.
				NativeMethods.ListGroupsOptionsWithProtocolTypes(native, list, ref outErr);
			}
			finally
			{
				DestroyList(list);
				ReleasePins(pins);
			}
		}

		/// <summary>
		/// Any value for which `name` returns null counts as undefined and throws
		/// ArgumentOutOfRangeException under the parameter name "options". An empty collection
		/// passes.
		/// </summary>
		private static void RequireDefinedFilter<T>(IReadOnlyCollection<T> values, Func<T, string> name, string optionsName, string propertyName) where T : struct
		{
			foreach (var value in values)
			{
				if (name(value) == null)
				{
					throw new ArgumentOutOfRangeException("options", value, optionsName + "." + propertyName + " must contain only defined " + typeof(T).Name + " members.");
				}
			}
		}

		/// <summary>
		/// Follows the DeleteConsumerGroups pattern, but each future copies its entry out into a
		/// ConsumerGroupDescription.
		/// </summary>
		internal (IReadOnlyDictionary<string, IKafkaFutureImpl<ConsumerGroupDescription>> Futures, SafeAdminResultHandle Result) DescribeConsumerGroups(IReadOnlyCollection<string> groupIds, DescribeConsumerGroupsOptions options)
		{
			EnterUse();
			try
			{
				if (groupIds == null)
				{
					throw new ArgumentNullException(nameof(groupIds));
				}

				var distinct = DistinctNames(groupIds, nameof(groupIds));
				var result = CallWithGroupIds(
					distinct,
					() => NewDescribeConsumerGroupsOptions(options),
					s_destroyDescribeConsumerGroupsOptions,
					s_adminDescribeConsumerGroupsWithOptions,
					s_destroyDescribeConsumerGroupsResult);
				var futures = StartMapFutures(result, s_describeConsumerGroupsDescribedGroups, s_stringKey, StringComparer.Ordinal, s_copyOutConsumerGroupDescription);
				return (futures, result);
			}
			finally
			{
				ExitUse();
			}
		}

		internal static IntPtr NewDescribeConsumerGroupsOptions(DescribeConsumerGroupsOptions options)
		{
			return AdminOptionsMarshal.Build(
				s_newDescribeConsumerGroupsOptions, options, options?.Setters,
				s_setDescribeConsumerGroupsOption, s_destroyDescribeConsumerGroupsOptions);
		}

		internal static void FreeDescribeConsumerGroupsOptions(IntPtr native) =>
			AdminOptionsMarshal.Free(native, s_destroyDescribeConsumerGroupsOptions);

		private static void SetDescribeConsumerGroupsOption(IntPtr native, DescribeConsumerGroupsOptions options, string setter, ref IntPtr outErr)
		{
			switch (setter)
			{
				case nameof(DescribeConsumerGroupsOptions.TimeoutMs):
					NativeMethods.DescribeConsumerGroupsOptionsSetTimeoutMs(native, ToNativeTimeoutMs(options.TimeoutMs()), ref outErr);
					break;
				case nameof(DescribeConsumerGroupsOptions.IncludeAuthorizedOperations):
					// Sends 1 only when the getter yields true; every other value sends 0.
					NativeMethods.DescribeConsumerGroupsOptionsSetIncludeAuthorizedOperations(native, options.IncludeAuthorizedOperations() == true ? (sbyte)1 : (sbyte)0, ref outErr);
					break;
				default:
					throw new InvalidOperationException("DescribeConsumerGroupsOptions has no C setter for " + setter + ".");
			}
		}

		/// <summary>
		/// Same flow as DescribeConsumerGroups, with classic-group natives and a
		/// ClassicGroupDescription copy-out.
		/// </summary>
		internal (IReadOnlyDictionary<string, IKafkaFutureImpl<ClassicGroupDescription>> Futures, SafeAdminResultHandle Result) DescribeClassicGroups(IReadOnlyCollection<string> groupIds, DescribeClassicGroupsOptions options)
		{
			EnterUse();
			try
			{
				if (groupIds == null)
				{
					throw new ArgumentNullException(nameof(groupIds));
				}

				var distinct = DistinctNames(groupIds, nameof(groupIds));
				var result = CallWithGroupIds(
					distinct,
					() => NewDescribeClassicGroupsOptions(options),
					s_destroyDescribeClassicGroupsOptions,
					s_adminDescribeClassicGroupsWithOptions,
					s_destroyDescribeClassicGroupsResult);
				var futures = StartMapFutures(result, s_describeClassicGroupsDescribedGroups, s_stringKey, StringComparer.Ordinal, s_copyOutClassicGroupDescription);
				return (futures, result);
			}
			finally
			{
				ExitUse();
			}
		}

		internal static IntPtr NewDescribeClassicGroupsOptions(DescribeClassicGroupsOptions options)
		{
			return AdminOptionsMarshal.Build(
				s_newDescribeClassicGroupsOptions, options, options?.Setters,
				s_setDescribeClassicGroupsOption, s_destroyDescribeClassicGroupsOptions);
		}

		internal static void FreeDescribeClassicGroupsOptions(IntPtr native) =>
			AdminOptionsMarshal.Free(native, s_destroyDescribeClassicGroupsOptions);

		private static void SetDescribeClassicGroupsOption(IntPtr native, DescribeClassicGroupsOptions options, string setter, ref IntPtr outErr)
		{
			switch (setter)
			{
				case nameof(DescribeClassicGroupsOptions.TimeoutMs):
					NativeMethods.DescribeClassicGroupsOptionsSetTimeoutMs(native, ToNativeTimeoutMs(options.TimeoutMs()), ref outErr);
					break;
				case nameof(DescribeClassicGroupsOptions.IncludeAuthorizedOperations):
					// Sends 1 only when the getter yields true; every other value sends 0.
					NativeMethods.DescribeClassicGroupsOptionsSetIncludeAuthorizedOperations(native, options.IncludeAuthorizedOperations() == true ? (sbyte)1 : (sbyte)0, ref outErr);
					break;
				default:
					throw new InvalidOperationException("DescribeClassicGroupsOptions has no C setter for " + setter + ".");
			}
		}

		// Pins the request's group ids for the length of the call, and releases the pins
		// and the native list on every path.
		private SafeAdminResultHandle CallWithGroupIds(List<string> groupIds, Func<IntPtr> newOptions, AdminOptionsMarshal.Destroy destroyOptions, GroupIdsRpc rpc, SafeAdminResultHandle.Destroy destroyResult)
		{
			var pins = new List<Utf8Marshal.PinnedUtf8String>(groupIds.Count);
			var list = IntPtr.Zero;
			try
			{
				// Pointers are taken in list order, so native entry i refers to groupIds[i].
				var natives = new IntPtr[groupIds.Count];
				for (var i = 0; i < natives.Length; i++)
				{
					var pin = Utf8Marshal.Pin(groupIds[i]);
					pins.Add(pin);
					natives[i] = pin.Pointer;
				}
				list = NewList(natives);
				// newOptions runs only after every id is pinned, so a failed pin never leaves
				// native options to destroy. The lambda reads `list`, which is already set by the
				// time CallWithOptions invokes it.
				return CallWithOptions(newOptions(), destroyOptions, (admin, opts, out err) => rpc(admin, list, opts, out err), destroyResult);
			}
			finally
			{
				DestroyList(list);
				ReleasePins(pins);
			}
		}

		/// <summary>
		/// Broker ids are deduplicated in first-seen order; for example, [3, 1, 3] sends [3, 1].
		/// The futures are keyed by broker id.
		/// </summary>
		internal (IReadOnlyDictionary<int, IKafkaFutureImpl<IReadOnlyDictionary<string, LogDirDescription>>> Futures, SafeAdminResultHandle Result) DescribeLogDirs(IReadOnlyCollection<int> brokers, DescribeLogDirsOptions options)
		{
			EnterUse();
			try
			{
				if (brokers == null)
				{
					throw new ArgumentNullException(nameof(brokers));
				}

				var distinct = new List<int>(brokers.Count);
				var seen = new HashSet<int>();
				foreach (var broker in brokers)
				{
					if (seen.Add(broker))
					{
						distinct.Add(broker);
					}
				}
				// The list entries point at the pinned 4-byte broker ids.
				var ids = distinct.ToArray();
				// Pinning keeps the array in place while the native list holds addresses into it.
				// pin.Free runs only after the native call has returned.
				var pin = GCHandle.Alloc(ids, GCHandleType.Pinned);
				var list = IntPtr.Zero;
				SafeAdminResultHandle result;
				try
				{
					var first = pin.AddrOfPinnedObject();
					var natives = new IntPtr[ids.Length];
					for (var i = 0; i < ids.Length; i++)
					{
						// Entry i points at element i. For example, with ids [3, 1], entry 1 is
						// the first address plus 4 and points at the 1.
						natives[i] = IntPtr.Add(first, i * sizeof(int));
					}
					list = NewList(natives);
					result = CallWithOptions(NewDescribeLogDirsOptions(options), s_destroyDescribeLogDirsOptions, (admin, opts, out err) => NativeMethods.AdminDescribeLogDirsWithOptions(admin, list, opts, out err), s_destroyDescribeLogDirsResult);
				}
				finally
				{
					DestroyList(list);
					pin.Free();
				}
				// The futures are started after the pin and list have been released; they read
				// from the result handle, not from the ids array.
				var futures = StartMapFutures(result, s_describeLogDirsDescriptions, s_int32Key, EqualityComparer<int>.Default, s_copyOutLogDirDescriptions);
				return (futures, result);
			}
			finally
			{
				ExitUse();
			}
		}

		internal static IntPtr NewDescribeLogDirsOptions(DescribeLogDirsOptions options)
		{
			return AdminOptionsMarshal.Build(
				s_newDescribeLogDirsOptions, options, options?.Setters,
				s_setDescribeLogDirsOption, s_destroyDescribeLogDirsOptions);
		}

		internal static void FreeDescribeLogDirsOptions(IntPtr native) =>
			AdminOptionsMarshal.Free(native, s_destroyDescribeLogDirsOptions);

		/// <summary>
		/// Only TimeoutMs has a native setter; any other recorded name throws.
		/// </summary>
		private static void SetDescribeLogDirsOption(IntPtr native, DescribeLogDirsOptions options, string setter, ref IntPtr outErr)
		{
			switch (setter)
			{
				case nameof(DescribeLogDirsOptions.TimeoutMs):
					NativeMethods.DescribeLogDirsOptionsSetTimeoutMs(native, ToNativeTimeoutMs(options.TimeoutMs()), ref outErr);
					break;
				default:
					throw new InvalidOperationException("DescribeLogDirsOptions has no C setter for " + setter + ".");
			}
		}
	}
}
