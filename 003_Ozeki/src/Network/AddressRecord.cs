/*
 * Decodes DNS address records from a data pointer. An AAAA record reads sixteen successive bytes
 * into an IPv6 address. An A record reads four bytes and parses them as a dotted IPv4 string. Both
 * expose the result through the shared IPAddress property and print it through ToString.
 */
using System.Net;

namespace Ozeki.Network
{
	internal abstract class AddressRecord : OzDNSRecordBase
	{
		public abstract IPAddress IPAddress { get; }
	}

	internal class AaaaNameRecord : AddressRecord
	{
		internal IPAddress? _ipAddress;

		public override IPAddress? IPAddress
		{
			get
			{
				return _ipAddress;
			}
		}

		internal AaaaNameRecord(OzDNSDataPointer pointer)
		{
			byte[] addressBytes = new byte[16];
			for (int i = 0; i < 16; ++i)
			{
				addressBytes[i] = pointer.ReadByte();
			}
			_ipAddress = new IPAddress(addressBytes);
		}

		public override string ToString()
		{
			return _ipAddress?.ToString();
		}
	}

	internal class ANameRecord : AddressRecord
	{
		internal IPAddress? _ipAddress;

		public override IPAddress? IPAddress
		{
			get
			{
				return _ipAddress;
			}
		}

		internal ANameRecord(OzDNSDataPointer pointer)
		{
			// Interpolation arguments are evaluated left to right, so the first byte read becomes
			// the first octet.
			_ipAddress = IPAddress.Parse($"{pointer.ReadByte()}.{pointer.ReadByte()}.{pointer.ReadByte()}.{pointer.ReadByte()}");
		}

		public override string ToString()
		{
			return _ipAddress?.ToString();
		}
	}
}
