namespace Confluent.Kafka.Common.Config;

public static class ConfigResourceTypeMethods {
    /// <summary>
    /// Return the ConfigResourceType from it's code.
    /// </summary>
    public static ConfigResourceType ForId(byte id) {
        // Any other byte, including zero, maps to UNKNOWN.
        switch (id) {
            case 32:
                return ConfigResourceType.GROUP;
            case 16:
                return ConfigResourceType.CLIENT_METRICS;
            case 8:
                return ConfigResourceType.BROKER_LOGGER;
            case 4:
                return ConfigResourceType.BROKER;
            case 2:
                return ConfigResourceType.TOPIC;
            default:
                return ConfigResourceType.UNKNOWN;
        }
    }

    /// <summary>
    /// Return the unique code for this <paramref name="type"/>.
    /// </summary>
    public static byte Id(this ConfigResourceType type) {
        // Casts the enum value directly, so ForId(t.Id()) returns t only when t's value is one of
        // the codes above.
        return (byte)type;
    }
}
