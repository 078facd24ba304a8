using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using SmaliDebugBridge.Packets;
using Utilities.Endianness;

namespace SmaliDebugBridge
{
	static class DebugConnection
	{
		private const string HandshakeString = "JDWP-Handshake";

		/// <summary>
		/// Subscribers receive every parsed packet. When no one is subscribed, packets are dropped.
		/// </summary>
		public static event Action<BasePacket> OnPacketReceived;

		private static bool IsConnected;

		private static IPEndPoint EndPoint;

		private static TcpClient DebugClient;

		private static NetworkStream DebugStream;

		private static List<byte> GlobalReadBuffer;
		
		private static Thread ReadThread;

		private static readonly CancellationTokenSource CancellationTokenSource = new CancellationTokenSource();

		/// <summary>
		/// The read loop checks this on every pass, and setting it ends the loop after the current
		/// pass.
		/// </summary>
		private static bool CancelReading;

		/// <summary>
		/// Holds the length from the last parsed header, or -1 when no packet is pending. It lets
		/// AnalyzeData skip parsing until enough bytes have arrived.
		/// </summary>
		private static int ExpectedPacketLength;


		/// <summary>
		/// Returns false if the TCP connect fails or if the 14-byte reply differs from the
		/// handshake string. The read thread starts only after a matching reply.
		/// </summary>
		public static bool Connect(int port)
		{
			IsConnected = false;

			GlobalReadBuffer = new List<byte>();

			EndPoint = new IPEndPoint(new IPAddress(new byte[] {127, 0, 0, 1}), port);

			DebugClient = new TcpClient();

			try
			{
				DebugClient.Connect(EndPoint);
			}
			catch (SocketException)
			{
				DebugClient = null;
				return false;
			}
			
			DebugStream = DebugClient.GetStream();

			SendData(Encoding.ASCII.GetBytes(HandshakeString));

			// 14 is the length of the handshake string, which the peer sends back unchanged.
			byte[] response = new byte[14];
			DebugStream.Read(response, 0, 14);

			string handshakeResponse = Encoding.ASCII.GetString(response);
			if (handshakeResponse != HandshakeString)
				return false;

			CancelReading = false;
			ExpectedPacketLength = -1;
			ReadThread = new Thread(ReadData);
			ReadThread.Start();

			IsConnected = true;
			return true;
		}

		public static bool SendPacket(BasePacket packet)
		{
			return SendData(packet.GetPacketData());
		}

		/// <summary>
		/// Returns false instead of throwing when there is no stream yet or when the write fails.
		/// </summary>
		private static bool SendData(byte[] data)
		{
			if (DebugStream == null)
				return false;

			try
			{
				DebugStream.Write(data, 0, data.Length);
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// Sleeps 20 ms when no data is waiting, appends up to 4096 bytes per read, and tries to
		/// parse after each pass. Closing the stream in Disconnect ends the loop through the caught
		/// exceptions.
		/// </summary>
		private static void ReadData()
		{
			try
			{
				byte[] tmpReadBuffer = new byte[4096];

				while (!CancelReading)
				{
					if (!DebugStream.DataAvailable)
					{
						Thread.Sleep(20);
					}
					else
					{
						int readCount = DebugStream.Read(tmpReadBuffer, 0, 4096);
						if (readCount > 0)
							GlobalReadBuffer.AddRange(tmpReadBuffer.Take(readCount));
					}

					if (GlobalReadBuffer.Count > 0)
						AnalyzeData();
				}
			}
			catch (OperationCanceledException )
			{
			}
			catch (ObjectDisposedException)
			{
			}
			catch (IOException)
			{
			}
		}

		/// <summary>
		/// Parses at most one packet per call. For example, a reply with length 15 waits for 15
		/// buffered bytes: 4 for the length, 4 for the ID, 1 for the flags and 2 for the error
		/// code, leaving 15 - 11 = 4 payload bytes.
		/// </summary>
		private static void AnalyzeData()
		{
			if (GlobalReadBuffer.Count <= 10)
				return;

			if (GlobalReadBuffer.Count < ExpectedPacketLength)
				return;

			EndianBinaryReader netReader = new EndianBinaryReader(EndianBitConverter.Big, new MemoryStream(GlobalReadBuffer.ToArray()));

			int packetLength = netReader.ReadInt32();
			// A length below the 11-byte header cannot be valid, so the whole buffer is discarded
			// to start over.
			if (packetLength < 11)
			{
				GlobalReadBuffer.Clear();
				ExpectedPacketLength = -1;
				return;
			}

			ExpectedPacketLength = packetLength;

			if (GlobalReadBuffer.Count < packetLength)
				return;

			int id = netReader.ReadInt32();
			byte flags = netReader.ReadByte();
			
			// Invalid ID
			if (id < 0)
				return;

			BasePacket packet;
			switch (flags)
			{
				case 0: // Command Packet
					byte cmdSet = netReader.ReadByte();
					byte cmd = netReader.ReadByte();

					byte[] packetData = netReader.ReadBytes(packetLength - 11);
					packet = new CommandPacket(id, flags, cmdSet, cmd, packetData);
					break;

				case 128: // Reply Packet
					short errorCode = netReader.ReadInt16();
					packetData = netReader.ReadBytes(packetLength - 11);

					packet = new ReplyPacket(id, flags, errorCode, packetData);
					break;

				default:
					return;
			}

			// Only this packet's bytes are removed, so the bytes of a following packet stay for
			// the next call.
			GlobalReadBuffer.RemoveRange(0, packetLength);
			ExpectedPacketLength = -1;

			PacketReceived(packet);
		}

		private static void PacketReceived(BasePacket packet)
		{
			Task.Run(() =>
			{
				if (OnPacketReceived != null)
					OnPacketReceived(packet);
			});
		}

		public static void Disconnect()
		{
			if (!IsConnected)
				return;

			CancelReading = true;

			if (CancellationTokenSource != null)
				CancellationTokenSource.Cancel();

			if (DebugStream != null)
				DebugStream.Close();

			if (DebugClient != null)
				DebugClient.Close();
		}
	}
}
