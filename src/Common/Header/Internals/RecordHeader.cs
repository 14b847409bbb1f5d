using System;
using System.Linq;

namespace Confluent.Kafka.Common.Header.Internals
{
    /// <summary>
    ///     A header: a key and a value, which may be null. Equal when the keys are equal and the
    ///     values hold the same bytes.
    /// </summary>
    public sealed class RecordHeader : IHeader, IEquatable<RecordHeader>
    {
        private readonly string _key;
        private readonly byte[] _value;

        public RecordHeader(string key, byte[] value)
        {
            _key = key;
            _value = value;
        }

        public string Key() => _key;

        public byte[] Value() => _value;

        public bool Equals(RecordHeader? other) =>
            other is not null
            && string.Equals(_key, other._key, StringComparison.Ordinal)
            && (_value == null ? other._value == null : other._value != null && _value.AsSpan().SequenceEqual(other._value));

        public override bool Equals(object? obj) => Equals(obj as RecordHeader);

        public override int GetHashCode()
        {
            var hash = new HashCode();
            hash.Add(_key, StringComparer.Ordinal);
            if (_value != null)
            {
                hash.AddBytes(_value);
            }

            return hash.ToHashCode();
        }

        /// <summary>
        ///     For example "RecordHeader(key = k, value = [1, 2])".
        /// </summary>
        public override string ToString() =>
            "RecordHeader(key = " + _key + ", value = " + (_value == null ? "null" : "[" + string.Join(", ", _value.Select(b => (sbyte)b)) + "]") + ")";
    }
}
