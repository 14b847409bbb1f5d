/*
 * Turns a caller's configuration entries into string key/value pairs for one client kind. Prepare
 * rejects a null collection or null key, then picks the type table, null-rejection table and
 * serializer key set for the producer, consumer or admin client. Each entry is then skipped,
 * rejected, or type-checked by CheckType if its key has a declared type, and rendered to text by
 * JavaText.CoreText. Output keeps the input's enumeration order.
 */
using System.Collections.Frozen;

namespace Confluent.Kafka.Internal;

internal static class ClientConfigs
{
    private const string HiddenPassword = "[hidden]";

    /// <summary>
    /// Matched ordinally, so a key differing only in case is not skipped and goes through the
    /// normal checks.
    /// </summary>
    private static readonly HashSet<string> s_producerSerdeKeys = new HashSet<string>(StringComparer.Ordinal)
    {
        "key.serializer",
        "value.serializer",
        "serializer.encoding",
        "key.serializer.encoding",
        "value.serializer.encoding",
    };

    private static readonly HashSet<string> s_consumerSerdeKeys = new HashSet<string>(StringComparer.Ordinal)
    {
        "key.deserializer",
        "value.deserializer",
        "deserializer.encoding",
        "key.deserializer.encoding",
        "value.deserializer.encoding",
    };

    /// <summary>
    /// Admin clients have no serializer settings, so this empty set lets every admin key past the
    /// serde filter.
    /// </summary>
    private static readonly HashSet<string> s_noSerdeKeys = new HashSet<string>(StringComparer.Ordinal);

    internal static IReadOnlyList<KeyValuePair<string, string>> Prepare(
        IReadOnlyCollection<KeyValuePair<string, object>> configs,
        ClientKind client)
    {
        if (configs is null)
        {
            throw new ArgumentNullException(nameof(configs));
        }

        // A null key is rejected up front, before any entry is checked or rendered.
        foreach (KeyValuePair<string, object> entry in configs)
        {
            if (entry.Key is null)
            {
                throw new Common.Config.ConfigException(null, entry.Value, "Key must be a string.");
            }
        }

        (IReadOnlyDictionary<string, ConfigType> typed,
         IReadOnlyDictionary<string, (ConfigNullForm Form, string Guidance)> nulls,
         HashSet<string> serdeKeys) = client switch
        {
            ClientKind.Producer => (ConfigTypes.Producer, ConfigTypes.ProducerNull, s_producerSerdeKeys),
            ClientKind.Consumer => (ConfigTypes.Consumer, ConfigTypes.ConsumerNull, s_consumerSerdeKeys),
            ClientKind.Admin => (ConfigTypes.Admin, ConfigTypes.AdminNull, s_noSerdeKeys),
            _ => throw new ArgumentOutOfRangeException(nameof(client), client, null),
        };

        // The input count is an upper bound, since skipped serde keys and null values make the
        // result shorter.
        var result = new List<KeyValuePair<string, string>>(configs.Count);
        foreach (KeyValuePair<string, object> kvp in configs)
        {
            var (key, value) = kvp;

            // Serializer and deserializer keys are handled by the wrapper, so they are left out here.
            if (serdeKeys.Contains(key))
            {
                continue;
            }

            // A null value for a setting listed in the null table is rejected with that table's guidance;
            // any other null value is left out.
            if (value is null)
            {
                if (nulls.TryGetValue(key, out (ConfigNullForm Form, string Guidance) rejection))
                {
                    // The NativeArgument form builds the exception from the key, a null value and
                    // the guidance; any other form carries only the guidance text.
                    throw rejection.Form == ConfigNullForm.NativeArgument
                        ? new Common.Config.ConfigException(key, null, rejection.Guidance)
                        : new Common.Config.ConfigException(rejection.Guidance);
                }

                continue;
            }

            ConfigType? type = null;
            // Only keys in the typed table are checked; an unknown key with an int value, for
            // example, is not rejected and reaches CoreText with a null type.
            if (typed.TryGetValue(key, out ConfigType knownType))
            {
                CheckType(key, value, knownType);
                type = knownType;
            }

            result.Add(new KeyValuePair<string, string>(key, JavaText.CoreText(value, type)));
        }

        return result;
    }

    // Rejects a non-string value whose kind does not match the declared setting type. Password values are
    // hidden in the resulting exception.
    private static void CheckType(string key, object value, ConfigType type)
    {
        // A string passes for every declared type here, so only non-string values are checked
        // against the type.
        if (value is string)
        {
            return;
        }

        // Each arm yields null on a match or a message on a mismatch. Int accepts only int, so 5L
        // fails; Long accepts int or long, so (short)5 fails; Double accepts any type IsNumber
        // lists; String and Password never accept a non-string.
        string? failure = type switch
        {
            ConfigType.Boolean => value is bool ? null : "Expected value to be either true or false",
            ConfigType.String or ConfigType.Password =>
                "Expected value to be a string, but it was a " + TypeName(value),
            ConfigType.Int => value is int ? null : "Expected value to be a 32-bit integer, but it was a " + TypeName(value),
            ConfigType.Short => value is short
                ? null
                : "Expected value to be a 16-bit integer (short), but it was a " + TypeName(value),
            ConfigType.Long => (value is int or long) ? null : "Expected value to be a 64-bit integer (long), but it was a " + TypeName(value),
            ConfigType.Double => IsNumber(value) ? null : "Expected value to be a double, but it was a " + TypeName(value),
            ConfigType.List => IsList(value) ? null : "Expected a comma separated list.",
            ConfigType.Class => value is Type ? null : "Expected a Class instance or class name.",
            _ => throw new InvalidOperationException("Unknown type."),
        };

        if (failure is not null)
        {
            // The key and message are kept as given; for a password setting only the value is
            // replaced by the placeholder.
            throw new Common.Config.ConfigException(
                key, type == ConfigType.Password ? HiddenPassword : value, failure);
        }
    }

    /// <summary>
    /// Gives the runtime type's full name, such as System.Int64 for a long.
    /// </summary>
    private static string TypeName(object value) => value.GetType().ToString();

    // The .NET numeric types.
    private static bool IsNumber(object value) => value switch
    {
        sbyte or byte or short or ushort or int or uint or long or ulong => true,
        float or double or decimal or System.Numerics.BigInteger => true,
        Half => true,
        Int128 or UInt128 => true,
        _ => false,
    };

    // Zero-based one-dimensional arrays and non-dictionary IList instances count as lists.
    private static bool IsList(object value) => value switch
    {
        Array arr => arr.Rank == 1 && arr.GetLowerBound(0) == 0,
        System.Collections.IDictionary => false,
        System.Collections.IList => true,
        _ => false,
    };
}
