/*
 * Builds native admin-options objects from managed options: it creates the native object, applies
 * the setter names from setters.InOrder one by one through the callback, and returns the handle
 * for release with Free.
 */
using System;
using Confluent.Kafka.Admin;
using Confluent.Kafka.Common;
using Confluent.Kafka.Common.Acl;
using Confluent.Kafka.Common.Errors;

namespace Confluent.Kafka.Internal.Interop;

internal static class AdminOptionsMarshal
{
    internal delegate IntPtr New(ref IntPtr outErr);
    internal delegate void Set<TOptions>(IntPtr native, TOptions options, string setter, ref IntPtr outErr);
    internal delegate void Destroy(IntPtr native, ref IntPtr outErr);

    internal static IntPtr Build<TOptions>(
        New create, TOptions? options, OptionSetters? setters, Set<TOptions> set, Destroy destroy)
        where TOptions : class
    {
        // Null options mean no native object is made, and callers get a zero handle.
        if (options == null)
        {
            return IntPtr.Zero;
        }
        IntPtr err = IntPtr.Zero;
        IntPtr native = create(ref err);
        KafkaException.ThrowIfFfiFailed(ref err);
        if (setters == null)
        {
            return native;
        }
        try
        {
            foreach (string setter in setters.InOrder)
            {
                set(native, options, setter, ref err);
                KafkaException.ThrowIfFfiFailed(ref err);
            }
        }
        catch
        {
            // A failing setter frees the partly configured object before the exception is
            // rethrown, so it is not leaked.
            Free(native, destroy);
            throw;
        }
        return native;
    }

    internal static void Free(IntPtr native, Destroy destroy)
    {
        IntPtr err = IntPtr.Zero;
        destroy(native, ref err);
        if (err != IntPtr.Zero)
        {
            NativeMethods.ErrorDestroy(err);
        }
    }
}
