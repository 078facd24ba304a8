/*
 * Packs a string, an int, a long, a ulong and raw bytes with the ToByteArray extensions and reads
 * them back in order through a big-endian EndianBinaryReader, up to the end of the stream. A
 * second test checks that the little-endian forms reverse the byte order.
 */
using System.IO;
using System.Linq;
using Utilities;
using Utilities.Endianness;
using Xunit;

namespace DALSAFEN.Tests.Utilities
{
    public class ByteOrderTests
    {
        [Fact]
        public void JdwpStringAndNumbersRoundTripThroughTheBigEndianReader()
        {
            byte[] data = "Lcom/ex/Main;".ToByteArray()
                .Concat(1.ToByteArray())
                .Concat((-2L).ToByteArray())
                .Concat(ulong.MaxValue.ToByteArray())
                .Concat(new byte[] { 0x01, 0x02, 7 })
                .ToArray();

            // The string gets a 4-byte big-endian length prefix: "Lcom/ex/Main;" has 13
            // characters, so 0, 0, 0, 13 come before its first byte.
            Assert.Equal(new byte[] { 0, 0, 0, 13, (byte)'L' }, data.Take(5).ToArray());
            var reader = new EndianBinaryReader(EndianBitConverter.Big, new MemoryStream(data));
            Assert.Equal("Lcom/ex/Main;", reader.ReadUTF8String());
            Assert.Equal(1, reader.ReadInt32());
            Assert.Equal(-2L, reader.ReadInt64());
            Assert.Equal(ulong.MaxValue, reader.ReadUInt64());
            // The raw bytes 0x01, 0x02 read big-endian as the short 0x0102, that is 258.
            Assert.Equal(0x0102, reader.ReadInt16());
            Assert.Equal(7, reader.ReadByte());
            // Only the byte 7 was left, and reading it used up the stream, so a 4-byte read
            // throws.
            Assert.Throws<EndOfStreamException>(() => reader.ReadInt32());
        }

        [Fact]
        public void LittleEndianFormsReverseTheBytes()
        {
            // Passing false gives the little-endian layout, with the low byte first.
            Assert.Equal(new byte[] { 1, 0, 0, 0 }, Extensions.ToByteArray(1, false));
            var reader = new EndianBinaryReader(EndianBitConverter.Little, new MemoryStream(new byte[] { 1, 0, 0, 0 }));
            Assert.Equal(1, reader.ReadInt32());
        }
    }
}
