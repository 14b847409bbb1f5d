using System;

namespace Confluent.Kafka.Consumer
{
    /// <summary>
    ///     A subscription pattern, matching the topic names to subscribe to.
    /// </summary>
    public sealed class SubscriptionPattern
    {
        private readonly string _pattern;

        /// <param name="pattern">
        ///     The subscription pattern
        /// </param>
        public SubscriptionPattern(string pattern)
        {
            // Null is stored as given; nothing checks it here.
            _pattern = pattern;
        }


        /// <summary>
        ///     The subscription pattern.
        /// </summary>
        public string Pattern() => _pattern;


        public override bool Equals(object obj)
        {
            // Comparison is ordinal, so case matters. Two instances with null patterns compare
            // equal.
            return obj is SubscriptionPattern that && string.Equals(_pattern, that._pattern, StringComparison.Ordinal);
        }

        public override int GetHashCode()
        {
            // A null pattern makes hashing throw, so such an instance cannot be a dictionary key
            // or set element, even though Equals and ToString still work.
            if (_pattern == null)
            {
                throw new ArgumentNullException("pattern");
            }
            return StringComparer.Ordinal.GetHashCode(_pattern);
        }

        public override string ToString()
        {
            // Prints "null" for a null pattern instead of throwing.
            return _pattern ?? "null";
        }
    }
}
