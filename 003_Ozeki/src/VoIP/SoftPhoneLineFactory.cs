/*
 * Builds SIP phone lines from configurations and keeps the shared line container in step with
 * their lifetime. A line enters the container when it raises NewRegister and leaves on a
 * NotRegistered or Error state. For direct IP lines, the factory records transports connected on
 * the line's local endpoint. When such a line is disposed, those transports are removed from the
 * SIP transport layer.
 */
using Ozeki.Common;
using Ozeki.Network;
using System.Net;

namespace Ozeki.VoIP
{
    public class SoftPhoneLineFactory : IPhoneLineFactory
    {
        private ISIPTransportLayer sipTransportLayer;
        private PhoneLineContainer lineContainer;
        private ISIPClientFactory sipClientFactory;
        private UAInstanceContainer uaContainer;
        private IServerTransportRemover _transportRemover;

        public SoftPhoneLineFactory(DependencyContainer container)
        {
            sipTransportLayer = container.Resolve<ISIPTransportLayer>();
            lineContainer = container.Resolve<PhoneLineContainer>();
            sipClientFactory = container.Resolve<ISIPClientFactory>();
            uaContainer = container.Resolve<UAInstanceContainer>();
            _transportRemover = container.Resolve<IServerTransportRemover>();

            // No code here detaches these handlers, and they act on every line in the container.
            sipTransportLayer.TransportConnected += sipTransportLayer_TransportConnected;
            sipTransportLayer.TransportClosed += sipTransportLayer_TransportClosed;
        }

        private void sipTransportLayer_TransportConnected(object sender, TransportInfo e)
        {
            var lines = lineContainer.GetPhoneLines(e.LocalEndPoint, e.Protocol);
            foreach (var line in lines)
            {
                // A transport is recorded once, however many direct IP lines share its endpoint.
                if (line.IsDirectIPLine)
                {
                    lineContainer.AddDirectIpTransport(e);
                    break;
                }
            }
        }

        private void sipTransportLayer_TransportClosed(object sender, TransportClosedEventArgs e)
        {
            IPEndPoint localEP = IPEndPointResolver.CreateIPEndPoint(e.LocalAddress, e.LocalPort, false);
            IPEndPoint remoteEP = IPEndPointResolver.CreateIPEndPoint(e.RemoteAddress, e.RemotePort, false);
            // A close event with no resolvable remote endpoint is ignored, because removal matches
            // on the remote side.
            if (remoteEP == null)
                return;
            var info = new TransportInfo(localEP, e.Protocol, remoteEP);

            lineContainer.RemoveDirectIpTransport(info);
        }

        public AbstractPhoneLine CreatePhoneLine(PhoneLineConfiguration config)
        {
            var sipLine = sipClientFactory.Create(config);
            var line = new PhoneLine(sipLine, uaContainer);

            line.RegistrationStateChanged += line_RegistrationStateChanged;
            line.NewRegister += line_NewRegister;
            line.Disposed += line_Disposed;
            return line;
        }

        public AbstractPhoneLine CreateDirectIPPhoneLine(DirectIPPhoneLineConfig config)
        {
            // A direct IP line is an ordinary PhoneLine with the flag set and a source identifier
            // that accepts requests arriving on the line's own local endpoint.
            var line = CreatePhoneLine(config);
            line.IsDirectIPLine = true;
            line.SourceIdentifier = new DirectIPSourceIdentifier();
            return line;
        }

        private void line_NewRegister(object sender, System.EventArgs e)
        {
            var line = sender as AbstractPhoneLine;
            if (line == null) return;

            lineContainer.AddPhoneLine(line);
        }

        private void line_RegistrationStateChanged(object sender, RegistrationStateChangedArgs e)
        {
            var line = sender as AbstractPhoneLine;
            if (line == null) return;

            // Other states leave the line in the container.
            if (e.State == RegState.NotRegistered || e.State == RegState.Error)
            {
                lineContainer.RemoveLine(line);
                return;
            }
        }

        private void line_Disposed(object sender, System.EventArgs e)
        {
            var line = sender as PhoneLine;
            if (line == null) return;

            line.RegistrationStateChanged -= line_RegistrationStateChanged;
            line.NewRegister -= line_NewRegister;
            line.Disposed -= line_Disposed;

            // The register transport info is removed by the line's unique id.
            _transportRemover.RemoveRegisterTransportInfo(line.ID);

            // In case local EP of direct IP has changed after creating the phone line, we search for the transports with the new local endpoint.
            if (line.IsDirectIPLine && line.TransportInfo != null)
            {
                System.Collections.Generic.List<TransportInfo> transports;
                // Uses the line's current transport, so the whole group for its local endpoint and
                // protocol is taken out of the container, and each transport in it is removed from
                // the transport layer.
                if (lineContainer.TryRemoveDirectIpTransports(line.TransportInfo, out transports))
                {
                    foreach (var transport in transports)
                    {
                        sipTransportLayer.RemoveTransport(transport);
                    }
                }
            }
        }
    }
}
