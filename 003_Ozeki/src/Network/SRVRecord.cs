using System;

namespace Ozeki.Network;

/// <summary>
/// Fields are read in wire order: priority, weight, port, then target.
/// </summary>
internal class SRVRecord : OzDNSRecordBase, IComparable
{
    private short _priority;

    private short _weight;

    private short _port;

    private string _target;

    public short Priority => _priority;

    public short Weight => _weight;

    public short Port => _port;

    public string Target => _target;

    public SRVRecord(OzDNSDataPointer pointer)
    {
        _priority = pointer.ReadShort();
        _weight = pointer.ReadShort();
        _port = pointer.ReadShort();
        _target = pointer.ReadDomain();
    }

    /// <summary>
    /// Orders by priority, then weight, both ascending. For example, (10, 60) sorts before (20, 5),
    /// and (10, 5) sorts before (10, 60).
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
