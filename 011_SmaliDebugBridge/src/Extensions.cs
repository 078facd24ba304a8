/*
 * Reads a code location in a fixed field order: a one-byte type tag, an 8-byte class ID, a 4-byte
 * method ID and an 8-byte index. That is 21 bytes in all, and the reader passed in decides the
 * byte order.
 */
using Utilities.Endianness;

namespace SmaliDebugBridge
{
	using Constants;
	using Data;
	public static class Extensions
	{
		public static CodeLocation ReadCodeLocation(this EndianBinaryReader reader)
		{
			byte rawTag = reader.ReadByte();
			TypeTag typeTag = (TypeTag)rawTag;
			long classId = reader.ReadInt64();
			int methodId = reader.ReadInt32();
			ulong index = reader.ReadUInt64();

			return new CodeLocation(typeTag, classId, methodId, index);
		}
	}
}
