using System;

namespace Confluent.Kafka.Common.Resource
{
    /// <summary>
    ///     Methods for the ResourceType enum.
    /// </summary>
    public static class ResourceTypeMethods
    {
        /// <summary>
        ///     The ResourceType with the given code; UNKNOWN for a code not defined.
        /// </summary>
        public static ResourceType FromCode(byte code)
        {
            return Enum.IsDefined((ResourceType)code) ? (ResourceType)code : ResourceType.UNKNOWN;
        }
    }
}
