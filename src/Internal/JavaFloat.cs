using System.Runtime.InteropServices;

namespace Confluent.Kafka.Internal
{
    internal static class JavaFloat
    {
        /// <summary>The IEEE 754 bits of <paramref name="value"/>, NaN payloads included.</summary>
        internal static int FloatToRawIntBits(float value)
        {
            var converter = default(Bits);
            converter.Float = value;
            return converter.Int;
        }

        /// <summary>The float those IEEE 754 bits encode; the payload of a NaN reaches the value unchanged.</summary>
        internal static float IntBitsToFloat(int bits)
        {
            var converter = default(Bits);
            converter.Int = bits;
            return converter.Float;
        }

        /// <summary>
        /// Both fields share offset 0, so writing one and reading the other reinterprets the four
        /// bytes with no numeric conversion, keeping NaN payloads.
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        private struct Bits
        {
            [FieldOffset(0)]
            public float Float;

            [FieldOffset(0)]
            public int Int;
        }
    }
}
