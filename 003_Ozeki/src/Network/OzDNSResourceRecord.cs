/*
 * Parses one DNS resource record from the data pointer: owner name, type, class, TTL and data
 * length in wire order, then the type-specific data into a typed payload exposed as Record.
 */
using System;

namespace Ozeki.Network;

[Serializable]
internal class OzDNSResourceRecord
{
    private readonly string _domain;

    private readonly DnsType _dnsType;

    private readonly DnsClass _dnsClass;

    private readonly int _Ttl;

    private readonly OzDNSRecordBase _record;

    public string Domain => _domain;

    public DnsType Type => _dnsType;

    public DnsClass Class => _dnsClass;

    public int Ttl => _Ttl;

    public OzDNSRecordBase Record => _record;

    internal OzDNSResourceRecord(OzDNSDataPointer pointer)
    {
        _domain = pointer.ReadDomain();
        _dnsType = (DnsType)pointer.ReadShort();
        _dnsClass = (DnsClass)pointer.ReadShort();
        _Ttl = pointer.ReadInt();
        // Length of the record data, used only to skip the data of types that have no parser.
        int num = pointer.ReadShort();
        switch (_dnsType)
        {
            case DnsType.NS:
                _record = new NSRecord(pointer);
                break;
            case DnsType.MX:
                _record = new MXRecord(pointer);
                break;
            case DnsType.ANAME:
                _record = new ANameRecord(pointer);
                break;
            case DnsType.SOA:
                _record = new SoaRecord(pointer);
                break;
            case DnsType.AAAANAME:
                _record = new AaaaNameRecord(pointer);
                break;
            case DnsType.SRV:
                _record = new SRVRecord(pointer);
                break;
            default:
                // Unsupported types leave Record null and jump over their data, so the pointer
                // lands on the next record.
                pointer += num;
                break;
        }
    }
}
