using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using Ozeki.Network;

namespace Ozeki.VoIP
{
    /// <summary>
    /// A layer of the SIP stack: messages go up through HandleMessage.
    /// </summary>
    public interface ISIPProtocolLayer
    {
        /// <summary>The layer above, which receives the messages this layer passes up.</summary>
        ISIPProtocolLayer ItsUpperLayer { get; set; }

        /// <summary>The layer below.</summary>
        ISIPProtocolLayer ItsLowerLayer { get; set; }

        /// <summary>
        /// Takes a message from the layer below.
        /// </summary>
        void HandleMessage(SIPMessage msg);
    }

    /// <summary>
    /// The SIP transport layer (RFC 3261 section 18): listens, keeps the transports, sends
    /// messages and passes received ones up.
    /// </summary>
    public interface ISIPTransportLayer
    {
        /// <summary>Raised when a peer connected to a listened port.</summary>
        event EventHandler<TransportInfo> TransportConnected;

        /// <summary>Raised when a transport closed.</summary>
        event EventHandler<TransportClosedEventArgs> TransportClosed;

        /// <summary>Listens on the first free port of the range; returns the listened end point.</summary>
        IPEndPoint ListenPort(string localAddress, TransportType transportType);

        /// <summary>Listens on the port of every local address; true if all succeeded.</summary>
        bool ListenPort(int port, TransportType transportType);

        /// <summary>Listens on the port of the address; false if it is already listened or cannot be.</summary>
        bool ListenPort(string localAddress, int port, TransportType transportType);

        /// <summary>Stops listening on the port of the address.</summary>
        bool UnsubscribeListenPort(string localAddress, int port, TransportType transportType);

        /// <summary>Stops every listening.</summary>
        bool UnsubscribeListenPorts();

        /// <summary>Creates (or finds) a transport towards the remote end point.</summary>
        TransportInfo CreateClientTransport(string localAddress, int localPort, TransportType protocol, IPEndPoint remoteEP);

        /// <summary>Creates a transport and connects it; null if the connect failed.</summary>
        TransportInfo CreateAndConnectTransport(string localAddress, TransportType protocol, IPEndPoint remoteEP, string domain);

        /// <summary>Creates a transport from a port and connects it; null if the connect failed.</summary>
        TransportInfo CreateAndConnectTransport(string localAddress, int localPort, TransportType protocol, IPEndPoint remoteEP, string domain);

        /// <summary>Creates and connects a transport with the end points of the info.</summary>
        TransportInfo CreateAndConnectTransport(TransportInfo transportInfo);

        /// <summary>Creates a transport from the local end point of the info and connects it to its remote one.</summary>
        bool CreateServerTransport(TransportInfo transportInfo);

        /// <summary>Connects an existing transport.</summary>
        bool ConnectTransport(TransportInfo transportInfo, string remoteAddress, int remotePort);

        /// <summary>Removes and closes a transport.</summary>
        bool RemoveTransport(TransportInfo transportInfo);

        /// <summary>Closes every transport and factory.</summary>
        void CloseTransports();

        /// <summary>Sends a request or response.</summary>
        void TransmitMessage(SIPMessage msg);

        /// <summary>Sets the rewriter of the SIP text of the messages.</summary>
        void SetSIPMessageManipulator(ISIPMessageManipulator manipulator);

        /// <summary>Sets the rewriter of the SDP bodies.</summary>
        void SetSDPMessageManipulator(ISDPMessageManipulator manipulator);
    }

    /// <summary>
    /// Keeps the transports of the transport layer by their key.
    /// </summary>
    public interface ISIPTransportContainer
    {
        /// <summary>Adds a transport; false if the key is taken.</summary>
        bool AddTransport(TransportInfo key, ITransport transport);

        /// <summary>Removes the transport of the key.</summary>
        bool RemoveTransport(TransportInfo key, out ITransport transport);

        /// <summary>The transport of the key, or null.</summary>
        ITransport GetTransport(TransportInfo key);

        /// <summary>A copy of the transports.</summary>
        ICollection<ITransport> GetAllTransports();

        /// <summary>Forgets every transport.</summary>
        void Clear();
    }

    /// <summary>
    /// Something whose emptiness can be checked.
    /// </summary>
    public interface IContainerChecker
    {
        /// <summary>True when it holds nothing.</summary>
        bool IsCleared();
    }

    /// <summary>
    /// Finds the transport of a key, also under the keys mapped onto it (a transport on the
    /// any-address 0.0.0.0 is reached through the key of the packets it received).
    /// </summary>
    public interface ISIPTransportSelector
    {
        /// <summary>The transport of the key (or of the key it is mapped to), or null.</summary>
        ITransport GetTransport(TransportInfo transportInfo);

        /// <summary>Maps a key onto another.</summary>
        void AddTransportInfoPair(TransportInfo transportInfo, TransportInfo mappedTransportInfo);
    }

    /// <summary>
    /// The selector over the transport container.
    /// </summary>
    public class SIPTransportSelector : ISIPTransportSelector
    {
        private readonly ISIPTransportContainer _transportContainer;
        private readonly ConcurrentDictionary<TransportInfo, TransportInfo> _pairs = new ConcurrentDictionary<TransportInfo, TransportInfo>();

        /// <summary>
        /// Creates the selector over the container.
        /// </summary>
        public SIPTransportSelector(ISIPTransportContainer transportContainer)
        {
            _transportContainer = transportContainer;
        }

        /// <summary>
        /// The transport of the key, else that of the key it is mapped to; null if neither.
        /// </summary>
        public ITransport GetTransport(TransportInfo transportInfo)
        {
            if (transportInfo == null)
            {
                return null;
            }
            ITransport transport = _transportContainer.GetTransport(transportInfo);
            if (transport == null && _pairs.TryGetValue(transportInfo, out TransportInfo mapped))
            {
                transport = _transportContainer.GetTransport(mapped);
            }
            return transport;
        }

        /// <summary>
        /// Maps a key onto another (replacing an earlier mapping of the key).
        /// </summary>
        public void AddTransportInfoPair(TransportInfo transportInfo, TransportInfo mappedTransportInfo)
        {
            if (!transportInfo.Equals(mappedTransportInfo))
            {
                _pairs[transportInfo] = mappedTransportInfo;
            }
        }
    }

    /// <summary>
    /// Removes the transport a line registered through (by line ID).
    /// </summary>
    public interface IServerTransportRemover
    {
        /// <summary>
        /// Forgets the register transport of the line.
        /// </summary>
        void RemoveRegisterTransportInfo(string lineID);
    }

    /// <summary>
    /// Rewrites the SIP text of outgoing and incoming messages; null means unchanged.
    /// </summary>
    public interface ISIPMessageManipulator
    {
        /// <summary>The new text of a received message, or null.</summary>
        string ModifyIncomingMessage(MessageModifierInfo incomingMessageInfo);

        /// <summary>The new text of a message to send, or null.</summary>
        string ModifyOutgoingMessage(MessageModifierInfo outgoingMessageInfo);

        /// <summary>Headers to add to a message to send (null or empty for none).</summary>
        IEnumerable<PreparedExtensionHeader> PrepareAdditionalHeaders(MessageModifierInfo outgoingMessageInfo);
    }

    /// <summary>
    /// Rewrites the SDP bodies of outgoing and incoming messages; null means unchanged.
    /// </summary>
    public interface ISDPMessageManipulator
    {
        /// <summary>The new body of a received message, or null.</summary>
        string ModifyIncomingMessage(MessageModifierInfo incomingMessageInfo);

        /// <summary>The new body of a message to send, or null.</summary>
        string ModifyOutgoingMessage(MessageModifierInfo outgoingMessageInfo);
    }
}
