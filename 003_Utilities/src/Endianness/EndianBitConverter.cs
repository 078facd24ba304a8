using System;

namespace Utilities.Endianness
{
    /// <summary>
    /// Converts bytes of a fixed byte order to numbers
    /// </summary>
    public class EndianBitConverter
    {
        public static readonly EndianBitConverter Big = new EndianBitConverter(Endianness.BigEndian);
        public static readonly EndianBitConverter Little = new EndianBitConverter(Endianness.LittleEndian);

        private EndianBitConverter(Endianness endianness)
        {
            Endianness = endianness;
        }

        public Endianness Endianness { get; private set; }

        /// <summary>
        /// Reads count bytes at index as one unsigned number in this byte order
        /// </summary>
        public ulong ToUInt64(byte[] value, int index, int count)
        {
            ulong result = 0;
            for (int i = 0; i < count; i++)
            {
                int position = Endianness == Endianness.BigEndian ? index + i : index + count - 1 - i;
                result = (result << 8) | value[position];
            }
            return result;
        }
    }
}
