using System;
using System.Collections.Generic;
using Confluent.Kafka.Common;

namespace Confluent.Kafka.Internal.Interop;

internal static class StringMapMarshal
{
    /// <summary>
    ///     Copies a borrowed map keyed by text out in map order, each value through
    ///     <paramref name="copyValue"/>. The keys are compared ordinally, a null key becomes empty,
    ///     and a repeated key keeps the value from the later index. The map and its entries stay
    ///     with their owner.
    /// </summary>
    internal static IReadOnlyDictionary<string, T> CopyOutStringKeyed<T>(IntPtr map, Func<IntPtr, T> copyValue)
    {
        IntPtr error = IntPtr.Zero;
        int size = NativeMethods.MapSize(map, ref error);
        KafkaException.ThrowIfFfiFailed(ref error);
        var copied = new Dictionary<string, T>(Math.Max(size, 0), StringComparer.Ordinal);
        for (int i = 0; i < size; i++)
        {
            IntPtr keyPtr = NativeMethods.MapKey(map, i, ref error);
            KafkaException.ThrowIfFfiFailed(ref error);
            IntPtr valuePtr = NativeMethods.MapValue(map, i, ref error);
            KafkaException.ThrowIfFfiFailed(ref error);
            copied[Utf8Marshal.PtrToString(keyPtr) ?? string.Empty] = copyValue(valuePtr);
        }
        return copied;
    }
}
