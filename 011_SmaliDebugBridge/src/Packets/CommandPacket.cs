/*
 * Builds outgoing JDWP command packets. A packet gets an ID from the shared counter, and the
 * SetNextValue/AppendRawData calls then append fields to its payload one after another, so the
 * order of those calls fixes the payload layout. GetPacketData then writes the header and payload
 * as the bytes to send.
 */
using System.Collections.Generic;
using Utilities;

namespace SmaliDebugBridge.Packets
{
	using Constants;
	using Data;

	class CommandPacket : BasePacket
	{
		private const byte CommandPacketFlags = 0;

		public byte CommandSet { get; private set; }
		public byte Command { get; private set; }

		public CommandPacket(int id, byte flags, byte commandSet, byte command, byte[] data)
			: base(PacketType.Command, id, flags, data)
		{
			this.CommandSet = commandSet;
			this.Command = command;
		}

		/// <summary>
		/// Flags are always 0 here. Data stays null until the first append, so a packet with no
		/// arguments sends only the 11-byte header.
		/// </summary>
		public CommandPacket(CommandSetIDs cmdSet, byte cmd)
			: base(PacketType.Command, CommandPacketFlags)
		{
			this.CommandSet = (byte)cmdSet;
			this.Command = cmd;
			this.ID = GetNextPacketID();
		}

		/// <summary>
		/// Each append copies the existing Data into a new array with the value added at the end,
		/// then recomputes Length. The readers are not reset.
		/// </summary>
		public void SetNextValueAsInt64(long value)
		{
			List<byte> bytes = new List<byte>();
			if (this.Data != null)
				bytes.AddRange(this.Data);

			bytes.AddRange(Utilities.Extensions.ToByteArray(value, true));
			this.Data = bytes.ToArray();

			UpdateDataLength();
		}

		public void SetNextValueAsInt(int value)
		{
			List<byte> bytes = new List<byte>();
			if (this.Data != null)
				bytes.AddRange(this.Data);

			bytes.AddRange(Utilities.Extensions.ToByteArray(value, true));
			this.Data = bytes.ToArray();

			UpdateDataLength();
		}

		public void SetNextValueAsByte(byte value)
		{
			List<byte> bytes = new List<byte>();
			if (this.Data != null)
				bytes.AddRange(this.Data);

			bytes.Add(value);
			this.Data = bytes.ToArray();

			UpdateDataLength();
		}

		/// <summary>
		/// Appends whatever bytes CodeLocation.GetBytes produces; the layout is set by
		/// CodeLocation, not by this class.
		/// </summary>
		public void SetNextValueAsCodeLocation(CodeLocation location)
		{
			List<byte> bytes = new List<byte>();
			if (this.Data != null)
				bytes.AddRange(this.Data);

			bytes.AddRange(location.GetBytes());
			this.Data = bytes.ToArray();

			UpdateDataLength();
		}

		public void AppendRawData(IEnumerable<byte> bytes)
		{
			List<byte> arr = new List<byte>();
			if (this.Data != null)
				arr.AddRange(this.Data);

			arr.AddRange(bytes);
			this.Data = arr.ToArray();

			UpdateDataLength();
		}

		/// <summary>
		/// Length is recomputed first, so it always counts the current Data. The write order is
		/// Length, ID, Flags, CommandSet, Command, then the payload.
		/// </summary>
		public override byte[] GetPacketData()
		{
			List<byte> data = new List<byte>();
			UpdateDataLength();

			data.AddRange(Utilities.Extensions.ToByteArray(Length, true));
			data.AddRange(Utilities.Extensions.ToByteArray(ID, true));
			data.Add(Flags);
			data.Add(CommandSet);
			data.Add(Command);
			if (this.Data != null)
				data.AddRange(this.Data);

			return data.ToArray();
		}

	}
}
