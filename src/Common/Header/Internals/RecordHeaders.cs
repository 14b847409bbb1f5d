using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Confluent.Kafka.Common.Header.Internals
{
    /// <summary>
    ///     The headers of a record, in order, duplicate keys allowed. Once the record is handed to
    ///     the producer they become read-only, and Add and Remove throw. Equal when they hold equal
    ///     headers in the same order.
    /// </summary>
    public sealed class RecordHeaders : IHeaders
    {
        private bool _readOnly;

        public RecordHeaders()
        {
            Entries = new List<IHeader>();
        }

        /// <summary>
        ///     A copy of <paramref name="headers"/>; null gives no headers.
        /// </summary>
        public RecordHeaders(IEnumerable<IHeader> headers)
        {
            Entries = headers == null ? new List<IHeader>() : new List<IHeader>(headers);
        }

        private RecordHeaders(List<IHeader> entries)
        {
            Entries = entries;
        }

        /// <summary>
        /// The headers themselves, not a copy.
        /// </summary>
        internal List<IHeader> Entries { get; }

        /// <summary>
        /// Headers over <paramref name="entries"/> as they are, without a copy.
        /// </summary>
        internal static RecordHeaders Wrap(List<IHeader> entries) => new RecordHeaders(entries);

        /// <summary>
        /// From now on Add and Remove throw IllegalStateException.
        /// </summary>
        internal void SetReadOnly() => _readOnly = true;

        public IHeaders Add(IHeader header)
        {
            ThrowIfReadOnly();
            Entries.Add(header);
            return this;
        }

        public IHeaders Add(string key, byte[] value) => Add(new RecordHeader(key, value));

        public IHeaders Remove(string key)
        {
            ThrowIfReadOnly();
            Entries.RemoveAll(header => string.Equals(header.Key(), key, StringComparison.Ordinal));
            return this;
        }

        /// <summary>
        ///     The last header with <paramref name="key"/>, or null.
        /// </summary>
        public IHeader LastHeader(string key) => Entries.LastOrDefault(header => string.Equals(header.Key(), key, StringComparison.Ordinal));

        public IEnumerable<IHeader> Headers(string key) => Entries.Where(header => string.Equals(header.Key(), key, StringComparison.Ordinal));

        public IHeader[] ToArray() => Entries.ToArray();

        public IEnumerator<IHeader> GetEnumerator() => Entries.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public override bool Equals(object? obj) => obj is RecordHeaders other && Entries.SequenceEqual(other.Entries);

        public override int GetHashCode()
        {
            var hash = new HashCode();
            foreach (IHeader header in Entries)
            {
                hash.Add(header);
            }

            return hash.ToHashCode();
        }

        /// <summary>
        ///     For example "RecordHeaders(headers = [RecordHeader(key = k, value = [1])], isReadOnly = false)".
        /// </summary>
        public override string ToString() =>
            "RecordHeaders(headers = [" + string.Join(", ", Entries) + "], isReadOnly = " + (_readOnly ? "true" : "false") + ")";

        private void ThrowIfReadOnly()
        {
            if (_readOnly)
            {
                throw new IllegalStateException("RecordHeaders has been closed.");
            }
        }
    }
}
