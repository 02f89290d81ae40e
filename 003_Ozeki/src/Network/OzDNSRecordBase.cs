/*
 * Empty abstract base shared by typed record payloads such as NSRecord and SRVRecord.
 */
namespace Ozeki.Network;

internal abstract class OzDNSRecordBase
{
    protected OzDNSRecordBase()
    {
    }
}
