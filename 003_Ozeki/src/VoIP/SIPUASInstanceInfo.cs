namespace Ozeki.VoIP
{
    public class SIPUASInstanceInfo : SIPUAInstanceInfo
    {
        /// <summary>
        /// Uses the given client ID as it is rather than building one from the transport and
        /// contact.
        /// </summary>
        public  SIPUASInstanceInfo(SIPClientID clientID, SIPAddress contact) : 
            base(clientID.Identity, clientID.TransportInfo)
        {
            this.Contact = contact;
            ClientID = clientID;
        }

        public static SIPUAInstanceInfo FromRequest(Request request)
        {
            SIPClientID cid = SIPClientID.FromRequestUAS(request, withAuthName:true);
            SIPAddress contact = null;
            // Contact falls back to the identity only when the request has no Contact header; when
            // one is present it is left null.
            if (!(request.GetHeader(HeaderType.Contact) is Contact))
                contact = cid.Identity;

            return new SIPUASInstanceInfo(cid, contact);
        }
    }
}
