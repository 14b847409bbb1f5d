using System;

namespace Confluent.Kafka.Common
{
    /// <summary>
    ///     A 128-bit identifier, such as a topic id, as its two 64-bit halves. Equal when both halves are equal.
    /// </summary>
    public sealed class Uuid : IEquatable<Uuid>
    {
        /// <summary>
        ///     The all-zero id, which stands for no id.
        /// </summary>
        public static readonly Uuid ZERO_UUID = new Uuid(0L, 0L);

        private readonly long _mostSignificantBits;
        private readonly long _leastSignificantBits;

        public Uuid(long mostSignificantBits, long leastSignificantBits)
        {
            _mostSignificantBits = mostSignificantBits;
            _leastSignificantBits = leastSignificantBits;
        }

        public long GetMostSignificantBits() => _mostSignificantBits;

        public long GetLeastSignificantBits() => _leastSignificantBits;

        public bool Equals(Uuid? other) =>
            other is not null && _mostSignificantBits == other._mostSignificantBits && _leastSignificantBits == other._leastSignificantBits;

        public override bool Equals(object? obj) => Equals(obj as Uuid);

        public override int GetHashCode() => HashCode.Combine(_mostSignificantBits, _leastSignificantBits);
    }
}
