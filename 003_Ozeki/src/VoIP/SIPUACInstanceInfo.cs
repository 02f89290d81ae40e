/*
 * Client-side instance info whose ClientID is rebuilt from Transport and Contact, with no
 * authentication name, after either setter runs. SetContact hides the base virtual rather than
 * overriding it, so a call through a SIPUAInstanceInfo reference skips the rebuild.
 */
using Ozeki.Network;

namespace Ozeki.VoIP
{
    public class SIPUACInstanceInfo : SIPUAInstanceInfo
    {
        public SIPUACInstanceInfo(SIPAddress identity):base(identity,null)
        {
        }

        public void SetTransport(TransportInfo transportInfo)
        {
            this.Transport = transportInfo;
            UpdateClientID();
        }

        public void SetContact(SIPAddress contact)
        {
            this.Contact = contact;
            UpdateClientID();
        }

        private void UpdateClientID()
        {
            this.ClientID = new SIPClientID(this.Transport, this.Contact);
        }
    }
}
