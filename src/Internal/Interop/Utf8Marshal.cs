using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Confluent.Kafka.Internal.Interop
{
    /// <summary>
    ///     UTF-8 text across the native boundary: strings in are pinned NUL-terminated copies,
    ///     strings out are copied from borrowed NUL-terminated pointers.
    /// </summary>
    internal static class Utf8Marshal
    {
        /// <summary>
        ///     UTF-8 without a byte-order mark that writes '?' for an unpaired surrogate and reads
        ///     U+FFFD for malformed input.
        /// </summary>
        internal static readonly Encoding QuestionMarkUtf8 =
            Encoding.GetEncoding(Encoding.UTF8.CodePage, new EncoderReplacementFallback("?"), new DecoderReplacementFallback("\uFFFD"));

        /// <summary>
        ///     Copies the NUL-terminated UTF-8 text at <paramref name="pointer"/>; a zero pointer reads null.
        /// </summary>
        internal static string PtrToString(IntPtr pointer) => Marshal.PtrToStringUTF8(pointer);

        /// <summary>
        ///     Decodes UTF-8 bytes, malformed sequences as U+FFFD.
        /// </summary>
        internal static string GetString(ReadOnlySpan<byte> bytes) => QuestionMarkUtf8.GetString(bytes);

        /// <summary>
        ///     A pinned NUL-terminated UTF-8 copy of <paramref name="value"/>, valid until it is disposed.
        /// </summary>
        internal static PinnedUtf8String Pin(string value) => new PinnedUtf8String(value);

        /// <summary>
        ///     A NUL-terminated UTF-8 copy of a string, pinned until Dispose.
        /// </summary>
        internal sealed class PinnedUtf8String : IDisposable
        {
            private GCHandle _handle;

            internal PinnedUtf8String(string value)
            {
                // The array is one byte longer than the text, so its last byte is the terminator.
                byte[] bytes = new byte[QuestionMarkUtf8.GetByteCount(value) + 1];
                QuestionMarkUtf8.GetBytes(value, 0, value.Length, bytes, 0);
                _handle = GCHandle.Alloc(bytes, GCHandleType.Pinned);
                Pointer = _handle.AddrOfPinnedObject();
            }

            /// <summary>
            ///     The address of the first byte.
            /// </summary>
            internal IntPtr Pointer { get; }

            public void Dispose()
            {
                if (_handle.IsAllocated)
                {
                    _handle.Free();
                }
            }
        }
    }
}
