/*
 * Resource record subtype that adds nothing; all parsing happens in OzDNSResourceRecord.
 */
using System;

namespace Ozeki.Network;

[Serializable]
internal class OzDNSAdditionalRecord : OzDNSResourceRecord
{
    internal OzDNSAdditionalRecord(OzDNSDataPointer pointer)
        : base(pointer)
    {
    }
}
