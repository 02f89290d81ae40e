/*
 * Produces SIP identifiers. From and To tags and Call-IDs come from ozStrings.RandomString with
 * lengths 8 and 50, and branches are a new GUID's string.
 */
using System;

namespace Ozeki.VoIP
{
    public class SIPIDFactory : IIDFactory
    {
        public string CreateFromTag()
        {
            return ozStrings.RandomString(8);
        }

        public string CreateToTag()
        {
            return ozStrings.RandomString(8);
        }

        public string CreateCallID()
        {
            return ozStrings.RandomString(50);
        }

        public string CreateBranch()
        {
            return Guid.NewGuid().ToString();
        }
    }
}
