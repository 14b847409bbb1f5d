using System;
using Confluent.Kafka.Common;

namespace Confluent.Kafka.Internal.Interop
{
    /// <summary>
    ///     Copies native <c>Uuid</c> handles out as managed <see cref="Uuid"/> values.
    /// </summary>
    internal static class UuidMarshal
    {
        /// <summary>
        ///     Copies a borrowed uuid handle out; a null handle reads as null. The two unsigned halves
        ///     are reinterpreted bit for bit as the signed halves of the managed value.
        /// </summary>
        internal static Uuid CopyOut(IntPtr uuid)
        {
            if (uuid == IntPtr.Zero)
            {
                return null;
            }

            IntPtr outErr = IntPtr.Zero;
            ulong mostSignificantBits = NativeMethods.UuidMostSignificantBits(uuid, ref outErr);
            KafkaException.ThrowIfFfiFailed(ref outErr);
            ulong leastSignificantBits = NativeMethods.UuidLeastSignificantBits(uuid, ref outErr);
            KafkaException.ThrowIfFfiFailed(ref outErr);
            return new Uuid(unchecked((long)mostSignificantBits), unchecked((long)leastSignificantBits));
        }
    }
}
