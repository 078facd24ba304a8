using System;
using System.Text;

namespace Utilities
{
    /// <summary>
    /// Static Base64 helper
    /// </summary>
    public static class Base64
    {
        public static byte[] Base64ToByte(string input)
        {
            return Convert.FromBase64String(input);
        }

        public static string ByteToBase64(byte[] input)
        {
            return Convert.ToBase64String(input);
        }

        /// <summary>
        /// Encodes the UTF-8 bytes of the text
        /// </summary>
        public static string StringToBase64(string input)
        {
            return ByteToBase64(Encoding.UTF8.GetBytes(input));
        }
    }
}
