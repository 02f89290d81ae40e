/*
 * Configures a phone line that works without a registrar. It sets the local address, port,
 * outgoing TCP port and transport, and builds a SIP account whose first argument is false, taking
 * the user name and host from an optional identity. The outbound proxy address is switched off,
 * and Clone gives a new configuration with the same settings.
 */
using Ozeki.Network;
using Ozeki.Media;

namespace Ozeki.VoIP
{
    public class DirectIPPhoneLineConfig : PhoneLineConfiguration
    {
        /// <summary>
        /// Uses port 5060 and, through the next constructor, UDP with no identity.
        /// </summary>
        public DirectIPPhoneLineConfig(string localAddress)
            : this(localAddress, 5060)
        {
        }

        public DirectIPPhoneLineConfig(string localAddress, int localPort)
            : this(localAddress, localPort, null, TransportType.Udp)
        {
        }

        public DirectIPPhoneLineConfig(string localAddress, int localPort, SIPAddress sipIdentity, TransportType transportType, int localOutgoingTcpPort = 0)
        {
            LocalAddress = localAddress;
            LocalPort = localPort;
            LocalOutgoingTcpPort = localOutgoingTcpPort;

            // With an identity, its user name and host go into the account. Without one, the user
            // fields stay null and the local address is used as the host.
            if (sipIdentity != null)
            {
                SIPAccount = new SIPAccount(false, sipIdentity.UserName, sipIdentity.UserName, "", "", sipIdentity.Host, localPort);
            }
            else
            {
                SIPAccount = new SIPAccount(false, null, null, "", "", localAddress, localPort);
            }

            TransportType = transportType;
        }

        protected override bool UseOutboundProxyAddress()
        {
            return false;
        }

        public override PhoneLineConfiguration Clone()
        {
            // The one-argument constructor starts the clone on port 5060 and UDP, and the lines
            // below overwrite those values with this instance's own. Only InboundCallMapping goes
            // through its own Clone.
            DirectIPPhoneLineConfig config = new DirectIPPhoneLineConfig(LocalAddress);
            config.SIPAccount = SIPAccount;
            config.LocalPort = LocalPort;
            config.LocalOutgoingTcpPort = LocalOutgoingTcpPort;
            config.TransportType = TransportType;
            config.SRTPMode = SRTPMode;
            config.ExpirationTime = ExpirationTime;
            config.RegisterBeforeExpires = RegisterBeforeExpires;
            config.NatConfig = NatConfig;
            config.KeepAliveMode = KeepAliveMode;
            config.KeepAliveInterval = KeepAliveInterval;
            config.InboundCallMapping = InboundCallMapping.Clone();
            config.OutboundCallMapping = OutboundCallMapping;
            config.PreferIPv6 = PreferIPv6;

            return config;
        }
    }
}
