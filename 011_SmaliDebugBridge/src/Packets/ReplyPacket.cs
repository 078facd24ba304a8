/*
 * Holds a received reply packet: the ID, flags and payload pass to BasePacket, which builds
 * readers over the payload. The raw short error field is cast to ErrorCode. GetPacketData produces
 * no bytes for a reply.
 */
using Utilities.Endianness;

namespace SmaliDebugBridge.Packets
{
	using Constants;

	class ReplyPacket : BasePacket
	{
		public ErrorCode Errocode { get; private set; }

		public ReplyPacket(int id, byte flags, short errorcode, byte[] data)
			: base(PacketType.Reply, id, flags, data)
		{
			this.Errocode = (ErrorCode)errorcode;
		}

		public override byte[] GetPacketData()
		{
			return null;
		}
	}
}
