/*
 * Converts ACL bindings and binding filters between managed objects and native handles. NewBinding
 * and NewFilter build a native resource pattern and access entry and pass both to the native
 * constructor. They destroy those intermediates in finally blocks, so the caller owns only the
 * returned handle and releases it with DestroyBinding or DestroyFilter. The CopyOut methods read a
 * native handle field by field into new managed objects. They thread one err slot through nested
 * getter calls, and each Read helper checks that slot before using the getter's result.
 * CopyOutFilterResults also destroys the results list it fetches.
 */
using System.Collections.Generic;
using System;
using Confluent.Kafka.Admin;
using Confluent.Kafka.Common;
using Confluent.Kafka.Common.Acl;
using Confluent.Kafka.Common.Errors;
using Confluent.Kafka.Common.Resource;

namespace Confluent.Kafka.Internal.Interop;
internal static class AclMarshal
{
    /// <summary>
    /// Signature shared by the native destroy functions, so Destroy can apply one
    /// release-and-discard-error routine to every handle kind.
    /// </summary>
    private delegate void NativeDestroy(IntPtr native, ref IntPtr outErr);
    /// <summary>
    /// Returns a new native binding that the caller must free with DestroyBinding; when a native
    /// step reports an error, whatever was already built here is destroyed before the exception
    /// leaves.
    /// </summary>
    internal static IntPtr NewBinding(AclBinding binding)
    {
        IntPtr pattern = NewPattern(binding.Pattern());
        try
        {
            // Created inside the outer try so the pattern is still destroyed when building the
            // entry throws.
            IntPtr entry = NewEntry(binding.Entry());
            try
            {
                IntPtr err = IntPtr.Zero;
                IntPtr value = NativeMethods.AclBindingNew(pattern, entry, ref err);
                KafkaException.ThrowIfFfiFailed(ref err);
                return value;
            }
            finally
            {
                // Runs whether the constructor returned or threw, so the intermediate entry never
                // outlives this call; Destroy ignores a zero handle.
                Destroy(entry, NativeMethods.AccessControlEntryDestroy);
            }
        }
        finally
        {
            Destroy(pattern, NativeMethods.ResourcePatternDestroy);
        }
    }

    /// <summary>
    /// Same construction order and cleanup as NewBinding, but built from filter objects whose null
    /// strings become zero pointers.
    /// </summary>
    internal static IntPtr NewFilter(AclBindingFilter filter)
    {
        IntPtr pattern = NewPatternFilter(filter.PatternFilter());
        try
        {
            IntPtr entry = NewEntryFilter(filter.EntryFilter());
            try
            {
                IntPtr err = IntPtr.Zero;
                IntPtr value = NativeMethods.AclBindingFilterNew(pattern, entry, ref err);
                KafkaException.ThrowIfFfiFailed(ref err);
                return value;
            }
            finally
            {
                Destroy(entry, NativeMethods.AccessControlEntryFilterDestroy);
            }
        }
        finally
        {
            Destroy(pattern, NativeMethods.ResourcePatternFilterDestroy);
        }
    }

    /// <summary>
    /// A native error from destruction is released rather than raised to the caller.
    /// </summary>
    internal static void DestroyBinding(IntPtr binding) =>
        Destroy(binding, NativeMethods.AclBindingDestroy);

    internal static void DestroyFilter(IntPtr filter) =>
        Destroy(filter, NativeMethods.AclBindingFilterDestroy);

    /// <summary>
    /// The pattern and entry pointers are read from the binding and not destroyed here; a missing
    /// name, principal or host becomes an empty string.
    /// </summary>
    internal static AclBinding CopyOutBinding(IntPtr binding)
    {
        IntPtr err = IntPtr.Zero;
        IntPtr pattern = NativeMethods.AclBindingPattern(binding, ref err);
        KafkaException.ThrowIfFfiFailed(ref err);
        IntPtr entry = NativeMethods.AclBindingEntry(binding, ref err);
        KafkaException.ThrowIfFfiFailed(ref err);

        // Arguments run left to right, so each inner getter stores its error in err just before
        // the enclosing Read helper checks it; an error from ResourcePatternName, for example, is
        // thrown before its pointer is converted.
        var copiedPattern = new ResourcePattern(
            ReadResourceType(NativeMethods.ResourcePatternResourceType(pattern, ref err), ref err),
            ReadString(NativeMethods.ResourcePatternName(pattern, ref err), ref err) ?? string.Empty,
            ReadPatternType(NativeMethods.ResourcePatternPatternType(pattern, ref err), ref err));
        var copiedEntry = new AccessControlEntry(
            ReadString(NativeMethods.AccessControlEntryPrincipal(entry, ref err), ref err) ?? string.Empty,
            ReadString(NativeMethods.AccessControlEntryHost(entry, ref err), ref err) ?? string.Empty,
            ReadOperation(NativeMethods.AccessControlEntryOperation(entry, ref err), ref err),
            ReadPermissionType(NativeMethods.AccessControlEntryPermissionType(entry, ref err), ref err));
        return new AclBinding(copiedPattern, copiedEntry);
    }

    /// <summary>
    /// Unlike CopyOutBinding, null strings stay null in the filter instead of being replaced with
    /// empty strings.
    /// </summary>
    internal static AclBindingFilter CopyOutFilter(IntPtr filter)
    {
        IntPtr err = IntPtr.Zero;
        IntPtr pattern = NativeMethods.AclBindingFilterPatternFilter(filter, ref err);
        KafkaException.ThrowIfFfiFailed(ref err);
        IntPtr entry = NativeMethods.AclBindingFilterEntryFilter(filter, ref err);
        KafkaException.ThrowIfFfiFailed(ref err);

        var resource = new ResourcePatternFilter(
            ReadResourceType(NativeMethods.ResourcePatternFilterResourceType(pattern, ref err), ref err),
            ReadString(NativeMethods.ResourcePatternFilterName(pattern, ref err), ref err),
            ReadPatternType(NativeMethods.ResourcePatternFilterPatternType(pattern, ref err), ref err));
        var access = new AccessControlEntryFilter(
            ReadString(NativeMethods.AccessControlEntryFilterPrincipal(entry, ref err), ref err),
            ReadString(NativeMethods.AccessControlEntryFilterHost(entry, ref err), ref err),
            ReadOperation(NativeMethods.AccessControlEntryFilterOperation(entry, ref err), ref err),
            ReadPermissionType(NativeMethods.AccessControlEntryFilterPermissionType(entry, ref err), ref err));
        return new AclBindingFilter(resource, access);
    }

    /// <summary>
    /// Copies every binding in a native list by index and leaves the list and its elements for the
    /// caller to release; a size of zero gives an empty collection.
    /// </summary>
    internal static IReadOnlyCollection<AclBinding> CopyOutBindings(IntPtr bindings)
    {
        IntPtr err = IntPtr.Zero;
        int size = NativeMethods.ListSize(bindings, ref err);
        KafkaException.ThrowIfFfiFailed(ref err);
        var bindingList = new List<AclBinding>(size);
        for (int i = 0; i < size; i++)
        {
            IntPtr binding = NativeMethods.ListGet(bindings, i, ref err);
            KafkaException.ThrowIfFfiFailed(ref err);
            bindingList.Add(CopyOutBinding(binding));
        }
        return bindingList;
    }

    /// <summary>
    /// Builds one FilterResult per native entry; a zero binding pointer becomes a null binding.
    /// </summary>
    internal static DeleteAclsResult.FilterResults CopyOutFilterResults(IntPtr filterResults)
    {
        IntPtr err = IntPtr.Zero;
        IntPtr values = NativeMethods.DeleteAclsFilterResultsValues(filterResults, ref err);
        KafkaException.ThrowIfFfiFailed(ref err);

        try
        {
            int size = NativeMethods.ListSize(values, ref err);
            KafkaException.ThrowIfFfiFailed(ref err);

            var results = new List<DeleteAclsResult.FilterResult>(size);
            for (int i = 0; i < size; i++)
            {
                IntPtr result = NativeMethods.ListGet(values, i, ref err);
                KafkaException.ThrowIfFfiFailed(ref err);
                IntPtr binding = NativeMethods.DeleteAclsFilterResultBinding(result, ref err);
                KafkaException.ThrowIfFfiFailed(ref err);
                IntPtr errorPtr = NativeMethods.DeleteAclsFilterResultError(result, ref err);
                KafkaException.ThrowIfFfiFailed(ref err);
                Exception? exception = KafkaException.FromFfiError(errorPtr, false);
                // Only an ApiException fits the result's error slot, so any other failure is
                // thrown and aborts the whole copy.
                if (exception != null && exception is not ApiException)
                {
                    throw exception;
                }

                results.Add(new DeleteAclsResult.FilterResult(
                    binding == IntPtr.Zero ? null : CopyOutBinding(binding),
                    (ApiException?)exception));
            }
            return new DeleteAclsResult.FilterResults(results);
        }
        finally
        {
            // Reset so ListDestroy starts from a clean error slot whatever an earlier failure
            // left; a destroy error is freed rather than thrown, so it cannot replace the returned
            // result or an exception already propagating.
            err = IntPtr.Zero;
            NativeMethods.ListDestroy(values, ref err);
            if (err != IntPtr.Zero)
            {
                NativeMethods.ErrorDestroy(err);
            }
        }
    }

    /// <summary>
    /// The resource-type and pattern-type handles come from code lookups and are not destroyed
    /// here; the name stays pinned only for the native call, so its pointer is valid just inside
    /// the using block.
    /// </summary>
    private static IntPtr NewPattern(ResourcePattern pattern)
    {
        IntPtr resourceType = ResourceTypeSingleton(pattern.ResourceType());
        IntPtr patternType = PatternTypeSingleton(pattern.PatternType());
        using (Utf8Marshal.PinnedUtf8String name = Utf8Marshal.Pin(pattern.Name()))
        {
            IntPtr err = IntPtr.Zero;
            IntPtr value = NativeMethods.ResourcePatternNew(
                resourceType, name.Pointer, patternType, ref err);
            KafkaException.ThrowIfFfiFailed(ref err);
            return value;
        }
    }

    private static IntPtr NewEntry(AccessControlEntry entry)
    {
        IntPtr operation = OperationSingleton(entry.Operation());
        IntPtr permission = PermissionTypeSingleton(entry.PermissionType());
        using (Utf8Marshal.PinnedUtf8String principal = Utf8Marshal.Pin(entry.Principal()))
        using (Utf8Marshal.PinnedUtf8String host = Utf8Marshal.Pin(entry.Host()))
        {
            IntPtr err = IntPtr.Zero;
            IntPtr value = NativeMethods.AccessControlEntryNew(
                principal.Pointer, host.Pointer, operation, permission, ref err);
            KafkaException.ThrowIfFfiFailed(ref err);
            return value;
        }
    }

    /// <summary>
    /// A null name is sent as a zero pointer instead of being pinned.
    /// </summary>
    private static IntPtr NewPatternFilter(ResourcePatternFilter pattern)
    {
        IntPtr resourceType = ResourceTypeSingleton(pattern.ResourceType());
        IntPtr patternType = PatternTypeSingleton(pattern.PatternType());
        using (Utf8Marshal.PinnedUtf8String? name = PinOrNull(pattern.Name()))
        {
            IntPtr err = IntPtr.Zero;
            IntPtr value = NativeMethods.ResourcePatternFilterNew(
                resourceType, name?.Pointer ?? IntPtr.Zero, patternType, ref err);
            KafkaException.ThrowIfFfiFailed(ref err);
            return value;
        }
    }

    /// <summary>
    /// Same as NewEntry, except that a null principal or host is sent as a zero pointer.
    /// </summary>
    private static IntPtr NewEntryFilter(AccessControlEntryFilter entry)
    {
        IntPtr operation = OperationSingleton(entry.Operation());
        IntPtr permission = PermissionTypeSingleton(entry.PermissionType());
        using (Utf8Marshal.PinnedUtf8String? principal = PinOrNull(entry.Principal()))
        using (Utf8Marshal.PinnedUtf8String? host = PinOrNull(entry.Host()))
        {
            IntPtr err = IntPtr.Zero;
            IntPtr value = NativeMethods.AccessControlEntryFilterNew(
                principal?.Pointer ?? IntPtr.Zero,
                host?.Pointer ?? IntPtr.Zero,
                operation,
                permission,
                ref err);
            KafkaException.ThrowIfFfiFailed(ref err);
            return value;
        }
    }

    /// <summary>
    /// Returns null for a null string, and a using statement skips disposal of a null value, so
    /// only strings that were actually pinned are released.
    /// </summary>
    private static Utf8Marshal.PinnedUtf8String? PinOrNull(string? value) =>
        value == null ? null : Utf8Marshal.Pin(value);

    /// <summary>
    /// Each of these four lookups normalizes the managed enum with DefinedOrUnknown, casts it to a
    /// signed byte code and asks the native side for the matching handle; they differ only in the
    /// enum and the native function.
    /// </summary>
    private static IntPtr ResourceTypeSingleton(ResourceType value)
    {
        IntPtr err = IntPtr.Zero;
        IntPtr singleton = NativeMethods.ResourceTypeFromCode(
            (sbyte)AclEnumCodes.DefinedOrUnknown(value), ref err);
        KafkaException.ThrowIfFfiFailed(ref err);
        return singleton;
    }

    private static IntPtr PatternTypeSingleton(PatternType value)
    {
        IntPtr err = IntPtr.Zero;
        IntPtr singleton = NativeMethods.PatternTypeFromCode(
            (sbyte)AclEnumCodes.DefinedOrUnknown(value), ref err);
        KafkaException.ThrowIfFfiFailed(ref err);
        return singleton;
    }

    private static IntPtr OperationSingleton(AclOperation value)
    {
        IntPtr err = IntPtr.Zero;
        IntPtr singleton = NativeMethods.AclOperationFromCode(
            (sbyte)AclEnumCodes.DefinedOrUnknown(value), ref err);
        KafkaException.ThrowIfFfiFailed(ref err);
        return singleton;
    }

    private static IntPtr PermissionTypeSingleton(AclPermissionType value)
    {
        IntPtr err = IntPtr.Zero;
        IntPtr singleton = NativeMethods.AclPermissionTypeFromCode(
            (sbyte)AclEnumCodes.DefinedOrUnknown(value), ref err);
        KafkaException.ThrowIfFfiFailed(ref err);
        return singleton;
    }

    /// <summary>
    /// The leading check handles the error left by the getter that produced singleton, which runs
    /// as this call's argument; the code read back is normalized with DefinedOrUnknown, as on the
    /// way in.
    /// </summary>
    private static ResourceType ReadResourceType(IntPtr singleton, ref IntPtr outErr)
    {
        KafkaException.ThrowIfFfiFailed(ref outErr);
        sbyte code = NativeMethods.ResourceTypeCode(singleton, ref outErr);
        KafkaException.ThrowIfFfiFailed(ref outErr);
        return AclEnumCodes.DefinedOrUnknown((ResourceType)code);
    }

    private static PatternType ReadPatternType(IntPtr singleton, ref IntPtr outErr)
    {
        KafkaException.ThrowIfFfiFailed(ref outErr);
        sbyte code = NativeMethods.PatternTypeCode(singleton, ref outErr);
        KafkaException.ThrowIfFfiFailed(ref outErr);
        return AclEnumCodes.DefinedOrUnknown((PatternType)code);
    }

    private static AclOperation ReadOperation(IntPtr singleton, ref IntPtr outErr)
    {
        KafkaException.ThrowIfFfiFailed(ref outErr);
        sbyte code = NativeMethods.AclOperationCode(singleton, ref outErr);
        KafkaException.ThrowIfFfiFailed(ref outErr);
        return AclEnumCodes.DefinedOrUnknown((AclOperation)code);
    }

    private static AclPermissionType ReadPermissionType(IntPtr singleton, ref IntPtr outErr)
    {
        KafkaException.ThrowIfFfiFailed(ref outErr);
        sbyte code = NativeMethods.AclPermissionTypeCode(singleton, ref outErr);
        KafkaException.ThrowIfFfiFailed(ref outErr);
        return AclEnumCodes.DefinedOrUnknown((AclPermissionType)code);
    }

    /// <summary>
    /// Checks the getter's error before converting value, and returns whatever PtrToString gives;
    /// some callers map a null result to an empty string and others keep it.
    /// </summary>
    private static string? ReadString(IntPtr value, ref IntPtr outErr)
    {
        KafkaException.ThrowIfFfiFailed(ref outErr);
        return Utf8Marshal.PtrToString(value);
    }

    /// <summary>
    /// A zero handle is skipped, and a native error from destruction is released instead of raised,
    /// so these calls in finally blocks do not raise destruction errors.
    /// </summary>
    private static void Destroy(IntPtr native, NativeDestroy destroy)
    {
        if (native == IntPtr.Zero)
        {
            return;
        }
        IntPtr err = IntPtr.Zero;
        destroy(native, ref err);
        if (err != IntPtr.Zero)
        {
            NativeMethods.ErrorDestroy(err);
        }
    }
}
