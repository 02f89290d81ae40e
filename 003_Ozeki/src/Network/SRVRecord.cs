/*
 * Holds a DNS SRV record's priority, weight, port and target host, read in that order, and orders
 * records so that a sort puts the lowest priority first and, within equal priority, the lowest
 * weight first.
 */
using System;

namespace Ozeki.Network;

internal class SRVRecord : OzDNSRecordBase, IComparable
{
    private ushort _priority;

    private ushort _weight;

    private ushort _port;

    private string _target;

    public ushort Priority => _priority;

    public ushort Weight => _weight;

    public ushort Port => _port;

    public string Target => _target;

    public SRVRecord(OzDNSDataPointer pointer)
    {
        _priority = (ushort)pointer.ReadShort();
        _weight = (ushort)pointer.ReadShort();
        _port = (ushort)pointer.ReadShort();
        _target = pointer.ReadDomain();
    }

    /// <summary>
    /// Worked example: this record has priority 10 weight 5 and the other has priority 10 weight
    /// 20, giving -1, so this one sorts first; another record with priority 5 gives 1 whatever the
    /// weights.
    /// </summary>
    public int CompareTo(object obj)
    {
        SRVRecord other = obj as SRVRecord;
        if (other.Priority < Priority)
        {
            return 1;
        }
        if (other.Priority > Priority)
        {
            return -1;
        }
        if (other.Priority == Priority)
        {
            if (other.Weight > Weight)
            {
                return -1;
            }
            if (other.Weight < Weight)
            {
                return 1;
            }
            if (other.Weight == Weight)
            {
                return 0;
            }
        }
        return 0;
    }

    public override string ToString()
    {
        return string.Format("Priority: {0}, Weight: {1}, Port: {2}, Target: {3}", _priority, _weight, _port, _target);
    }
}
