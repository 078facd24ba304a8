using System.IO;
using System.Text;

namespace Utilities.Endianness
{
    /// <summary>
    /// Reads numbers and strings from a stream in the byte order of its converter
    /// </summary>
    public class EndianBinaryReader
    {
        private readonly EndianBitConverter converter;

        public EndianBinaryReader(EndianBitConverter bitConverter, Stream stream)
        {
            converter = bitConverter;
            BaseStream = stream;
        }

        public Stream BaseStream { get; private set; }

        public byte ReadByte()
        {
            return ReadBytesOrThrow(1)[0];
        }

        /// <summary>
        /// Reads up to count bytes; fewer at the end of the stream
        /// </summary>
        public byte[] ReadBytes(int count)
        {
            byte[] buffer = new byte[count];
            int read = 0;
            while (read < count)
            {
                int n = BaseStream.Read(buffer, read, count - read);
                if (n == 0)
                {
                    byte[] shorter = new byte[read];
                    System.Array.Copy(buffer, shorter, read);
                    return shorter;
                }
                read += n;
            }
            return buffer;
        }

        public short ReadInt16()
        {
            return (short)converter.ToUInt64(ReadBytesOrThrow(2), 0, 2);
        }

        public int ReadInt32()
        {
            return (int)converter.ToUInt64(ReadBytesOrThrow(4), 0, 4);
        }

        public long ReadInt64()
        {
            return (long)converter.ToUInt64(ReadBytesOrThrow(8), 0, 8);
        }

        public ulong ReadUInt64()
        {
            return converter.ToUInt64(ReadBytesOrThrow(8), 0, 8);
        }

        /// <summary>
        /// Reads a string as its byte count (4-byte integer) followed by that many UTF-8 bytes
        /// </summary>
        public string ReadUTF8String()
        {
            int length = ReadInt32();
            return Encoding.UTF8.GetString(ReadBytesOrThrow(length));
        }

        private byte[] ReadBytesOrThrow(int count)
        {
            byte[] bytes = ReadBytes(count);
            if (bytes.Length < count)
                throw new EndOfStreamException();
            return bytes;
        }
    }
}
