/*
 * Turns a charset name from a serde's settings into one of nine coding behaviours and converts
 * between strings and bytes the way the matching JVM charset does. ConfiguredName reads the name
 * from the settings, using the deserializer key when the first is unset. Configured and ForName
 * fold the name to lower case and look it up in the alias table. Encode and Decode then pick a
 * static helper from the instance's kind. The instances in the table are shared and never change
 * after construction, and every helper builds its own buffer for each call.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Confluent.Kafka.Common.Errors;
using Confluent.Kafka.Internal.Interop;

namespace Confluent.Kafka.Internal
{
    // The java.nio.charset.Charset names the value of a serde's `encoding*` setting maps onto.
    // The name is canonicalized case-insensitively against the aliases table to the behavioral
    // class the JVM implementation would run, and the class selects a coding function pair
    // matching that implementation bit for bit on the byte strings a JVM encoder can produce.
    internal sealed class JavaCharset
    {
        // Java substitutes this character for unmatched and malformed input.
        const char Replacement = '�';

        // The byte order a decoder expects; None reads it from a leading byte order mark and
        // falls back to big-endian.
        const int ByteOrderNone = 0;
        /// <summary>
        /// Decode passes Big or Little for the BE and LE kinds, and None for the plain UTF-16 and
        /// UTF-32 kinds.
        /// </summary>
        const int ByteOrderBig = 1;
        const int ByteOrderLittle = 2;

        /// <summary>
        /// UTF-16 and UTF-32 are the kinds that handle a byte order mark. Utf32 and Utf32Be encode
        /// alike and differ only when decoding.
        /// </summary>
        enum Kind
        {
            Utf8,
            Utf16,
            Utf16Be,
            Utf16Le,
            Utf32,
            Utf32Be,
            Utf32Le,
            UsAscii,
            Iso88591
        }

        /// <summary>
        /// Instances are shared through the alias table, so the kind is fixed when the instance is
        /// built.
        /// </summary>
        readonly Kind _kind;

        /// <summary>
        /// Instances are built only by the static fields below, one for each kind.
        /// </summary>
        JavaCharset(Kind kind)
        {
            _kind = kind;
        }

        /// <summary>The canonical Charset the <paramref name="name"/> refers to; <c>null</c> when Java has no such charset.</summary>
        internal static JavaCharset ForName(string name)
        {
            // Every IANA alias of these charsets is in the single-byte range, where | 0x20 folds
            // only over the Latin capitals themselves.
            var folded = new char[name.Length];
            // Only A to Z are lowered, so "UTF-8" becomes "utf-8" and every other character stays
            // as it is. A null name throws when Length is read.
            for (var i = 0; i < name.Length; i++)
            {
                var c = name[i];
                folded[i] = c is >= 'A' and <= 'Z' ? (char)(c | 0x20) : c;
            }

            // The table compares ordinally, so the folded name must match an alias exactly; an
            // unknown name gives null instead of an exception.
            return s_byName.TryGetValue(new string(folded), out var charset) ? charset : null;
        }

        /// <summary>The charset name the <paramref name="property"/> setting, or its deserializer form <paramref name="fallback"/>, names; <c>null</c> when neither does.</summary>
        internal static string ConfiguredName(IReadOnlyDictionary<string, object> configs, string property, string fallback)
        {
            // Missing settings are an argument error here rather than a silent null.
            if (configs == null)
            {
                throw new ArgumentNullException(nameof(configs));
            }

            // TryGetValue sets value to null on a miss, so an absent key and a key holding null
            // both fall through to the fallback key.
            configs.TryGetValue(property, out var value);
            if (value == null)
            {
                configs.TryGetValue(fallback, out value);
            }

            // A value that is not a string, such as a number, gives null just as an absent one
            // does.
            return value as string;
        }

        /// <summary>The charset <paramref name="name"/> refers to; the serde's configuration error when Java has no charset of that name.</summary>
        internal static JavaCharset Configured(string name)
        {
            // A name Java lacks becomes a SerializationException that carries the name, with an
            // IllegalArgumentException as its inner exception.
            return ForName(name) ?? throw new SerializationException(
                "Unsupported encoding " + name, new IllegalArgumentException(name));
        }

        /// <summary>The bytes the JVM charset encoder produces for <paramref name="text"/>.</summary>
        internal byte[] Encode(string text)
        {
            // Marked UTF-16 writes FE FF and then big-endian units, but an empty string gives no
            // bytes at all, not a lone mark. UTF-32 writes no mark. Only the Latin-1 kind reaches
            // the default arm, so 'é' (U+00E9) becomes 3F in US-ASCII and E9 in Latin-1.
            return _kind switch
            {
                Kind.Utf8 => Utf8Marshal.QuestionMarkUtf8.GetBytes(text),
                Kind.Utf16 => text.Length == 0 ? Array.Empty<byte>() : EncodeUtf16(text, bigEndian: true, mark: true),
                Kind.Utf16Be => EncodeUtf16(text, bigEndian: true, mark: false),
                Kind.Utf16Le => EncodeUtf16(text, bigEndian: false, mark: false),
                Kind.Utf32 or Kind.Utf32Be => EncodeUtf32(text, bigEndian: true),
                Kind.Utf32Le => EncodeUtf32(text, bigEndian: false),
                Kind.UsAscii => EncodeSingleByte(text, 0x7F),
                _ => EncodeSingleByte(text, 0xFF)
            };
        }

        /// <summary>The string the JVM charset decoder produces for the whole of <paramref name="data"/>.</summary>
        internal string Decode(ReadOnlySpan<byte> data)
        {
            // The plain UTF-16 and UTF-32 kinds pass None, so a leading byte order mark chooses
            // the byte order.
            return _kind switch
            {
                Kind.Utf8 => DecodeUtf8(data),
                Kind.Utf16 => DecodeUtf16(data, ByteOrderNone),
                Kind.Utf16Be => DecodeUtf16(data, ByteOrderBig),
                Kind.Utf16Le => DecodeUtf16(data, ByteOrderLittle),
                Kind.Utf32 => DecodeUtf32(data, ByteOrderNone),
                Kind.Utf32Be => DecodeUtf32(data, ByteOrderBig),
                Kind.Utf32Le => DecodeUtf32(data, ByteOrderLittle),
                Kind.UsAscii => DecodeSingleByte(data, 0x7F),
                _ => DecodeSingleByte(data, 0xFF)
            };
        }

        /// <summary>
        /// This field is declared above the table because static field initializers run in textual
        /// order. Moving it below would store null for the UTF-8 aliases.
        /// </summary>
        internal static readonly JavaCharset Utf8 = new JavaCharset(Kind.Utf8);

        /// <summary>
        /// Aliases must be lower case because ForName folds its input before lookup. A duplicate
        /// alias throws in Dictionary.Add and fails the static initializer of the type.
        /// </summary>
        static readonly Dictionary<string, JavaCharset> s_byName = Table(
            (Utf8, new[]
            {
                "utf-8", "utf8", "unicode-1-1-utf-8"
            }),
            (new JavaCharset(Kind.Utf16), new[]
            {
                "utf-16", "utf_16", "utf16", "unicode", "unicodebig"
            }),
            (new JavaCharset(Kind.Utf16Be), new[]
            {
                "utf-16be", "utf_16be", "iso-10646-ucs-2", "x-utf-16be", "unicodebigunmarked"
            }),
            (new JavaCharset(Kind.Utf16Le), new[]
            {
                "utf-16le", "utf_16le", "x-utf-16le", "unicodelittleunmarked"
            }),
            (new JavaCharset(Kind.Utf32), new[]
            {
                "utf-32", "utf_32", "utf32"
            }),
            (new JavaCharset(Kind.Utf32Be), new[]
            {
                "utf-32be", "utf_32be", "x-utf-32be"
            }),
            (new JavaCharset(Kind.Utf32Le), new[]
            {
                "utf-32le", "utf_32le", "x-utf-32le"
            }),
            (new JavaCharset(Kind.UsAscii), new[]
            {
                "us-ascii", "iso-ir-6", "ansi_x3.4-1986", "iso_646.irv:1991", "ascii", "iso646-us", "us", "ibm367", "cp367",
                "csascii", "646", "iso_646.irv:1983", "ansi_x3.4-1968", "ascii7"
            }),
            (new JavaCharset(Kind.Iso88591), new[]
            {
                "iso-8859-1", "iso-ir-100", "iso_8859-1", "latin1", "l1", "ibm819", "cp819", "csisolatin1", "819",
                "ibm-819", "iso8859_1", "iso_8859-1:1987", "iso_8859_1", "8859_1", "iso8859-1"
            }));

        /// <summary>
        /// Spreads each charset over all its aliases, so several keys share one instance.
        /// </summary>
        static Dictionary<string, JavaCharset> Table(params (JavaCharset Charset, string[] Aliases)[] entries)
        {
            var map = new Dictionary<string, JavaCharset>(StringComparer.Ordinal);
            foreach (var (charset, aliases) in entries)
            {
                foreach (var alias in aliases)
                {
                    map.Add(alias, charset);
                }
            }

            return map;
        }

        // Java writes an unpaired surrogate as U+FFFD and keeps a whole pair as its two code units.
        static bool IsPairAt(string text, int index)
        {
            return char.IsHighSurrogate(text[index])
                && index + 1 < text.Length
                && char.IsLowSurrogate(text[index + 1]);
        }

        static byte[] EncodeUtf16(string text, bool bigEndian, bool mark)
        {
            // Each char gives exactly two bytes: a pair keeps both units and an unpaired surrogate
            // becomes one U+FFFD. The mark adds two more, so "a" with a mark is 4 bytes: FE FF 00
            // 61.
            var bytes = new byte[(text.Length + (mark ? 1 : 0)) * 2];
            var at = 0;
            if (mark)
            {
                Put16('\uFEFF', bytes, ref at, bigEndian);
            }

            for (var i = 0; i < text.Length; i++)
            {
                var c = text[i];
                if (IsPairAt(text, i))
                {
                    Put16(c, bytes, ref at, bigEndian);
                    // The prefix increment takes the low surrogate so the loop does not visit it
                    // again.
                    Put16(text[++i], bytes, ref at, bigEndian);
                }
                else
                {
                    Put16(char.IsSurrogate(c) ? Replacement : c, bytes, ref at, bigEndian);
                }
            }

            return bytes;
        }

        /// <summary>
        /// For 'a' the big-endian output is 00 61 and the little-endian output is 61 00; at moves
        /// on by two bytes.
        /// </summary>
        static void Put16(char c, byte[] bytes, ref int at, bool bigEndian)
        {
            bytes[at + (bigEndian ? 0 : 1)] = (byte)((uint)c >> 8);
            bytes[at + (bigEndian ? 1 : 0)] = (byte)c;
            at += 2;
        }

        // Each surrogate pair becomes one scalar and each unpaired surrogate U+FFFD, four bytes apiece.
        static byte[] EncodeUtf32(string text, bool bigEndian)
        {
            // A first pass counts scalars so the array is sized exactly, with each pair counted
            // once; "a" plus a pair gives 2 scalars and 8 bytes.
            var unitsLength = 0;
            for (var i = 0; i < text.Length; i++)
            {
                if (IsPairAt(text, i))
                {
                    i++;
                }

                unitsLength++;
            }

            var bytes = new byte[unitsLength * 4];
            var at = 0;
            for (var i = 0; i < text.Length; i++)
            {
                var c = text[i];
                // For example, D83D DE00 gives 0x1F600, which is written big-endian as 00 01 F6
                // 00.
                var unit = IsPairAt(text, i)
                    ? char.ConvertToUtf32(c, text[++i])
                    : char.IsSurrogate(c) ? Replacement : c;
                bytes[at + (bigEndian ? 0 : 3)] = (byte)((uint)unit >> 24);
                bytes[at + (bigEndian ? 1 : 2)] = (byte)((uint)unit >> 16);
                bytes[at + (bigEndian ? 2 : 1)] = (byte)((uint)unit >> 8);
                bytes[at + (bigEndian ? 3 : 0)] = (byte)unit;
                at += 4;
            }

            return bytes;
        }

        static byte[] EncodeSingleByte(string text, int max)
        {
            // This count must match the writing loop. Only an unmappable char can take a following
            // low surrogate with it, so "a😀" in US-ASCII counts two bytes: 61 3F.
            var length = 0;
            for (var i = 0; i < text.Length; i++)
            {
                if (text[i] > max && IsPairAt(text, i))
                {
                    i++;
                }

                length++;
            }

            var bytes = new byte[length];
            var at = 0;
            for (var i = 0; i < text.Length; i++)
            {
                var c = text[i];
                if (c <= max)
                {
                    bytes[at++] = (byte)c;
                }
                else
                {
                    if (IsPairAt(text, i))
                    {
                        i++;
                    }

                    // An unmappable char, or a whole surrogate pair, gives a single '?'.
                    bytes[at++] = (byte)'?';
                }
            }

            return bytes;
        }

        // The framework decoder's result stands unless it holds U+FFFD; only then is the input
        // decoded again the way Java does, which keeps valid input on the fast path.
        static string DecodeUtf8(ReadOnlySpan<byte> data)
        {
            var decoded = Utf8Marshal.GetString(data);
            // Valid input that holds U+FFFD (EF BF BD) also takes the slow path, and that path
            // decodes it back to U+FFFD.
            return decoded.IndexOf(Replacement) < 0 ? decoded : DecodeUtf8AsJava(data);
        }

        // A UTF-8 to UTF-16 decoder that substitutes U+FFFD for malformed input the way Java does.
        static string DecodeUtf8AsJava(ReadOnlySpan<byte> src)
        {
            // No branch writes more chars than the bytes it consumes, since a four-byte sequence
            // yields two chars, so src.Length is always enough room.
            var chars = new char[src.Length];
            int dst = 0;
            int i = 0;
            int length = src.Length;
            while (i < length)
            {
                int b1 = src[i++];
                if (b1 < 0x80)
                {
                    chars[dst++] = (char)b1;
                }
                else if (b1 is >= 0xC2 and <= 0xDF)
                {
                    if (i < length)
                    {
                        int b2 = src[i++];
                        if (IsNotContinuation(b2))
                        {
                            chars[dst++] = Replacement;
                            // Stepping back lets the bad byte start the next sequence, so C3 41
                            // decodes to U+FFFD followed by 'A'.
                            i--;
                            continue;
                        }

                        chars[dst++] = (char)((b1 & 0x1F) << 6 | b2 & 0x3F);
                    }
                    else
                    {
                        // A lead with nothing after it gives one U+FFFD and ends decoding.
                        chars[dst++] = Replacement;
                        break;
                    }
                }
                else if (b1 is >= 0xE0 and <= 0xEF)
                {
                    if (i + 1 < length)
                    {
                        int b2 = src[i++];
                        int b3 = src[i++];
                        if (IsMalformed3Prefix(b1, b2) || IsNotContinuation(b3))
                        {
                            chars[dst++] = Replacement;
                            // A bad second byte consumes only the lead; a bad third byte consumes
                            // the lead and the second byte. E0 80 80 therefore gives three U+FFFD:
                            // one for the overlong prefix and one for each 80 read as a lead.
                            i -= IsMalformed3Prefix(b1, b2) ? 2 : 1;
                            continue;
                        }

                        var cp = (char)((b1 & 0x0F) << 12 | (b2 & 0x3F) << 6 | b3 & 0x3F);
                        // A surrogate encoded in three bytes, such as ED A0 80 (which yields
                        // D800), passes the prefix check and is replaced here by one U+FFFD.
                        chars[dst++] = char.IsSurrogate(cp) ? Replacement : cp;
                    }
                    else if (i < length && IsMalformed3Prefix(b1, src[i]))
                    {
                        chars[dst++] = Replacement;
                    }
                    else
                    {
                        // A truncated sequence at the end gives one U+FFFD for itself and any
                        // valid trailing byte; E2 82 at the end gives a single U+FFFD.
                        chars[dst++] = Replacement;
                        break;
                    }
                }
                else if (b1 is >= 0xF0 and <= 0xF7)
                {
                    if (i + 2 < length)
                    {
                        int b2 = src[i++];
                        int b3 = src[i++];
                        int b4 = src[i++];
                        // The scalar is built before it is checked. The range test rejects
                        // overlong forms below 0x10000 and values above 0x10FFFF, such as F4 90 80
                        // 80, which would be 0x110000.
                        int scalar = (b1 & 0x07) << 18 | (b2 & 0x3F) << 12 | (b3 & 0x3F) << 6 | b4 & 0x3F;
                        if (IsNotContinuation(b2) || IsNotContinuation(b3) || IsNotContinuation(b4)
                            || scalar < 0x010000 || scalar > 0x10FFFF)
                        {
                            chars[dst++] = Replacement;
                            // A lead of F5 to F7 or a bad second byte consumes only the lead. A
                            // bad third byte consumes two bytes, and otherwise three are consumed,
                            // so F0 9F 41 41 gives U+FFFD, 'A', 'A'.
                            i -= b1 > 0xF4 || IsMalformed4Prefix(b1, b2) ? 3 : IsNotContinuation(b3) ? 2 : 1;
                            continue;
                        }

                        // For 0x1F600, the offset 0xF600 splits into D83D (0xF600 >> 10 = 0x3D)
                        // and DE00 (0xF600 & 0x3FF = 0x200).
                        scalar -= 0x010000;
                        chars[dst++] = (char)(0xD800 + (scalar >> 10));
                        chars[dst++] = (char)(0xDC00 + (scalar & 0x03FF));
                    }
                    else if (b1 > 0xF4 || i < length && IsMalformed4Prefix(b1, src[i]))
                    {
                        chars[dst++] = Replacement;
                    }
                    else
                    {
                        // This branch skips the second byte and emits one U+FFFD. Decoding goes on
                        // only when a following byte exists and is not a continuation byte: F0 9F
                        // 98 at the end gives one U+FFFD, and F0 9F 41 gives U+FFFD then 'A'.
                        i++;
                        chars[dst++] = Replacement;
                        if (i >= length || !IsNotContinuation(src[i]))
                        {
                            break;
                        }
                    }
                }
                else
                {
                    // Stray continuation bytes (80 to BF) and F8 to FF each give one U+FFFD.
                    chars[dst++] = Replacement;
                }
            }

            return new string(chars, 0, dst);
        }

        /// <summary>
        /// Continuation bytes have the form 10xxxxxx.
        /// </summary>
        static bool IsNotContinuation(int b)
        {
            return (b & 0xC0) != 0x80;
        }

        /// <summary>
        /// &amp;&amp; binds tighter than ||. E0 followed by 80 to 9F would be overlong, and any
        /// non-continuation second byte is also malformed.
        /// </summary>
        static bool IsMalformed3Prefix(int b1, int b2)
        {
            return b1 == 0xE0 && (b2 & 0xE0) == 0x80 || IsNotContinuation(b2);
        }

        /// <summary>
        /// F0 needs a second byte from 90 to BF, since anything lower is overlong, and F4 needs 80
        /// to 8F so the value stays at or below 0x10FFFF.
        /// </summary>
        static bool IsMalformed4Prefix(int b1, int b2)
        {
            return b1 == 0xF0 && b2 is < 0x90 or > 0xBF
                || b1 == 0xF4 && (b2 & 0xF0) != 0x80
                || IsNotContinuation(b2);
        }

        /// <summary>
        /// Each byte becomes one char, and bytes above max become U+FFFD; E9 decodes to U+FFFD in
        /// US-ASCII and to 'é' in Latin-1.
        /// </summary>
        static string DecodeSingleByte(ReadOnlySpan<byte> data, int max)
        {
            if (data.IsEmpty)
            {
                return string.Empty;
            }

            var chars = new char[data.Length];
            for (var i = 0; i < data.Length; i++)
            {
                chars[i] = data[i] <= max ? (char)data[i] : Replacement;
            }

            return new string(chars);
        }

        static string DecodeUtf16(ReadOnlySpan<byte> data, int expected)
        {
            if (data.IsEmpty)
            {
                return string.Empty;
            }

            // This allows one char for every two bytes, plus one for a U+FFFD at the end.
            var chars = new char[data.Length / 2 + 1];
            var length = 0;
            var order = expected;
            var at = 0;
            while (data.Length - at > 1)
            {
                // The mark is checked only at the first unit, because order is no longer None
                // after it. 65534 is FFFE read big-endian, so FF FE 61 00 decodes to "a". With no
                // mark, the first two bytes are data.
                if (order == ByteOrderNone)
                {
                    var mark = (char)(data[at] << 8 | data[at + 1]);
                    if (mark == '\uFEFF' || mark == 65534)
                    {
                        order = mark == '\uFEFF' ? ByteOrderBig : ByteOrderLittle;
                        at += 2;
                        continue;
                    }

                    order = ByteOrderBig;
                }

                var unit = Unit16(data, at, order);
                if (!char.IsSurrogate(unit))
                {
                    chars[length++] = unit;
                    at += 2;
                }
                else if (char.IsLowSurrogate(unit))
                {
                    chars[length++] = Replacement;
                    at += 2;
                }
                else
                {
                    // A high surrogate with fewer than four bytes left stops the loop; the
                    // trailing check then adds one U+FFFD, so D8 3D 00 gives a single U+FFFD.
                    if (data.Length - at < 4)
                    {
                        break;
                    }

                    var low = Unit16(data, at + 2, order);
                    if (char.IsLowSurrogate(low))
                    {
                        chars[length++] = unit;
                        chars[length++] = low;
                    }
                    else
                    {
                        // Both units are consumed for one U+FFFD, so D8 3D 00 61 gives U+FFFD and
                        // the 'a' is not emitted.
                        chars[length++] = Replacement;
                    }

                    at += 4;
                }
            }

            // An odd last byte, or a high surrogate cut off at the end, gives one U+FFFD.
            if (at < data.Length)
            {
                chars[length++] = Replacement;
            }

            return new string(chars, 0, length);
        }

        static char Unit16(ReadOnlySpan<byte> data, int at, int order)
        {
            return order == ByteOrderLittle
                ? (char)(data[at + 1] << 8 | data[at])
                : (char)(data[at] << 8 | data[at + 1]);
        }

        static string DecodeUtf32(ReadOnlySpan<byte> data, int expected)
        {
            if (data.IsEmpty)
            {
                return string.Empty;
            }

            // This allows two chars for every four bytes, plus one for a U+FFFD at the end.
            var chars = new char[data.Length / 4 * 2 + 1];
            var length = 0;
            var order = expected == ByteOrderNone ? ByteOrderBig : expected;
            var at = 0;
            if (data.Length >= 4)
            {
                // The mark is read big-endian: 00 00 FE FF selects big-endian and FF FE 00 00
                // reads as 0xFFFE0000 and selects little-endian. A mark against a fixed order is
                // not consumed, and it decodes above 0x10FFFF to U+FFFD.
                var first = Unit32(data, 0, ByteOrderBig);
                if (first == 0x0000FEFF && expected != ByteOrderLittle)
                {
                    order = ByteOrderBig;
                    at = 4;
                }
                else if (first == 0xFFFE0000 && expected != ByteOrderBig)
                {
                    order = ByteOrderLittle;
                    at = 4;
                }
            }

            while (data.Length - at >= 4)
            {
                var code = Unit32(data, at, order);
                if (code <= 0xFFFF)
                {
                    chars[length++] = (char)code;
                }
                else if (code <= 0x10FFFF)
                {
                    code -= 0x010000;
                    chars[length++] = (char)(0xD800 + (code >> 10));
                    chars[length++] = (char)(0xDC00 + (code & 0x03FF));
                }
                else
                {
                    // Values above 0x10FFFF give one U+FFFD for the four bytes.
                    chars[length++] = Replacement;
                }

                at += 4;
            }

            // One to three leftover bytes give a single U+FFFD.
            if (at < data.Length)
            {
                chars[length++] = Replacement;
            }

            return new string(chars, 0, length);
        }

        static uint Unit32(ReadOnlySpan<byte> data, int at, int order)
        {
            return order == ByteOrderLittle
                ? (uint)data[at + 3] << 24 | (uint)data[at + 2] << 16 | (uint)data[at + 1] << 8 | data[at]
                : (uint)data[at] << 24 | (uint)data[at + 1] << 16 | (uint)data[at + 2] << 8 | data[at + 3];
        }
    }
}
