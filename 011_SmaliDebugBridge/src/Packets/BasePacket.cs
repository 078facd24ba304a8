/*
 * Base class for JDWP packets. It holds the header fields and the payload, and exposes big-endian
 * and little-endian readers over the payload. Derived classes build their own wire bytes through
 * GetPacketData. Every instance draws IDs from one shared static counter.
 */
using Utilities.Endianness;

namespace SmaliDebugBridge.Packets
{
	using System.IO;

	public enum PacketType
	{
		Command,
		Reply
	}

	abstract class BasePacket
	{
		private static readonly object _IDLocker = new object();
		/// <summary>
		/// The counter starts at -1, so the first ID handed out is 0. The lock ensures that
		/// concurrent callers never get the same ID.
		/// </summary>
		private static int LastID = -1;

		protected static int GetNextPacketID()
		{
			lock (_IDLocker)
			{
				LastID++;
				return LastID;
			}
		}

		public int ID { get; protected set; }
		public int Length { get; private set; }
		public byte Flags { get; private set; }
		public byte[] Data { get; protected set; }
		public PacketType PacketType { get; private set; }

		public EndianBinaryReader BigReader { get; private set; }
		/// <summary>
		/// The two readers use separate MemoryStreams over the same Data, so reading with one does
		/// not move the other's position.
		/// </summary>
		public EndianBinaryReader LittleReader { get; private set; }

		public bool HasData { get { return this.Data != null && this.Data.Length > 0; } }

		protected BasePacket(PacketType type, int id, byte flags, byte[] data)
		{
			PacketType = type;
			this.ID = id;
			this.Flags = flags;
			this.Data = data;

			UpdateDataLength();
			ResetReader();
		}

		/// <summary>
		/// This constructor leaves Data null, Length 0 and both readers null. Length is set later
		/// by UpdateDataLength, and the readers by ResetReader.
		/// </summary>
		protected BasePacket(PacketType type, byte flags)
		{
			PacketType = type;
			this.Flags = flags;
		}

		/// <summary>
		/// The readers are not rebuilt when Data is replaced, so ResetReader must be called again
		/// before the new bytes can be read. With null Data it keeps the existing readers.
		/// </summary>
		public void ResetReader()
		{
			if (Data == null)
				return;

			BigReader = new EndianBinaryReader(EndianBitConverter.Big, new MemoryStream(Data));
			LittleReader = new EndianBinaryReader(EndianBitConverter.Little, new MemoryStream(Data));
		}

		protected void UpdateDataLength()
		{
			// 11 is the header size: 4 length bytes, 4 ID bytes, 1 flags byte and 2 more bytes.
			// For example, a 5-byte payload gives Length 16.
			Length = (this.Data != null ? this.Data.Length : 0) + 11;
		}

		public abstract byte[] GetPacketData();
	}
}
