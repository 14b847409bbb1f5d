using System.Globalization;

namespace Confluent.Kafka.Common.Record
{
    /// <summary>
    ///     Methods for the TimestampType enum.
    /// </summary>
    public static class TimestampTypeMethods
    {
        /// <summary>
        ///     The name of a timestamp type, for example "CreateTime"; a value not named here prints
        ///     as its number.
        /// </summary>
        public static string ToString(TimestampType type)
        {
            return type switch
            {
                TimestampType.NO_TIMESTAMP_TYPE => "NoTimestampType",
                TimestampType.CREATE_TIME => "CreateTime",
                TimestampType.LOG_APPEND_TIME => "LogAppendTime",
                _ => ((int)type).ToString(CultureInfo.InvariantCulture)
            };
        }
    }
}
