using System;

namespace Confluent.Kafka.Common.Resource
{
    /// <summary>
    ///     Methods for the PatternType enum.
    /// </summary>
    public static class PatternTypeMethods
    {
        /// <summary>
        ///     The PatternType with the given code; UNKNOWN for a code not defined.
        /// </summary>
        public static PatternType FromCode(byte code)
        {
            return Enum.IsDefined((PatternType)code) ? (PatternType)code : PatternType.UNKNOWN;
        }
    }
}
