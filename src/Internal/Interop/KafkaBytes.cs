using System;
using System.Runtime.CompilerServices;

namespace Confluent.Kafka.Internal.Interop
{
    // A native data pointer paired with its length.
    internal readonly struct KafkaBytes
    {
        internal readonly IntPtr Data;
        internal readonly int Length;

        /// <summary>
        /// Holds no ownership. Copying the struct copies only the pointer and the length.
        /// </summary>
        internal KafkaBytes(IntPtr data, int length)
        {
            this.Data = data;
            this.Length = length;
        }
    }
}
