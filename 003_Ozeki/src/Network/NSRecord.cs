/*
 * Holds the domain name of a DNS NS record, read from the data pointer at construction.
 */
namespace Ozeki.Network;

internal class NSRecord : OzDNSRecordBase
{
    private readonly string _domainName;

    public string DomainName => _domainName;

    internal NSRecord(OzDNSDataPointer pointer)
    {
        _domainName = pointer.ReadDomain();
    }

    public override string ToString()
    {
        return _domainName;
    }
}
