/*
 * Names the byte order: little-endian or big-endian.
 */
namespace Utilities.Endianness
{
    public enum Endianness
    {
        LittleEndian = 0,
        BigEndian = 1,
    }
}
