using System;
using System.Linq;
using System.Runtime.InteropServices;
using LogFramework;

namespace M10Framework
{
    /// <summary>
    /// Provides functions that are used throughout the M10 framework.
    /// </summary>
    static public class M10Utilities
    {
        #region Endianness
        /// <summary>
        /// Converts network-byte-order to host-byte-order (which is little endian).
        /// </summary>
        [DllImport("ws2_32.dll", SetLastError = true)]
        static private extern uint ntohl(uint val);

        /// <summary>
        /// Converts network-byte-order to host-byte-order (which is little endian).
        /// </summary>
        [DllImport("ws2_32.dll", SetLastError = true)]
        static private extern ushort ntohs(ushort val);

        /// <summary>
        /// Converts host-byte-order (which is little endian) to network-byte-order/big-endian
        /// </summary>
        [DllImport("ws2_32.dll", SetLastError = true)]
        static private extern ushort htonl(uint val);        

        #endregion Endianness

        /// <summary>
        /// Convert a given bytearray into a hexadecimal string.
        /// </summary>
        static public string DecodeBytesToString(byte[] bytes)
        {
            return ToHex(bytes);
        }

        /// <summary>
        /// Create a hexadecimal string out of a given bytearray.
        /// </summary>
        static private string ToHex(byte[] bytes)
        {
            // Each byte becomes two upper-case hex characters, for example 0x3A becomes "3A".
            char[] hexString = new char[bytes.Length * 2];
            byte nibble;
            for (int i = 0, j = 0; i < bytes.Length; i++, j++)
            {
                nibble = (byte)(bytes[i] >> 4);
                hexString[j] = (char)((nibble > 9) ? nibble - 10 + 0x41 : nibble + 0x30);
                nibble = (byte)(bytes[i] & 0x0F);
                hexString[++j] = (char)((nibble > 9) ? nibble - 10 + 0x41 : nibble + 0x30);
            }
            return new string(hexString);
        }

        /// <summary>
        /// Create a bytearray out of a hexadecimal string.
        /// </summary>
        static public byte[] EncodeStringToBytes(string data)
        {
            // Empty or odd-length input gives an empty array. Both upper- and lower-case hex
            // letters decode, and other characters are not checked.
            if (data.Length == 0 || data.Length % 2 != 0)
                return new byte[0];

            byte[] bytes = new byte[data.Length >> 1];
            for (int i = 0, j = 0; i < bytes.Length; i++, j++)
            {
                char hexChar = data[j];
                // The first character of each pair fills the high nibble.
                bytes[i] = (byte)(((hexChar > 0x39) ? ((hexChar > 0x5A) ? hexChar - 97 + 10 : hexChar - 65 + 10) : hexChar - 48) << 4);
                hexChar = data[++j];
                bytes[i] |= (byte)(((hexChar > 0x39) ? ((hexChar > 0x5A) ? hexChar - 97 + 10 : hexChar - 65 + 10) : hexChar - 48));
            }
            return bytes;
        }

        /// <summary>
        /// Extract the normal size of an HTC-size.
        /// </summary>
        static public uint ToNormalSize(uint myval, out bool isDataContainer)
        {
            // ntohl swaps the byte order on a little-endian host, so the nibbles and fields below
            // are read from the value as swapped here.
            myval = ntohl(myval);

            // Bits 24-27 hold the child indicator: 1 or 2, where 2 marks a data container. Any
            // other value is only logged and then counts as not a data container.
            uint child = (myval & 0x0F000000) >> 24;
            if (child != 1 && child != 2)
                Logger.LogFatalError("Malformed HTC size, child indicator broken!");
            isDataContainer = (child == 2);

            uint padding = (myval & 0xF0000000) >> 28;

            uint size = (myval & 0x00FFFFFF);

            // The 24-bit size field is swapped again and shifted right by 4. The padding nibble
            // and the 8 metadata bytes (ContainerMetaDataLength) are added back below.
            size = ntohl(size) >> 4;

            size += padding + Constants.MiscValues.ContainerMetaDataLength;

            return size;
        }

        /// <summary>
        /// Encode an uint into an HTC-size.
        /// </summary>
        static public uint ToHtcSize(uint i, bool isDataContainer)
        {
            uint child = isDataContainer ? (uint)2 : (uint)1;

            // Example: i = 45 gives padding (45 - 8) % 16 = 5, and i then becomes 32, the size
            // without padding and metadata.
            uint padding = (i - Constants.MiscValues.ContainerMetaDataLength) % 16;

            i -= (padding + Constants.MiscValues.ContainerMetaDataLength); // size without padding

            uint topByte = (i & 0xFF00000) >> 20;

            i = ntohs((ushort)(i >> 4));

            uint size = i << 8;
            size += padding << 28;
            size += child << 24;
            size += topByte;

            // The packed value is byte-reversed as a whole before it is returned, so it is stored
            // in the same order ToNormalSize reads.
            return BitConverter.ToUInt32(BitConverter.GetBytes(size).Reverse().ToArray(), 0);
        }
    }
}
