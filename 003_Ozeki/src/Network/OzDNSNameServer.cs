/*
 * Resource record subtype that only forwards the data pointer to OzDNSResourceRecord.
 */
using System;

namespace Ozeki.Network;

[Serializable]
internal class OzDNSNameServer : OzDNSResourceRecord
{
    internal OzDNSNameServer(OzDNSDataPointer pointer)
        : base(pointer)
    {
    }
}
