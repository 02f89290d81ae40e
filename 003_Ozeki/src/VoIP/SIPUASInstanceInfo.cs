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
            SIPAddress contact = cid.Identity;
            // Contact is the address of the request's Contact header; the identity stands in only
            // when the request has no Contact header.
            if (request.GetHeader(HeaderType.Contact) is Contact contactHeader)
                contact = contactHeader.ToSIPAddress();

            return new SIPUASInstanceInfo(cid, contact);
        }
    }
}
