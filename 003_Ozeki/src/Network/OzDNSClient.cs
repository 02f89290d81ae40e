using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;

namespace Ozeki.Network
{
    /// <summary>
    /// The DNS record types the client reads.
    /// </summary>
    internal enum DnsType
    {
        ANAME = 1,
        NS = 2,
        SOA = 6,
        MX = 15,
        AAAANAME = 28,
        SRV = 33,
    }

    /// <summary>
    /// The DNS record classes the client asks for.
    /// </summary>
    internal enum DnsClass
    {
        IN = 1,
    }

    /// <summary>
    /// The SIP services of an SRV query; the nice name is the label in the queried name.
    /// </summary>
    public enum SRVService
    {
        /// <summary>SIP.</summary>
        [OzA_NiceTypeName("_sip")]
        Sip,
        /// <summary>SIP over TLS.</summary>
        [OzA_NiceTypeName("_sips")]
        Sips,
    }

    /// <summary>
    /// The protocols of an SRV query; the nice name is the label in the queried name.
    /// </summary>
    public enum SRVProtocol
    {
        /// <summary>UDP.</summary>
        [OzA_NiceTypeName("_udp")]
        UDP,
        /// <summary>TCP.</summary>
        [OzA_NiceTypeName("_tcp")]
        TCP,
    }

    /// <summary>
    /// A read position in a DNS message. Adding a number moves this same pointer forward.
    /// </summary>
    internal class OzDNSDataPointer
    {
        private readonly byte[] _message;
        private int _position;

        public OzDNSDataPointer(byte[] message, int position)
        {
            _message = message;
            _position = position;
        }

        public static OzDNSDataPointer operator +(OzDNSDataPointer pointer, int offset)
        {
            pointer._position += offset;
            return pointer;
        }

        public byte ReadByte()
        {
            return _message[_position++];
        }

        /// <summary>
        /// Reads two bytes in network order.
        /// </summary>
        public short ReadShort()
        {
            return (short)(ReadByte() << 8 | ReadByte());
        }

        /// <summary>
        /// Reads four bytes in network order.
        /// </summary>
        public int ReadInt()
        {
            return ReadByte() << 24 | ReadByte() << 16 | ReadByte() << 8 | ReadByte();
        }

        /// <summary>
        /// Reads a domain name, following compression pointers (which must point backwards).
        /// </summary>
        public string ReadDomain()
        {
            int start = _position;
            var name = new StringBuilder();
            while (true)
            {
                int length = ReadByte();
                if (length == 0)
                {
                    break;
                }
                if (name.Length > 0)
                {
                    name.Append('.');
                }
                if ((length & 0xC0) == 0xC0)
                {
                    int offset = (length & 0x3F) << 8 | ReadByte();
                    if (offset >= start)
                    {
                        throw new OzInvalidDNSResponseException("Name pointer does not point backwards.", null);
                    }
                    name.Append(new OzDNSDataPointer(_message, offset).ReadDomain());
                    break;
                }
                name.Append(Encoding.ASCII.GetString(_message, _position, length));
                _position += length;
            }
            return name.ToString();
        }
    }

    /// <summary>
    /// One question of a DNS request.
    /// </summary>
    internal class OzDNSQuestion
    {
        public OzDNSQuestion(string domain, DnsType type, DnsClass dnsClass)
        {
            Domain = domain;
            Type = type;
            Class = dnsClass;
        }

        public string Domain { get; private set; }

        public DnsType Type { get; private set; }

        public DnsClass Class { get; private set; }
    }

    /// <summary>
    /// A DNS query message.
    /// </summary>
    internal class OzDNSRequest
    {
        private readonly List<OzDNSQuestion> _questions = new List<OzDNSQuestion>();

        /// <summary>Asks the server to resolve recursively.</summary>
        public bool RecursionDesired { get; set; }

        public void AddQuestion(OzDNSQuestion question)
        {
            _questions.Add(question);
        }

        /// <summary>
        /// The message in wire format with the given id.
        /// </summary>
        internal byte[] GetMessage(ushort id)
        {
            var message = new List<byte>
            {
                (byte)(id >> 8), (byte)id,
                (byte)(RecursionDesired ? 0x01 : 0x00), 0x00,
                (byte)(_questions.Count >> 8), (byte)_questions.Count,
                0, 0, 0, 0, 0, 0,
            };
            foreach (OzDNSQuestion question in _questions)
            {
                foreach (string label in question.Domain.Split('.', StringSplitOptions.RemoveEmptyEntries))
                {
                    message.Add((byte)label.Length);
                    message.AddRange(Encoding.ASCII.GetBytes(label));
                }
                message.Add(0);
                message.AddRange(new[] { (byte)((int)question.Type >> 8), (byte)question.Type, (byte)((int)question.Class >> 8), (byte)question.Class });
            }
            return message.ToArray();
        }
    }

    /// <summary>
    /// A parsed DNS response.
    /// </summary>
    internal class OzDNSResponse
    {
        /// <exception cref="OzInvalidDNSResponseException">The message is not a well-formed response.</exception>
        public OzDNSResponse(byte[] message)
        {
            try
            {
                var pointer = new OzDNSDataPointer(message, 0);
                Id = (ushort)pointer.ReadShort();
                if ((pointer.ReadShort() & 0x8000) == 0)
                {
                    throw new OzInvalidDNSResponseException("The message is not a response.", null);
                }
                int questions = (ushort)pointer.ReadShort();
                Answers = new OzDNSAnswer[(ushort)pointer.ReadShort()];
                NameServers = new OzDNSNameServer[(ushort)pointer.ReadShort()];
                AdditionalRecords = new OzDNSAdditionalRecord[(ushort)pointer.ReadShort()];
                for (int i = 0; i < questions; i++)
                {
                    pointer.ReadDomain();
                    pointer += 4;
                }
                for (int i = 0; i < Answers.Length; i++)
                {
                    Answers[i] = new OzDNSAnswer(pointer);
                }
                for (int i = 0; i < NameServers.Length; i++)
                {
                    NameServers[i] = new OzDNSNameServer(pointer);
                }
                for (int i = 0; i < AdditionalRecords.Length; i++)
                {
                    AdditionalRecords[i] = new OzDNSAdditionalRecord(pointer);
                }
            }
            catch (Exception ex) when (ex is not OzInvalidDNSResponseException)
            {
                throw new OzInvalidDNSResponseException("Malformed DNS response.", ex);
            }
        }

        public ushort Id { get; private set; }

        public OzDNSAnswer[] Answers { get; private set; }

        public OzDNSNameServer[] NameServers { get; private set; }

        public OzDNSAdditionalRecord[] AdditionalRecords { get; private set; }
    }

    /// <summary>
    /// Sends DNS requests over UDP.
    /// </summary>
    internal static class OzDNSResolver
    {
        private const int TIMEOUT_MS = 2000;
        private const int ATTEMPTS = 2;

        /// <summary>
        /// Sends the request to the server (on port <see cref="FixedAddresses.DnsPort"/>) and returns
        /// the response with the same id; null when the server does not answer or answers wrongly.
        /// </summary>
        public static OzDNSResponse Lookup(OzDNSRequest request, IPAddress dnsServer)
        {
            try
            {
                ushort id = (ushort)Random.Shared.Next(ushort.MaxValue + 1);
                byte[] query = request.GetMessage(id);
                byte[] buffer = new byte[4096];
                using var socket = new Socket(dnsServer.AddressFamily, SocketType.Dgram, ProtocolType.Udp);
                socket.ReceiveTimeout = TIMEOUT_MS;
                socket.Connect(new IPEndPoint(dnsServer, FixedAddresses.DnsPort));
                for (int attempt = 0; attempt < ATTEMPTS; attempt++)
                {
                    socket.Send(query);
                    try
                    {
                        while (true)
                        {
                            int count = socket.Receive(buffer);
                            var response = new OzDNSResponse(buffer.AsSpan(0, count).ToArray());
                            if (response.Id == id)
                            {
                                return response;
                            }
                        }
                    }
                    catch (SocketException ex) when (ex.SocketErrorCode == SocketError.TimedOut)
                    {
                    }
                }
            }
            catch (Exception)
            {
            }
            return null;
        }
    }

    /// <summary>
    /// An MX record: preference and mail exchange host.
    /// </summary>
    internal class MXRecord : OzDNSRecordBase
    {
        public MXRecord(OzDNSDataPointer pointer)
        {
            Preference = pointer.ReadShort();
            DomainName = pointer.ReadDomain();
        }

        public short Preference { get; private set; }

        public string DomainName { get; private set; }
    }

    /// <summary>
    /// An SOA record: primary server, responsible mailbox and the five zone timers.
    /// </summary>
    internal class SoaRecord : OzDNSRecordBase
    {
        public SoaRecord(OzDNSDataPointer pointer)
        {
            PrimaryNameServer = pointer.ReadDomain();
            ResponsibleMailAddress = pointer.ReadDomain();
            Serial = pointer.ReadInt();
            Refresh = pointer.ReadInt();
            Retry = pointer.ReadInt();
            Expire = pointer.ReadInt();
            DefaultTtl = pointer.ReadInt();
        }

        public string PrimaryNameServer { get; private set; }

        public string ResponsibleMailAddress { get; private set; }

        public int Serial { get; private set; }

        public int Refresh { get; private set; }

        public int Retry { get; private set; }

        public int Expire { get; private set; }

        public int DefaultTtl { get; private set; }
    }

    /// <summary>
    /// The network settings of this machine that the DNS client needs.
    /// </summary>
    internal interface IOzNetworkInfo
    {
        /// <summary>The DNS servers of the interfaces that are up.</summary>
        IEnumerable<IPAddress> GetDnsAddresses();
    }

    /// <summary>
    /// Reads the network settings of this machine.
    /// </summary>
    internal static class OzNetworkInfoFactory
    {
        /// <summary>
        /// Returns the settings, or null when no interface names a DNS server.
        /// </summary>
        public static IOzNetworkInfo CreateNetworkInfo()
        {
            try
            {
                List<IPAddress> dnsAddresses = NetworkInterface.GetAllNetworkInterfaces()
                    .Where(i => i.OperationalStatus == OperationalStatus.Up)
                    .SelectMany(i => i.GetIPProperties().DnsAddresses)
                    .Distinct()
                    .ToList();
                return dnsAddresses.Count == 0 ? null : new SystemNetworkInfo(dnsAddresses);
            }
            catch (Exception)
            {
                return null;
            }
        }

        private class SystemNetworkInfo : IOzNetworkInfo
        {
            private readonly List<IPAddress> _dnsAddresses;

            public SystemNetworkInfo(List<IPAddress> dnsAddresses)
            {
                _dnsAddresses = dnsAddresses;
            }

            public IEnumerable<IPAddress> GetDnsAddresses()
            {
                return _dnsAddresses;
            }
        }
    }
}
