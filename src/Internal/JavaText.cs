using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Numerics;
using System.Text;
using Confluent.Kafka.Common;

namespace Confluent.Kafka.Internal;

/// <summary>
/// Renders values the way Java renders them when a Kafka client embeds them in an exception
/// message or a log line.
/// </summary>
internal static class JavaText
{
    // log10(2); the estimate below may be off by one, and CompareToPowerOfTen settles the
    // exact value.
    private const double Log10Of2 = 0.3010299956639812;

    /// <summary>
    /// The text of <paramref name="value"/> for a configuration value: the elements of a list
    /// joined by commas when the key is a list, a collection or map in brackets when no key type
    /// is given, and a scalar through <see cref="CoreScalar"/> otherwise.
    /// </summary>
    internal static string CoreText(object value, ConfigType? keyType)
    {
        // Only a list-typed key is joined, with a bare comma and no space, so [1, 2] prints "1,2";
        // a null element prints "null".
        if (keyType == ConfigType.List && value is IList list)
        {
            var elements = new string[list.Count];
            for (var index = 0; index < elements.Length; index++)
            {
                elements[index] = CoreElement(list[index]);
            }

            return string.Join(",", elements);
        }

        // A string goes straight to CoreScalar without the interface scan below.
        if (keyType == null && value is not string)
        {
            var braced = CollectionText(value, CoreElement);
            // Null means the value is neither a collection nor a map, so it falls through to the
            // scalar text.
            if (braced != null)
            {
                return braced;
            }
        }

        return CoreScalar(value);
    }

    /// <summary>
    /// Java's <c>String.valueOf</c> of <paramref name="value"/>: doubles, floats and decimals as
    /// Java prints them, an exception by its <c>toString</c>, and a collection or map in brackets.
    /// </summary>
    internal static string ValueOf(object? value) => value switch
    {
        null => "null",
        bool boolean => boolean ? "true" : "false",
        string text => text,
        char character => character.ToString(),
        double doubleValue => DoubleToString(doubleValue),
        float floatValue => FloatToString(floatValue),
        decimal decimalValue => DecimalText(decimalValue, javaNotation: true),
        Exception failure => ToString(failure),
        _ => CollectionText(value, ValueOf) ?? InvariantText(value),
    };

    /// <summary>
    /// <paramref name="exception"/>'s Java <c>toString</c>: <c>Name: message</c> when it has one,
    /// the bare name otherwise, deferring to the exception itself when it renders its own text.
    /// </summary>
    internal static string ToString(Exception exception) => exception is IExceptionText text ? text.TypeAndMessage() : TypeAndMessage(exception, exception.Message);

    /// <summary>
    /// <paramref name="exception"/>'s full type name, followed by the given message when there
    /// is one.
    /// </summary>
    internal static string TypeAndMessage(Exception exception, string? message)
    {
        var type = exception.GetType();
        // FullName can be null (for a generic type parameter, for one), so the short name stands
        // in.
        var name = type.FullName ?? type.Name;
        // For example "System.InvalidOperationException: boom"; a null message leaves the bare
        // name, but an empty one keeps the colon.
        return message == null ? name : $"{name}: {message}";
    }

    /// <summary>
    /// The shortest decimal that round-trips to <paramref name="value"/> — Java's
    /// <c>Double.toString</c>.
    /// </summary>
    internal static string DoubleToString(double value)
    {
        if (double.IsNaN(value))
        {
            return "NaN";
        }

        if (double.IsInfinity(value))
        {
            return value > 0 ? "Infinity" : "-Infinity";
        }

        // IEEE 754 layout: sign bit, 11 exponent bits, 52 fraction bits.
        var bits = BitConverter.DoubleToInt64Bits(value);
        var negative = bits < 0;
        var exponent = (int)((bits >> 52) & 0x7ff);
        var fraction = bits & 0xfffffffffffffL;
        if (exponent == 0 && fraction == 0)
        {
            return negative ? "-0.0" : "0.0";
        }

        // A subnormal has no implicit leading bit and a fixed exponent of -1074. A normal value
        // adds bit 52 and removes the bias 1023 plus the 52 fraction bits: 1.0 has field 1023 and
        // becomes 2^52 · 2^-52. At a power of two the next lower double is half as far away as the
        // next higher one.
        return exponent == 0
            ? Shortest(negative, fraction, -1074, false)
            : Shortest(negative, fraction | (1L << 52), exponent - 1075, fraction == 0 && exponent > 1);
    }

    /// <summary>
    /// The shortest decimal that round-trips to the float that <paramref name="value"/> is —
    /// Java's <c>Float.toString</c>.
    /// </summary>
    internal static string FloatToString(float value)
    {
        if (float.IsNaN(value))
        {
            return "NaN";
        }

        if (float.IsInfinity(value))
        {
            return value > 0 ? "Infinity" : "-Infinity";
        }

        // Same split for a float: 8 exponent bits, 23 fraction bits, bias 127 + 23 = 150,
        // subnormal exponent -149.
        var bits = BitConverter.ToInt32(BitConverter.GetBytes(value), 0);
        var negative = bits < 0;
        var exponent = (bits >> 23) & 0xff;
        var fraction = bits & 0x7fffff;
        if (exponent == 0 && fraction == 0)
        {
            return negative ? "-0.0" : "0.0";
        }

        return exponent == 0
            ? Shortest(negative, fraction, -149, false)
            : Shortest(negative, fraction | (1 << 23), exponent - 150, fraction == 0 && exponent > 1);
    }

    /// <summary>
    /// Whether <paramref name="value"/> is null, empty or holds no character above a space.
    /// </summary>
    internal static bool IsBlank(string? value)
    {
        if (value == null)
        {
            return true;
        }

        foreach (var character in value)
        {
            // Every character at or below U+0020, control characters included, counts as blank.
            if (character > ' ')
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Java's <c>String.toUpperCase(Locale.ROOT)</c>: the characters in
    /// <see cref="s_asciiUpperSpecials"/> are expanded first, then the invariant mapping applies.
    /// </summary>
    internal static string ToUpperRoot(string value)
    {
        // With no special character, the invariant mapping alone gives the result.
        var first = value.IndexOfAny(s_asciiUpperSpecials);
        if (first < 0)
        {
            return value.ToUpperInvariant();
        }

        var builder = new StringBuilder(value.Length + 4).Append(value, 0, first);
        for (var index = first; index < value.Length; index++)
        {
            var character = value[index];
            var replacement = AsciiUpperSpecial(character);
            if (replacement != null)
            {
                builder.Append(replacement);
            }
            else
            {
                builder.Append(character);
            }
        }

        // The expansion must come before this call: ToUpperInvariant maps one char to one char, so
        // "ß" could never become "SS" here.
        return builder.ToString().ToUpperInvariant();
    }

    // The characters AsciiUpperSpecial replaces.
    internal static readonly char[] s_asciiUpperSpecials = ['ı', 'ſ', 'ß', 'ﬀ', 'ﬁ', 'ﬂ', 'ﬃ', 'ﬄ', 'ﬅ', 'ﬆ'];

    /// <summary>
    /// The multi-letter or ASCII upper form of each char in s_asciiUpperSpecials; null for any
    /// other char.
    /// </summary>
    internal static string? AsciiUpperSpecial(char c) => c switch
    {
        'ı' => "I",
        'ſ' => "S",
        'ß' => "SS",
        'ﬀ' => "FF",
        'ﬁ' => "FI",
        'ﬂ' => "FL",
        'ﬃ' => "FFI",
        'ﬄ' => "FFL",
        'ﬅ' => "ST",
        'ﬆ' => "ST",
        _ => null,
    };

    /// <summary>
    /// Java's <c>toString</c> of a <c>Collection</c> or a <c>Map</c>, whose every element is the
    /// <paramref name="element"/> rendering a caller names; null when <paramref name="value"/>
    /// is neither. A collection or map that contains itself prints <c>(this Collection)</c> or
    /// <c>(this Map)</c> in its place.
    /// </summary>
    [UnconditionalSuppressMessage("ReflectionAnalysis", "IL2075", Justification = "Display text only: an interface the trimmer removed leaves the collection printed by its ToString.")]
    private static string? CollectionText(object value, Func<object, string> element)
    {
        // A Hashtable or a Dictionary<,> implements the non-generic IDictionary, so it takes this
        // branch before the generic checks.
        if (value is IDictionary dictionary)
        {
            return MapText(dictionary, element);
        }

        if (value is IDictionary<string, object?> || value is IReadOnlyDictionary<string, object?>)
        {
            // The cast holds because both dictionary interfaces extend
            // IEnumerable<KeyValuePair<string, object?>>.
            return PairsText((IEnumerable<KeyValuePair<string, object?>>)value, element);
        }

        if (value is IEnumerable<KeyValuePair<TopicPartition, long>> partitionOffsets)
        {
            return PairsText(partitionOffsets, element);
        }

        if (value is IEnumerable<KeyValuePair<TopicPartition, Consumer.OffsetAndMetadata>> metadata)
        {
            return PairsText(metadata, element);
        }

        if (value is not IEnumerable collection)
        {
            return null;
        }

        // Only a sized collection prints in brackets. A bare IEnumerable, such as an iterator,
        // gets null and is never enumerated here.
        var isCollection = value is ICollection;
        foreach (var type in value.GetType().GetInterfaces())
        {
            if (type.IsGenericType)
            {
                var definition = type.GetGenericTypeDefinition();
                isCollection |= definition == typeof(ICollection<>) || definition == typeof(IReadOnlyCollection<>);
            }
        }

        return isCollection ? SequenceText(collection, element) : null;
    }

    /// <summary>
    /// Nested values recurse with no key type, so a list inside a list prints in brackets.
    /// </summary>
    private static string CoreElement(object? element) => element == null ? "null" : CoreText(element, null);

    /// <summary>
    /// The rendering of a scalar for <see cref="CoreText"/>: a double, float or half through
    /// <see cref="DoubleCoreText"/>, a decimal in its plain decimal, a type in its full name, and
    /// anything else in its invariant text.
    /// </summary>
    private static string CoreScalar(object? value) => value switch
    {
        string text => text,
        bool boolean => boolean ? "true" : "false",
        double doubleValue => DoubleCoreText(doubleValue),
        float floatValue => DoubleCoreText(floatValue),
        Half halfValue => DoubleCoreText((double)halfValue),
        decimal decimalValue => DecimalText(decimalValue, javaNotation: false),
        Type type => type.FullName ?? type.ToString(),
        _ => InvariantText(value),
    };

    // A double in its invariant round-trip ("G17") text, with a signed zero kept apart.
    private static string DoubleCoreText(double value)
    {
        if (double.IsNaN(value))
        {
            return "NaN";
        }

        if (double.IsInfinity(value))
        {
            return value > 0 ? "Infinity" : "-Infinity";
        }

        // value == 0 also holds for -0.0, so the sign bit is read to keep "-0". For example, 0.1
        // prints "0.10000000000000001".
        return value == 0 ? (IsNegative(value) ? "-0" : "0") : value.ToString("G17", CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// nint and nuint widen to 64 bits. Formattable values use the invariant culture, so 1.5 never
    /// prints "1,5". A ToString that returns null prints "null".
    /// </summary>
    private static string InvariantText(object? value) => value switch
    {
        nint intValue => intValue.ToInt64().ToString(CultureInfo.InvariantCulture),
        nuint unsignedValue => unsignedValue.ToUInt64().ToString(CultureInfo.InvariantCulture),
        IFormattable formattable => formattable.ToString(null, CultureInfo.InvariantCulture),
        _ => value.ToString(),
    } ?? "null";

    private static string SequenceText(IEnumerable collection, Func<object, string> element)
    {
        var builder = new StringBuilder("[");
        var separator = string.Empty;
        foreach (var item in collection)
        {
            // A reference comparison: a collection that holds itself prints a marker instead of
            // recursing forever.
            builder.Append(separator).Append(item == collection ? "(this Collection)" : element(item));
            separator = ", ";
        }

        return builder.Append(']').ToString();
    }

    private static string MapText(IDictionary dictionary, Func<object, string> element)
    {
        var builder = new StringBuilder("{");
        var separator = string.Empty;
        foreach (DictionaryEntry entry in dictionary)
        {
            builder.Append(separator).Append(Element(entry.Key, dictionary, element)).Append('=').Append(Element(entry.Value, dictionary, element));
            separator = ", ";
        }

        return builder.Append('}').ToString();
    }

    private static string PairsText<TKey, TValue>(IEnumerable<KeyValuePair<TKey, TValue>> pairs, Func<object, string> element)
        where TKey : notnull
    {
        var builder = new StringBuilder("{");
        var separator = string.Empty;
        foreach (var pair in pairs)
        {
            builder.Append(separator).Append(Element(pair.Key, pairs, element)).Append('=').Append(Element(pair.Value, pairs, element));
            separator = ", ";
        }

        return builder.Append('}').ToString();
    }

    /// <summary>
    /// Applies to keys and values alike, by reference.
    /// </summary>
    private static string Element(object? item, object map, Func<object, string> element) => ReferenceEquals(item, map) ? "(this Map)" : element(item);

    /// <summary>
    /// Whether the sign bit is set — <c>-0.0</c> included.
    /// </summary>
    private static bool IsNegative(double value) => BitConverter.DoubleToInt64Bits(value) < 0;

    /// <summary>
    /// The plain decimal text of <paramref name="value"/>, without a sign for zero;
    /// <paramref name="javaNotation"/> writes a value whose leading digit lies below 10⁻⁶ in
    /// <c>BigDecimal</c>'s <c>1E-7</c> notation instead.
    /// </summary>
    private static string DecimalText(decimal value, bool javaNotation)
    {
        var bits = decimal.GetBits(value);
        var scale = (bits[3] >> 16) & 0xff;
        // bits[0..2] hold the 96-bit magnitude, low word first; bits[3] holds the scale in bits
        // 16–23 and the sign in bit 31.
        var magnitude = ((BigInteger)(uint)bits[2] << 64) | ((BigInteger)(uint)bits[1] << 32) | (uint)bits[0];
        var digits = magnitude.ToString(CultureInfo.InvariantCulture);
        // The sign is dropped for zero, so -0m prints "0".
        var negative = bits[3] < 0 && !magnitude.IsZero;

        // The power of ten of the leading digit: 1.23m is "123" at scale 2, so point 0.
        // 0.00000012m is "12" at scale 8, so point -7 and "1.2E-7".
        var point = digits.Length - 1 - scale;
        if (javaNotation && point < -6)
        {
            var builder = new StringBuilder(digits.Length + 8);
            if (negative)
            {
                builder.Append('-');
            }

            builder.Append(digits[0]);
            if (digits.Length > 1)
            {
                builder.Append('.').Append(digits, 1, digits.Length - 1);
            }

            return builder.Append('E').Append(point.ToString(CultureInfo.InvariantCulture)).ToString();
        }

        if (scale == 0)
        {
            // Trailing zeros are kept: 1.20m prints "1.20".
            return $"{(negative ? "-" : "")}{digits}";
        }

        if (digits.Length > scale)
        {
            return $"{(negative ? "-" : "")}{digits[..^scale]}.{digits.AsSpan(digits.Length - scale)}";
        }

        // A value below one is left-padded: "5" at scale 3 prints "0.005".
        return $"{(negative ? "-" : "")}0.{new string('0', scale - digits.Length)}{digits}";
    }

    /// <summary>
    /// The shortest decimal that rounds back to <c>significand · 2^exponent</c>, as Java's
    /// <c>Float.toString</c> and <c>Double.toString</c> lay it out.
    /// </summary>
    /// <remarks>
    /// The digit count grows until some multiple of the decimal unit falls inside the rounding
    /// interval; the value is then divided by that unit, and the quotient or the quotient plus
    /// one is taken, whichever is nearer, ties going to the even quotient.
    /// </remarks>
    private static string Shortest(bool negative, long significand, int exponent, bool lowerGapHalved)
    {
        var value = (BigInteger)significand;
        var decimalExponent = DecimalExponent(value, exponent);
        var binaryExponent = exponent - 2;
        // Everything is counted in quarter units, so the halfway points to both neighbours are
        // integers: 2 quarters above, and 2 below, or 1 where the lower gap is halved.
        var quarters = value << 2;
        var lower = quarters - (lowerGapHalved ? 1 : 2);
        var upper = quarters + 2;
        // An even significand wins ties when parsed back, so the interval's ends round to it and
        // may be used.
        var acceptable = significand % 2 == 0;

        var precision = 1;
        BigInteger lowest, highest;
        // Each pass adds one digit. The unit is the power of ten of the last digit.
        while (!Fits(lower, upper, binaryExponent, decimalExponent + 1 - precision, acceptable, out lowest, out highest))
        {
            precision++;
        }

        var unit = decimalExponent + 1 - precision;
        if (precision == 1)
        {
            // A digit finer is always taken, so a two-digit choice can beat one digit:
            // Double.MIN_VALUE prints "4.9E-324", not "5.0E-324".
            unit -= 1;
            Fits(lower, upper, binaryExponent, unit, acceptable, out lowest, out highest);
        }

        var whole = Divide(quarters, binaryExponent, unit, out var remainder, out var divisor);
        var up = whole + 1;
        var nearness = (remainder * 2).CompareTo(divisor);
        // Rounds up only while the result stays inside the interval: when the quotient is below
        // it, when the remainder exceeds half, or on a tie with an odd quotient.
        var digits = up <= highest && (whole < lowest || nearness > 0 || (nearness == 0 && !whole.IsEven)) ? up : whole;

        return Format(negative, digits.ToString(CultureInfo.InvariantCulture), unit);
    }

    /// <summary>
    /// Whether some multiple of <c>10^unit</c> falls in the interval
    /// <c>(low · 2^binary, high · 2^binary)</c>, its ends included when
    /// <paramref name="endsIncluded"/>; <paramref name="min"/> and <paramref name="max"/> are the
    /// first and last such multiple counted in units.
    /// </summary>
    private static bool Fits(BigInteger low, BigInteger high, int binary, int unit, bool endsIncluded, out BigInteger min, out BigInteger max)
    {
        var quotient = Divide(low, binary, unit, out var remainder, out _);
        // With ends excluded, an exact hit on an end is skipped by one unit.
        min = remainder.IsZero && endsIncluded ? quotient : quotient + 1;
        var ceiling = Divide(high, binary, unit, out remainder, out _);
        max = remainder.IsZero && !endsIncluded ? ceiling - 1 : ceiling;
        return min <= max;
    }

    /// <summary>
    /// <c>value · 2^binary / 10^unit</c> as a quotient, with the remainder over its divisor.
    /// </summary>
    private static BigInteger Divide(BigInteger value, int binary, int unit, out BigInteger remainder, out BigInteger divisor)
    {
        // Each shift or power is applied only on the side where its exponent is non-negative, so
        // every value stays an integer.
        var numerator = (value << Math.Max(binary, 0)) * BigInteger.Pow(10, Math.Max(-unit, 0));
        divisor = (BigInteger.One << Math.Max(-binary, 0)) * BigInteger.Pow(10, Math.Max(unit, 0));
        return BigInteger.DivRem(numerator, divisor, out remainder);
    }

    /// <summary>
    /// The decimal exponent of <c>value · 2^binary</c> — where its leading digit lands — which
    /// a floating logarithm estimates and an exact comparison fixes.
    /// </summary>
    private static int DecimalExponent(BigInteger value, int binary)
    {
        // The logarithm can misjudge near a power of ten; the two loops below correct it with
        // exact comparisons.
        var estimate = (int)Math.Floor(Math.Log10((double)value) + (binary * Log10Of2));
        while (CompareToPowerOfTen(value, binary, estimate) < 0)
        {
            estimate--;
        }

        while (CompareToPowerOfTen(value, binary, estimate + 1) >= 0)
        {
            estimate++;
        }

        return estimate;
    }

    private static int CompareToPowerOfTen(BigInteger value, int binary, int power)
    {
        var numerator = (value << Math.Max(binary, 0)) * BigInteger.Pow(10, Math.Max(-power, 0));
        var denominator = (BigInteger.One << Math.Max(-binary, 0)) * BigInteger.Pow(10, Math.Max(power, 0));
        return numerator.CompareTo(denominator);
    }

    /// <summary>
    /// The shortest decimal — <paramref name="digits"/> an integer scaled by
    /// <c>10^unit</c> — laid out as Java's <c>toString</c> writes a double: plain from 10⁻³ up to
    /// below 10⁷, with <c>E</c> notation beyond.
    /// </summary>
    private static string Format(bool negative, string digits, int unit)
    {
        var significant = digits.Length;
        // digits is never zero here, so the loop stops at a non-zero digit; the exponent below
        // still uses the full length.
        while (digits[significant - 1] == '0')
        {
            significant--;
        }

        var text = digits[..significant];
        var exponent = digits.Length - 1 + unit;

        var builder = new StringBuilder(negative ? "-" : string.Empty);
        // Plain from 10⁻³ up to below 10⁷: 1.0E7 and 9.9E-4 use E notation, 0.001 does not.
        if (exponent >= 7 || exponent < -3)
        {
            builder
                .Append(text[0])
                .Append('.')
                .Append(significant > 1 ? text[1..] : "0")
                .Append('E')
                .Append(exponent.ToString(CultureInfo.InvariantCulture));
        }
        else if (exponent >= 0)
        {
            var padded = text.PadRight(exponent + 1, '0');
            // "15" with exponent 2 pads to "150" and prints "150.0"; with exponent 0 it prints
            // "1.5".
            builder.Append(padded, 0, exponent + 1).Append('.').Append(padded.Length > exponent + 1 ? padded[(exponent + 1)..] : "0");
        }
        else
        {
            // "1" with exponent -3 prints "0.001".
            builder.Append("0.").Append('0', -exponent - 1).Append(text);
        }

        return builder.ToString();
    }
}
