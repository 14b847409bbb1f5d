/*
 * Copies a native string list into a managed string array, and can destroy the list afterwards.
 */
using System;
using System.Collections.Generic;
using Confluent.Kafka.Common;

namespace Confluent.Kafka.Internal.Interop;

internal static class StringListMarshal
{
    internal static IReadOnlyCollection<string> CopyOut(nint list)
    {
        nint error = IntPtr.Zero;
        int count = NativeMethods.ListSize(list, ref error);
        KafkaException.ThrowIfFfiFailed(ref error);

        // A zero or negative count returns the shared empty array without reading any item.
        if (count <= 0)
            return Array.Empty<string>();

        string[] names = new string[count];
        for (int i = 0; i < count; i++)
        {
            nint name = NativeMethods.ListGet(list, i, ref error);
            KafkaException.ThrowIfFfiFailed(ref error);
            // A null item pointer becomes an empty string.
            names[i] = Utf8Marshal.PtrToString(name) ?? string.Empty;
        }

        return names;
    }

    internal static IReadOnlyCollection<string> CopyOutAndDestroy(nint list)
    {
        try
        {
            return CopyOut(list);
        }
        finally
        {
            // The list is destroyed even when copying threw, and a destroy error is raised through
            // ThrowIfFfiFailed on that path too.
            nint error = IntPtr.Zero;
            NativeMethods.ListDestroy(list, ref error);
            KafkaException.ThrowIfFfiFailed(ref error);
        }
    }
}
