/*
 * Turns integers and strings into byte arrays in a chosen byte order, big-endian by default; each
 * numeric overload takes BitConverter's machine-order bytes and lets Order flip them.
 */
using System;
using System.Text;

namespace Utilities
{
    /// <summary>
    /// Extension methods for byte conversions
    /// </summary>
    public static class Extensions
    {
        public static byte[] ToByteArray(this int value, bool bigEndian = true)
        {
            return Order(BitConverter.GetBytes(value), bigEndian);
        }

        public static byte[] ToByteArray(this long value, bool bigEndian = true)
        {
            return Order(BitConverter.GetBytes(value), bigEndian);
        }

        public static byte[] ToByteArray(this ulong value, bool bigEndian = true)
        {
            return Order(BitConverter.GetBytes(value), bigEndian);
        }

        /// <summary>
        /// A string is its byte count as 4-byte integer followed by its UTF-8 bytes
        /// </summary>
        public static byte[] ToByteArray(this string value, bool bigEndian = true)
        {
            byte[] text = Encoding.UTF8.GetBytes(value);
            byte[] result = new byte[4 + text.Length];
            // The length prefix counts UTF-8 bytes, not characters: "hi" gives 00 00 00 02 68 69
            // when big-endian.
            text.Length.ToByteArray(bigEndian).CopyTo(result, 0);
            text.CopyTo(result, 4);
            return result;
        }

        private static byte[] Order(byte[] bytes, bool bigEndian)
        {
            // Reverses only when machine order differs from the request: 1 on a little-endian
            // machine is 01 00 00 00, reversed to 00 00 00 01.
            if (BitConverter.IsLittleEndian == bigEndian)
                Array.Reverse(bytes);
            return bytes;
        }
    }
}
