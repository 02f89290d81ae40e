/*
 * Identifies a SIP client by transport, SIP address and optional authentication name, so requests
 * can be matched to clients. The factory methods build it from a request: the client side takes
 * the request URI, the server side takes From, or To for REGISTER, and by default the user name
 * from the authorization header. Equals and GetHashCode let it serve as a dictionary key.
 */
using Ozeki.Network;

namespace Ozeki.VoIP;

    public class SIPClientID
    {
        /// <summary>
        /// TransportInfo: Remote and local endpoint, protocol type
        /// </summary>
        public TransportInfo TransportInfo { get; private set; }

        /// <summary>
        /// SIPAddress: from/to from/contact
        /// </summary>
        public SIPAddress Identity { get; private set; }

        /// <summary>
        /// Authentication user
        /// </summary>
        public string AuthName { get; private set; }

        public SIPClientID(TransportInfo transportInfo, SIPAddress identity, string authname = null)
        {
            TransportInfo = transportInfo;
            Identity = identity;
            AuthName = authname;
        }

        public static SIPClientID FromRequestUAC(Request request)
        {
            SIPAddress address = request.RequestLine.Uri.ToSIPAddress();
            return new SIPClientID(request.TransportInfo, address, null);
        }

        public static SIPClientID FromRequestUAS(Request req, bool withAuthName = true)
        {
            SIPAddress address = req.From.ToSIPAddress();
            // For REGISTER the To header names the address being registered, so it replaces From.
            if (req.CSeq.Method.Type == MethodType.Register)
                address = req.To.ToSIPAddress();

            var c = req.GetHeader(HeaderType.Contact) as Contact;
            string authenticationName = null;
            // With withAuthName false, AuthName stays null, and such an ID equals only other IDs
            // without an authentication name.
            if (withAuthName)
            {
                authenticationName = SIPMessageUtils.GetUserNameFromAuthHeader(req);
            }
            return new SIPClientID(req.TransportInfo, address, authenticationName);
        }

        public override bool Equals(object obj)
        {
            SIPClientID t = obj as SIPClientID;
            if (t == null) return false;
            if (!TransportInfo.Equals(t.TransportInfo)) return false;
            // Identity is matched with ContactCompare rather than Equals, and AuthName must be
            // equal, with null matching only null.
            if (!Identity.ContactCompare(t.Identity)) return false;
            if (this.AuthName != t.AuthName) return false;
            return true;
        }

        /// <summary>
        /// A null AuthName adds 0 to the sum.
        /// </summary>
        public override int GetHashCode()
        {
            int hash = 0;
            if (AuthName != null)
                hash = AuthName.GetHashCode();
            return TransportInfo.GetHashCode() + Identity.GetHashCode() + hash;
        }
    }
