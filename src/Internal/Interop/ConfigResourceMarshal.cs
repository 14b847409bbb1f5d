/*
 * Converts configuration resource types and resources between managed values and native handles,
 * mapping numeric type ids through TypeFromId and reading the resource name as UTF-8.
 */
using System;
using Confluent.Kafka.Common;
using Confluent.Kafka.Common.Config;
namespace Confluent.Kafka.Internal.Interop
{
    internal static class ConfigResourceMarshal
    {
        /// <summary>
        /// Ids outside 0 through 255 give UNKNOWN without calling ForId; for example, both -1 and
        /// 300 do.
        /// </summary>
        internal static ConfigResourceType TypeFromId(int id)
            => id is < 0 or > byte.MaxValue
                ? ConfigResourceType.UNKNOWN
                : ConfigResourceTypeMethods.ForId((byte)id);

        internal static IntPtr NativeType(ConfigResourceType type)
        {
            IntPtr outErr = IntPtr.Zero;
            IntPtr result = NativeMethods.ConfigResourceTypeForId((sbyte)TypeFromId((int)type), ref outErr);
            KafkaException.ThrowIfFfiFailed(ref outErr);
            return result;
        }

        internal static IntPtr Build(ConfigResource resource)
        {
            IntPtr type = NativeType(resource.Type());
            IntPtr outErr = IntPtr.Zero;
            IntPtr result;
            // The name stays pinned only for the ConfigResourceNew call, and the error is checked
            // after the pin is released.
            using (Utf8Marshal.PinnedUtf8String name = Utf8Marshal.Pin(resource.Name()))
                result = NativeMethods.ConfigResourceNew(type, name.Pointer, ref outErr);
            KafkaException.ThrowIfFfiFailed(ref outErr);
            return result;
        }

        internal static ConfigResource CopyOut(IntPtr resource)
        {
            IntPtr outErr = IntPtr.Zero;
            IntPtr type = NativeMethods.ConfigResourceGetType(resource, ref outErr);
            KafkaException.ThrowIfFfiFailed(ref outErr);
            // The sbyte id widens to int, so a negative id maps to UNKNOWN.
            sbyte id = NativeMethods.ConfigResourceTypeId(type, ref outErr);
            KafkaException.ThrowIfFfiFailed(ref outErr);
            IntPtr name = NativeMethods.ConfigResourceName(resource, ref outErr);
            KafkaException.ThrowIfFfiFailed(ref outErr);
            return new ConfigResource(TypeFromId(id), Utf8Marshal.PtrToString(name) ?? string.Empty);
        }

        /// <summary>
        /// A zero handle is skipped, and a destroy error is freed rather than thrown.
        /// </summary>
        internal static void Destroy(IntPtr resource)
        {
            if (resource == IntPtr.Zero)
                return;
            IntPtr outErr = IntPtr.Zero;
            NativeMethods.ConfigResourceDestroy(resource, ref outErr);
            if (outErr != IntPtr.Zero)
                NativeMethods.ErrorDestroy(outErr);
        }
    }
}
