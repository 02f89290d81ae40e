/*
 * Base for hand-built RTCP packets. Public fields hold the header values and the first report
 * block, subclasses turn them into bytes in GetDataByte, and Bytes caches that encoding on first
 * use. The payload helpers treat the first 8 bytes as header plus SSRC. Row reads a big-endian
 * 32-bit word by index, and ConvertBytes writes one in network byte order.
 */
using Ozeki.Network;
using System;

namespace Ozeki.VoIP.Legacy
{
	internal abstract class RTCPPacket : IPacket
	{
		public uint RC = 1U;
		public uint V = 2U;
		public uint LENGTH;

		public uint P;

		public uint PT;

		public RTCPPacketType PacketType => (RTCPPacketType)PT;

		public uint SSRCS;

		public uint DLSR_1;

		public uint EHSNR_1;

		public uint FL_1;

		public uint Jitter_1;

		public uint LSR_1;

		public uint SSRC_1;

		public uint TPL_1;

		private byte[] _bytes;

		public byte[] Bytes
		{
			get { return _bytes ?? Encode(); }
		}

		public virtual void SetDataBytes(byte[] data)
		{
			_bytes = data;
		}

		public byte[] Encode()
		{
			byte[] bytes = GetDataByte();
			_bytes = bytes;
			return bytes;
		}

		public abstract byte[] GetDataByte();

		/// <summary>
		/// Reads the big-endian word just before a trailing tag of tagLength bytes, so a 40-byte
		/// packet with a 10-byte tag reads bytes 26 to 29.
		/// </summary>
		public int GetEflagSrtcpIndex(int tagLength)
		{
			byte[] data = Bytes;
			int index = data.Length - (4 + tagLength);
			int Eflag_Srtcp_index = ((data[index] << 24) | (data[index + 1] << 16) | (data[index + 2] << 8) | data[index + 3]);
			return Eflag_Srtcp_index;
		}

		public byte[] GetPayload()
		{
			byte[] data = Bytes;
			int headerSize = 8;
			int payloadSize = data.Length - headerSize;
			if (payloadSize <= 0)
			{
				return Array.Empty<byte>();
			}
			byte[] payload = new byte[payloadSize];
			Buffer.BlockCopy(data, headerSize, payload, 0, payloadSize);
			return payload;
		}

		/// <summary>
		/// Keeps the current 8-byte header and replaces everything after it. Reading Bytes first
		/// forces an encoding if none is cached yet.
		/// </summary>
		public void SetPayload(byte[] payload)
		{
			byte[] data = Bytes;
			int headerSize = 8;
			byte[] updatedData = new byte[headerSize + payload.Length];
			Buffer.BlockCopy(data, 0, updatedData, 0, headerSize);
			Buffer.BlockCopy(payload, 0, updatedData, headerSize, payload.Length);
			_bytes = updatedData;
		}

		/// <summary>
		/// Returns 0 instead of throwing when the row runs past the end, so row 2 of a 10-byte
		/// array (bytes 8 to 11) gives 0.
		/// </summary>
		public static UInt32 Row(byte[] data, int rowNumber)
		{
			if ((rowNumber * 4) + 4 > data.Length)
			{
				return 0;
			}
			int integerData = 0;
			byte[] rowBytes = new byte[4];
			Array.Copy(data, rowNumber * 4, rowBytes, 0, 4);
			integerData |= rowBytes[0];
			integerData <<= 8;
			integerData |= rowBytes[1];
			integerData <<= 8;
			integerData |= rowBytes[2];
			integerData <<= 8;
			integerData |= rowBytes[3];
			return (UInt32)integerData;
		}

		protected byte[] ConvertBytes(UInt32 row)
		{
			byte[] bytes = BitConverter.GetBytes(row);
			if (BitConverter.IsLittleEndian)
			{
				Array.Reverse(bytes);
			}
			return bytes;
		}
	}
}
