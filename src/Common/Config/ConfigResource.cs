using System;
using System.Globalization;
using Confluent.Kafka.Internal.Interop;

namespace Confluent.Kafka.Common.Config
{
    /// <summary>
    /// A class representing resources that have configs.
    /// </summary>
    public sealed class ConfigResource {
        private readonly ConfigResourceType _type;
        private readonly string _name;

        /// <summary>
        /// Create an instance with the specified parameters.
        /// </summary>
        /// <param name="type">The resource type</param>
        /// <param name="name">The resource name</param>
        /// <exception cref="ArgumentNullException">If <paramref name="name"/> is null.</exception>
        public ConfigResource(ConfigResourceType type, string name) {
            // Type() returns whatever ConfigResourceMarshal maps the numeric value to, not the
            // argument stored directly.
            _type = ConfigResourceMarshal.TypeFromId((int)type);
            // An empty name is allowed and marks the default resource. Only null is rejected.
            _name = name ?? throw new ArgumentNullException("name");
        }

        /// <summary>
        /// Return the config resource type
        /// </summary>
        public ConfigResourceType Type() {
            return _type;
        }

        /// <summary>
        /// Return the config resource name
        /// </summary>
        public string Name() {
            return _name;
        }

        /// <summary>
        /// Returns true if this Resource has the default resource name
        /// </summary>
        public bool IsDefault() {
            return Name().Length == 0;
        }

        /// <summary>
        /// Equal when the types match and the names match ordinally, so case or culture never makes
        /// two different names equal.
        /// </summary>
        public override bool Equals(object obj) {
            ConfigResource that = obj as ConfigResource;
            return that != null && this.Type() == that.Type() && string.Equals(this.Name(), that.Name(), StringComparison.Ordinal);
        }

        public override int GetHashCode() {
            // Uses the same ordinal name comparison as Equals, so equal resources always get equal
            // hashes.
            return Type().GetHashCode() * 31 + StringComparer.Ordinal.GetHashCode(Name());
        }

        public override string ToString() {
            // Invariant culture keeps this text the same across locales.
            return string.Format(CultureInfo.InvariantCulture, "ConfigResource(type={0}, name='{1}')", ConstantName(Type()), Name());
        }

        private static string ConstantName(ConfigResourceType type) {
            switch (type) {
                case ConfigResourceType.UNKNOWN: return "UNKNOWN";
                case ConfigResourceType.TOPIC: return "TOPIC";
                case ConfigResourceType.BROKER: return "BROKER";
                case ConfigResourceType.BROKER_LOGGER: return "BROKER_LOGGER";
                case ConfigResourceType.CLIENT_METRICS: return "CLIENT_METRICS";
                case ConfigResourceType.GROUP: return "GROUP";
                default:
                    // Unnamed values print as their decimal number rather than a constant name.
                    return ((int)type).ToString(CultureInfo.InvariantCulture);
            }
        }
    }
}
