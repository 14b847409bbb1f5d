using System;

namespace Confluent.Kafka.Internal.Interop
{
    /// <summary>
    ///     Interior-NUL validation for the strings passed to the native client.
    /// </summary>
    /// <remarks>
    ///     A C# <see langword="string"/> may contain an interior NUL, which cannot be passed to the native client
    ///     unchanged, so the managed binding rejects such a string up front with an <see cref="ArgumentException"/>
    ///     naming the offending parameter.
    /// </remarks>
    internal static class NativeStrings
    {
        /// <summary>
        /// Every message has the same shape and names only the kind of string rejected. The
        /// offending parameter is carried separately as the exception's parameter name.
        /// </summary>
        internal const string InvalidAdminStringMessage = "An admin request string must not contain a NUL character: such a string cannot be passed to the native client unchanged.";
        internal const string InvalidTopicMessage = "A topic must not contain a NUL character: such a string cannot be passed to the native client unchanged.";
        internal const string InvalidHeaderKeyMessage = "A header key must not contain a NUL character: such a string cannot be passed to the native client unchanged.";
        internal const string InvalidSubscriptionPatternMessage = "A subscription pattern must not contain a NUL character: such a string cannot be passed to the native client unchanged.";
        internal const string InvalidConfigKeyMessage = "A configuration key must not contain a NUL character: such a string cannot be passed to the native client unchanged.";
        internal const string InvalidConfigValueMessage = "A configuration value must not contain a NUL character: such a string cannot be passed to the native client unchanged.";
        internal const string InvalidArgumentStringMessage = "A string argument must not contain a NUL character: such a string cannot be passed to the native client unchanged.";
        internal const string InvalidOffsetMetadataMessage = "Offset metadata must not contain a NUL character: such a string cannot be passed to the native client unchanged.";
        internal const string InvalidGroupMetadataMessage = "Group metadata must not contain a NUL character: such a string cannot be passed to the native client unchanged.";

        internal static bool ContainsNul(string value)
        {
            // A null string counts as containing no NUL, so Validate lets null through. Rejecting
            // null is left to the caller's own checks.
            return value != null && value.IndexOf('\0') >= 0;
        }

        internal static void Validate(string value, string message, string parameterName)
        {
            if (ContainsNul(value))
            {
                // The parameter name travels with the exception, so callers see which argument
                // held the NUL. Example: topic "a\0b" fails with the topic message under the
                // caller's parameter name.
                throw new ArgumentException(message, parameterName);
            }
        }
    }
}
