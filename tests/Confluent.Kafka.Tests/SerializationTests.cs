/*
 * Round-trips values through the built-in serdes and checks their byte layout, their decoding of
 * malformed UTF-8, and how they reject bad input. RoundTrip serializes with a serde's serializer
 * and reads the result back with its deserializer. It first checks that a default value serializes
 * to null. Every call passes the topic "t", and no assertion depends on it.
 */
using System;
using System.Text;
using Confluent.Kafka.Common.Errors;
using Confluent.Kafka.Common.Serialization;
using Xunit;

namespace Confluent.Kafka.Tests
{
    public class SerializationTests
    {
        [Fact]
        public void BuiltInSerdesRoundTripAndRejectMalformedData()
        {
            // Each serde gives back what it was given, and null serializes to null.
            Assert.Equal("grüße", RoundTrip(Serdes.String(), "grüße"));
            // Negative values make the sign bits fill the two's-complement bytes, so a round trip
            // that lost sign extension would fail.
            Assert.Equal((short)-2, RoundTrip(Serdes.Short(), (short?)-2));
            Assert.Equal(-258, RoundTrip(Serdes.Integer(), (int?)-258));
            // long.MinValue + 1 tests a value at the low end of the range.
            Assert.Equal(long.MinValue + 1, RoundTrip(Serdes.Long(), (long?)(long.MinValue + 1)));
            Assert.Equal(1.5f, RoundTrip(Serdes.Float(), (float?)1.5f));
            Assert.Equal(-0.25, RoundTrip(Serdes.Double(), (double?)-0.25));
            Assert.Equal(true, RoundTrip(Serdes.Boolean(), (bool?)true));
            // SerdeFrom picks the serde from the type argument alone, so bool? must resolve to a
            // working boolean serde.
            Assert.Equal(false, RoundTrip(Serdes.SerdeFrom<bool?>(), (bool?)false));
            var id = Guid.NewGuid();
            Assert.Equal(id, RoundTrip(Serdes.UUID(), (Guid?)id));
            Assert.Equal(new byte[] { 0, 255 }, RoundTrip(Serdes.ByteArray(), new byte[] { 0, 255 }));
            // The memory is copied to an array so that its contents are compared.
            Assert.Equal(new byte[] { 7 }, RoundTrip(Serdes.ReadOnlyMemory(), (ReadOnlyMemory<byte>?)new byte[] { 7 })!.Value.ToArray());

            // The wire forms: big-endian numbers, one byte per boolean, a UUID as its text.
            Assert.Equal(new byte[] { 0, 0, 1, 2 }, new IntegerSerializer().Serialize("t", 258)!.Value.ToArray());
            // A true value takes a single byte of 1. In the same way, 258 = 1 × 256 + 2 became
            // 0x00 0x00 0x01 0x02, with the most significant byte first.
            Assert.Equal(new byte[] { 1 }, new BooleanSerializer().Serialize("t", true)!.Value.ToArray());
            // The expected bytes are the UTF-8 of Guid.ToString() in its default format.
            Assert.Equal(id.ToString(), Encoding.UTF8.GetString(new UUIDSerializer().Serialize("t", id)!.Value.Span));

            // Malformed UTF-8 reads as U+FFFD, as Java decodes it.
            Assert.Equal("\uFFFDA", new StringDeserializer().Deserialize("t", new byte[] { 0xC3, 0x41 }));
            // Three invalid bytes give three replacement characters, so each rejected byte yields
            // its own U+FFFD.
            Assert.Equal("\uFFFD\uFFFD\uFFFD", new StringDeserializer().Deserialize("t", new byte[] { 0xE0, 0x80, 0x80 }));

            // Wrong lengths and bytes that encode nothing are refused.
            Assert.Throws<SerializationException>(() => new ShortDeserializer().Deserialize("t", new byte[3]));
            Assert.Throws<SerializationException>(() => new IntegerDeserializer().Deserialize("t", new byte[2]));
            Assert.Throws<SerializationException>(() => new LongDeserializer().Deserialize("t", new byte[4]));
            // Each length differs from the type's fixed size, for example 8 bytes for a 4-byte
            // float and an empty array for an 8-byte double.
            Assert.Throws<SerializationException>(() => new FloatDeserializer().Deserialize("t", new byte[8]));
            Assert.Throws<SerializationException>(() => new DoubleDeserializer().Deserialize("t", new byte[0]));
            Assert.Throws<SerializationException>(() => new BooleanDeserializer().Deserialize("t", new byte[2]));
            // This input has the right length, but a byte of 2 still fails.
            Assert.Throws<SerializationException>(() => new BooleanDeserializer().Deserialize("t", new byte[] { 2 }));
            Assert.Throws<SerializationException>(() => new UUIDDeserializer().Deserialize("t", Encoding.UTF8.GetBytes("not-a-uuid")));

            // Void carries only null; unknown types have no built-in serde.
            Assert.Null(Serdes.Void().Serializer().Serialize("t", "anything"));
            // The Void deserializer throws even on empty input.
            Assert.Throws<IllegalArgumentException>(() => new VoidDeserializer().Deserialize("t", new byte[0]));
            // object has no built-in serde, so this lookup throws.
            Assert.Throws<IllegalArgumentException>(() => Serdes.SerdeFrom<object>());
        }

        [Fact]
        public async System.Threading.Tasks.Task AsyncBuiltInSerdesRoundTrip()
        {
            var id = Guid.NewGuid();
            ReadOnlyMemory<byte>? bytes = await new AsyncUUIDSerializer().Serialize("t", id);
            Assert.Equal(id, await new AsyncUUIDDeserializer().Deserialize("t", bytes!.Value));
            // The async serializer also maps null to null.
            Assert.Null(await new AsyncUUIDSerializer().Serialize("t", null));
            Assert.Null(await new AsyncVoidSerializer().Serialize("t", "anything"));
            // Assert.Throws rather than ThrowsAsync, so Deserialize must throw synchronously
            // instead of returning a faulted task.
            Assert.Throws<IllegalArgumentException>(() => new AsyncVoidDeserializer().Deserialize("t", ReadOnlyMemory<byte>.Empty));
        }

        /// <summary>Serializes and deserializes <paramref name="value"/>, checking that null serializes to null.</summary>
        private static T RoundTrip<T>(ISerde<T> serde, T value)
        {
            // For the nullable T used here, default! is null.
            Assert.Null(serde.Serializer().Serialize("t", default!));
            ReadOnlyMemory<byte>? bytes = serde.Serializer().Serialize("t", value);
            Assert.NotNull(bytes);
            return serde.Deserializer().Deserialize("t", bytes!.Value.Span);
        }
    }
}
