/*
 * Resource record subtype with no members; OzDNSResourceRecord does all the parsing.
 */
using System;

namespace Ozeki.Network;

[Serializable]
internal class OzDNSAnswer : OzDNSResourceRecord
{
    internal OzDNSAnswer(OzDNSDataPointer pointer)
        : base(pointer)
    {
    }
}
