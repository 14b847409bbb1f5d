/*
 * Copies authorized-operation codes from native data into managed lists, where null means the data
 * is absent, and passes every code through DefinedOrUnknown. CopyOut reads through caller-supplied
 * callbacks, and CopyOutList reads a native list by index. CopyOutAndDestroy wraps CopyOutList and
 * destroys the list even if copying throws.
 */
using System;
using System.Collections.Generic;
using Confluent.Kafka.Common;
using Confluent.Kafka.Common.Acl;

namespace Confluent.Kafka.Internal.Interop;
internal static class AuthorizedOperationsMarshal
{
    internal static IReadOnlyCollection<AclOperation>? CopyOut(
        IntPtr owner,
        Func<IntPtr, bool> has,
        Func<IntPtr, int> count,
        Func<IntPtr, int, int> read)
    {
        if (!has(owner))
        {
            return null;
        }
        int size = count(owner);
        // Math.Max keeps a negative count out of the list capacity; the loop then adds nothing,
        // which gives an empty list.
        var results = new List<AclOperation>(Math.Max(size, 0));
        for (int i = 0; i < size; i++)
        {
            results.Add(AclEnumCodes.DefinedOrUnknown((AclOperation)read(owner, i)));
        }
        return results;
    }

    internal static IReadOnlyCollection<AclOperation>? CopyOutList(IntPtr list)
    {
        if (list == IntPtr.Zero)
        {
            return null;
        }
        IntPtr err = IntPtr.Zero;
        int size = NativeMethods.ListSize(list, ref err);
        KafkaException.ThrowIfFfiFailed(ref err);
        var results = new List<AclOperation>(size);
        for (int i = 0; i < size; i++)
        {
            IntPtr entry = NativeMethods.ListGet(list, i, ref err);
            KafkaException.ThrowIfFfiFailed(ref err);
            sbyte code = NativeMethods.AclOperationCode(entry, ref err);
            KafkaException.ThrowIfFfiFailed(ref err);
            results.Add(AclEnumCodes.DefinedOrUnknown((AclOperation)code));
        }
        return results;
    }

    internal static IReadOnlyCollection<AclOperation>? CopyOutAndDestroy(IntPtr list)
    {
        if (list == IntPtr.Zero)
        {
            return null;
        }
        try
        {
            return CopyOutList(list);
        }
        finally
        {
            // A destroy error is released rather than thrown, so it cannot hide the result or an
            // exception from the copy.
            IntPtr err = IntPtr.Zero;
            NativeMethods.ListDestroy(list, ref err);
            if (err != IntPtr.Zero)
            {
                NativeMethods.ErrorDestroy(err);
            }
        }
    }
}
