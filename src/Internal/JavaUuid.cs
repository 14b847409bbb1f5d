using System;
using System.Globalization;

namespace Confluent.Kafka.Internal;

/// <summary>
/// Java's <c>java.util.UUID.fromString</c>, for topic IDs the Kafka client carries as text.
/// </summary>
internal static class JavaUuid
{
    private const int Radix = 16;

    /// <summary>
    /// Parses <paramref name="name"/> as <c>UUID.fromString</c> does: at most thirty-six
    /// characters, exactly four hyphens, and five hexadecimal groups, each masked to its width.
    /// </summary>
    internal static Guid FromString(string name)
    {
        // Only the upper length is checked; shorter strings with short groups are accepted.
        if (name.Length > 36)
        {
            throw new IllegalArgumentException("UUID string too large");
        }

        var first = name.IndexOf('-', 0);
        var second = name.IndexOf('-', first + 1);
        var third = name.IndexOf('-', second + 1);
        var fourth = name.IndexOf('-', third + 1);
        var fifth = name.IndexOf('-', fourth + 1);
        // A missing hyphen makes IndexOf return -1, so fourth is negative with fewer than four
        // hyphens; fifth is found when there are more than four.
        if (fourth < 0 || fifth >= 0)
        {
            throw new IllegalArgumentException("Invalid UUID string: " + name);
        }

        // Each group is masked to 32, 16, 16, 16 and 48 bits, so a sign or extra digits keep only
        // the low bits: "-1" in the first group gives FFFFFFFF. Each shift here moves by 16 bits,
        // one group's width.
        var mostSigBits = ParseLong(name, 0, first, Radix) & 0xFFFFFFFFL;
        mostSigBits = (mostSigBits << 16) | (ParseLong(name, first + 1, second, Radix) & 0xFFFFL);
        mostSigBits = (mostSigBits << 16) | (ParseLong(name, second + 1, third, Radix) & 0xFFFFL);

        var leastSigBits = ParseLong(name, third + 1, fourth, Radix) & 0xFFFFL;
        leastSigBits <<= 48;
        leastSigBits |= ParseLong(name, fourth + 1, name.Length, Radix) & 0xFFFFFFFFFFFFL;

        var timeLow = (int)(mostSigBits >> 32);
        var timeMid = (short)(mostSigBits >> 16);
        var timeHiAndVersion = (short)mostSigBits;
        var leastSigHigh = (uint)(leastSigBits >> 32);
        // The first three arguments are the first three groups. The eight bytes follow big-endian
        // from the last two groups, so Guid.ToString gives the groups back in order.
        return new Guid(
            timeLow,
            timeMid,
            timeHiAndVersion,
            (byte)(leastSigHigh >> 24),
            (byte)(leastSigHigh >> 16),
            (byte)(leastSigHigh >> 8),
            (byte)leastSigHigh,
            (byte)(leastSigBits >> 24),
            (byte)(leastSigBits >> 16),
            (byte)(leastSigBits >> 8),
            (byte)leastSigBits);
    }

    /// <summary>
    /// Parses <paramref name="s"/> from <paramref name="beginIndex"/> inclusive to
    /// <paramref name="endIndex"/> exclusive as a signed long in <paramref name="radix"/>, with a
    /// single optional leading sign, as Java's <c>Long.parseLong</c> over a range does.
    /// </summary>
    private static long ParseLong(string s, int beginIndex, int endIndex, int radix)
    {
        if (beginIndex == endIndex)
        {
            // Mirrors Java's message: radix 10 has no suffix.
            throw new IllegalArgumentException("For input string: \"\"" + (radix == 10 ? string.Empty : " under radix " + radix.ToString(CultureInfo.InvariantCulture)));
        }

        var negative = false;
        var i = beginIndex;
        // The value builds up negatively so long.MinValue can be parsed; a positive result is
        // limited to -long.MaxValue.
        var limit = -long.MaxValue;
        var sign = s[i];
        if (sign < '0')
        {
            if (sign == '-')
            {
                negative = true;
                limit = long.MinValue;
            }
            else if (sign != '+')
            {
                throw ErrorAt(s, beginIndex, endIndex, i);
            }

            i++;

            if (i == endIndex)
            {
                throw ErrorAt(s, beginIndex, endIndex, i);
            }
        }

        // Past stopValue, the multiplication by radix would overflow.
        var stopValue = limit / radix;
        var result = 0L;
        while (i < endIndex)
        {
            var digit = Digit(s[i], radix);
            if (digit < 0 || result < stopValue)
            {
                throw ErrorAt(s, beginIndex, endIndex, i);
            }

            result *= radix;
            // Checks result - digit against limit without going below it.
            if (result < limit + digit)
            {
                throw ErrorAt(s, beginIndex, endIndex, i);
            }

            i++;
            result -= digit;
        }

        return negative ? result : -result;
    }

    /// <summary>
    /// The index counts from beginIndex, not from the start of s.
    /// </summary>
    private static IllegalArgumentException ErrorAt(string s, int beginIndex, int endIndex, int errorIndex) => new("Error at index " + (errorIndex - beginIndex).ToString(CultureInfo.InvariantCulture) + " in: \"" + s[beginIndex..endIndex] + "\"");

    /// <summary>
    /// Java's <c>Character.digit</c>: Latin letters in either case and their full-width forms
    /// count from ten, any Unicode decimal digit counts as its value, and a digit not below
    /// <paramref name="radix"/> or any other character is -1.
    /// </summary>
    private static int Digit(char ch, int radix)
    {
        var value = -1;
        if (ch is >= 'a' and <= 'z')
        {
            value = ch - 'a' + 10;
        }
        else if (ch is >= 'A' and <= 'Z')
        {
            value = ch - 'A' + 10;
        }
        else if (ch is >= '\uFF21' and <= '\uFF3A')
        {
            value = ch - '\uFF21' + 10;
        }
        else if (ch is >= '\uFF41' and <= '\uFF5A')
        {
            value = ch - '\uFF41' + 10;
        }
        else if (CharUnicodeInfo.GetUnicodeCategory(ch) == UnicodeCategory.DecimalDigitNumber)
        {
            value = CharUnicodeInfo.GetDecimalDigitValue(ch);
        }

        // For radix 16, 'g' through 'z' and their full-width forms yield -1.
        return value >= radix ? -1 : value;
    }
}
