using System;
using Ozeki.Network;
using System.Net;
using System.Text;
using System.Net.Sockets;
using Ozeki.Common;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Ozeki.VoIP
{
    public class SIPTransportLayer : ISIPTransportLayer, ISIPProtocolLayer
    {
        private ITransportFactoryContainer _transportFactoryContainer;
        private ISIPTransportContainer _transportContainer;
        private ISIPMessageValidator _messageValidator;
        private ListenPortContainer _listenPorts;
        private SIPDepacketizerContainer _depacketizerContainer;
        private SIPMessageSDPParser _sdpParser;
        private int _lastUsedPort;
        private ISIPParser _sipParser;
        private static readonly object _lockObj = new object();
        private ILog _logger;
        private ISIPTransportSelector _transportSelector;

        private ISDPMessageManipulator _sdpMessageManipulator;
        private ISIPMessageManipulator _messageManipulator;

        /// <summary>
        /// Defines the upper layer of the layer. Allows incoming transports to notify the Upper layer that they have a new sip message
        /// </summary>
        public ISIPProtocolLayer ItsUpperLayer { get; set; }
        public ISIPProtocolLayer ItsLowerLayer { get; set; }


        public void HandleMessage(SIPMessage msg)
        {
        }

        public TransportInfo CreateClientTransport(string localAddress, int localPort, TransportType protocol, IPEndPoint remoteEP)
        {
            lock (_lockObj)
            {
                #region Check already exist transport
                // Check whether a transport already exists for the same connection:
                TransportInfo transInfo = new TransportInfo(IPEndPointResolver.CreateIPEndPoint(localAddress, localPort, false), protocol, remoteEP, 0);
                // The lookup key uses only the requested local address and port, so when localPort
                // is 0 the key can differ from the port the transport actually bound, and an
                // existing transport may not be found.
                if (_transportContainer.GetTransport(transInfo) != null)
                    return transInfo;
                #endregion

                // Create a new transport for the local network interface and port to connect to the remote endpoint:
                ITransport newTransport;
                if (protocol == TransportType.Udp)
                {
                    newTransport = _transportFactoryContainer.CreateTransport(localAddress, localPort, protocol, TransportShareMode.Shared);
                }
                else
                {
                    newTransport = _transportFactoryContainer.CreateTransport(localAddress, localPort, protocol, TransportShareMode.Exclusive);
                }

                if (newTransport == null)
                {
                    // A null transport from the factory means either the protocol has no factory
                    // (the default value or Stcp) or the address/port could not be bound; the two
                    // cases get separate error codes 10009 and 10010.
                    if (protocol == default(TransportType) || protocol == TransportType.Stcp)
                    {
                        throw new VoIPException(10009, "Cannot create SIP transport: Not supported protocol (" + protocol.ToString() + ")", null);
                    }
                    else
                    {
                        throw new VoIPException(10010, string.Format("Cannot create SIP transport: Invalid local address {0} or all ports are busy.", localAddress), null);
                    }

                }


                #region Wire Up Transport Events
                // Both the direct PacketHandler and the PacketReceived event point at the same
                // handler; WireDownTransportEvents only detaches the event.
                newTransport.PacketHandler = Transport_PacketReceived;
                newTransport.PacketReceived += new EventHandler<GenericEventArgs<OzTuple<IPEndPoint, byte[]>>>(Transport_PacketReceived);
                newTransport.Closed += new EventHandler<EventArgs>(Transport_Closed);
                #endregion

                #region Add Transport To Containers
                IPEndPoint localEPCtrl = IPEndPointResolver.CreateIPEndPoint(newTransport.LocalAddress, newTransport.LocalPort, false);

                // Could not create an IPEndpoint because the local address either empty or not an IP or the local port is not valid
                if (localEPCtrl == null)
                    throw new VoIPException(
                            10011,
                            "Cannot create SIP transport: Invalid local address or port cannot be created.",
                            null);

                // The stored key uses the endpoint the transport actually bound, not the requested
                // one, so a 0 local port resolves here to the real port.
                TransportInfo info = new TransportInfo(localEPCtrl, protocol, remoteEP, 0);


                _transportContainer.AddTransport(info, newTransport);

                _depacketizerContainer.AddDepacketizer(info);
                #endregion
                // Log the successful creation of the transport:
                LogManager.LogWithCode(_logger, 30000, info);

                // Return the transport information:
                return info;
            }
        }

        public TransportInfo CreateAndConnectTransport(string localAddress, TransportType protocol, IPEndPoint remoteEP, string domain)
        {
            return CreateAndConnectTransport(localAddress, 0, protocol, remoteEP, domain);
        }
        public TransportInfo CreateAndConnectTransport(string localAddress, int localPort, TransportType protocol, IPEndPoint remoteEP, string domain)
        {
            #region Check already exist transport
            // Check whether a transport already exists for the same connection:
            TransportInfo result = CreateClientTransport(localAddress, localPort, protocol, remoteEP);

            // CreateClientTransport throws rather than returning null on failure, so this check
            // only covers a null from the existing-transport path.
            if (result == null) return null;
            #endregion

            // Connect to the remote endpoint:
            if (ConnectTransport(result, domain, remoteEP.Port))
            {
                return result; // Return the transport information if the connection is successful
            }

            // If connection fails, remove the transport:
            RemoveTransport(result, false);
            return null;
        }

        public bool CreateServerTransport(TransportInfo transportInfo)
        {
            try
            {
                IPEndPoint localEP = transportInfo.LocalEndPoint;
                TransportType protocol = transportInfo.Protocol;
                IPEndPoint remoteEP = transportInfo.RemoteEndPoint;

                // Create a new transport for the local network interface and port to connect to the remote endpoint:
                ITransport newTransport;
                if (transportInfo.Protocol == TransportType.Udp)
                {
                    newTransport = _transportFactoryContainer.CreateTransport(localEP.Address.ToString(), localEP.Port, protocol, TransportShareMode.Shared);
                }
                else
                {
                    newTransport = _transportFactoryContainer.CreateTransport(localEP.Address.ToString(), localEP.Port, protocol, TransportShareMode.Exclusive);
                }

                if (newTransport == null)
                {
                    return false;
                }

                // Connect to the remote endpoint
                bool isConnected = newTransport.Connect(remoteEP.Address.ToString(), remoteEP.Port);

                IPEndPoint localEPCtrl = IPEndPointResolver.CreateIPEndPoint(newTransport.LocalAddress, newTransport.LocalPort, false);

                // Could not create an IPEndpoint because the local address either empty or not an IP or the local port is not valid
                if (localEPCtrl == null)
                    throw new VoIPException(
                            10011,
                            "Cannot create SIP transport: Invalid local address or port cannot be created.",
                            null);

                if (isConnected)
                {
                    TransportInfo info = new TransportInfo(localEPCtrl, protocol, remoteEP, 0);

                    _transportContainer.AddTransport(info, newTransport);

                    _depacketizerContainer.AddDepacketizer(info);

                    // Wiring events
                    newTransport.PacketHandler = Transport_PacketReceived;
                    newTransport.PacketReceived += new EventHandler<GenericEventArgs<OzTuple<IPEndPoint, byte[]>>>(Transport_PacketReceived);
                    newTransport.Closed += new EventHandler<EventArgs>(Transport_Closed);
                }
                else
                {
                    // The unconnected transport is handed back to the factory; nothing was added
                    // to the containers for it.
                    _transportFactoryContainer.RemoveTransport(newTransport);
                }
                LogManager.LogWithCode(_logger, 30001, transportInfo);

                return isConnected;
            }
            catch
            {
                return false;
            }
        }


        public IPEndPoint ListenPort(string localAddress, TransportType transportType)
        {
            ITransportFactory factory = _transportFactoryContainer.TryGetFactory(localAddress, transportType, TransportShareMode.Shared);

            if (factory == null)
                return null;

            bool isSuccess = false; // Indicator whether the listen port was successful or not

            int minPort = factory.MinPort;
            int port = minPort;

            lock (_lockObj)
            {
                // Setting tryCounter to 0 together with the inner break ends both loops on the
                // first port that can be listened on.
                for (int tryCounter = 5; tryCounter > 0; tryCounter--) // [5, ..., 1] 
                {
                    // Each outer pass scans ports from minPort up to MaxPort - 1; the outer loop
                    // repeats the full scan up to five times. _lastUsedPort is advanced on every
                    // failed attempt and only appears in the error message.
                    for (port = minPort; port < factory.MaxPort; port++, _lastUsedPort++) // try to listen a port in range <minPort, MaxPort - 1>
                    {
                        isSuccess = ListenPort(localAddress, port, transportType);

                        if (isSuccess)
                        {
                            tryCounter = 0; // Exit code: the outer FOR cycle is over
                            break; // Exit code: the FOR cycle is over
                        }
                    }
                }
            }

            if (!isSuccess)
            {
                LogManager.LogWithCode(_logger, 30006, localAddress, transportType);
                throw new VoIPException(10005, "Can't get sip port " + _lastUsedPort.ToString() + " on network interface (" + factory.LocalAddress + ") !", null);
            }

            //Return the listening port on local address
            return new IPEndPoint(IPAddress.Parse(factory.LocalAddress), port);
        }

        public bool ListenPort(int port, TransportType transportType)
        {
            var localAddresses = _transportFactoryContainer.GetLocalAddresses();

            bool result = true;

            foreach (string adress in localAddresses)
            {
                // The result is true only if every local address could listen on the port; one
                // failure makes it false but the rest are still tried.
                result &= ListenPort(adress, port, transportType);
            }

            return result;
        }

        public bool ListenPort(string localAddress, int port, TransportType transportType)
        {
            ITransportFactory factory;

            // A port already recorded for this address and transport type returns false rather
            // than listening twice.
            if (_listenPorts.TryGetListenPorts(localAddress, transportType).Contains(port))
            {
                return false;
            }
            else
            {
                if (transportType == TransportType.Udp)
                {
                    factory = _transportFactoryContainer.TryGetFactory(localAddress, transportType, TransportShareMode.Shared);
                }
                else
                {
                    factory = _transportFactoryContainer.TryGetFactory(localAddress, transportType, TransportShareMode.Exclusive);
                }
                if (factory == null)
                {
                    return false;
                }
            }

            bool result = factory.ListenPort(port, ConnectionReceived);

            // The port is recorded only after the factory accepted the listener, so the container
            // mirrors real subscriptions.
            if (result)
                _listenPorts.TryAddPort(localAddress, port, transportType);

            return result;
        }

        #region Create and connect related operations

        public TransportInfo CreateAndConnectTransport(TransportInfo transportInfo)
        {
            return CreateAndConnectTransport(transportInfo.LocalEndPoint.Address.ToString(), transportInfo.LocalEndPoint.Port
                                            , transportInfo.Protocol, transportInfo.RemoteEndPoint, transportInfo.RemoteEndPoint.Address.ToString());
        }

        /// <summary>
        /// Despite the parameter name, CreateAndConnectTransport passes the domain string here as
        /// the address to connect to.
        /// </summary>
        public bool ConnectTransport(TransportInfo transportInfo, string remoteAddress, int remotePort)
        {
            ITransport transport = GetTransport(transportInfo);

            if (transport != null)
            {
                bool retVal = transport.Connect(remoteAddress, remotePort);
                LogManager.LogWithCode(_logger, 30002, retVal);
                return retVal;
            }

            return false;
        }
        #endregion

        /// <summary>
        /// Raised by a listening factory for each accepted connection; the new transport is
        /// registered and its events wired before TransportConnected is raised, so handlers can
        /// already look it up.
        /// </summary>
        public void ConnectionReceived(object sender, GenericEventArgs<ITransport> trans)
        {
            ITransport newTrans = trans.Item;

            LogManager.LogWithCode(_logger, 30005, newTrans.RemoteAddress, newTrans.RemotePort, newTrans.LocalAddress, newTrans.LocalPort, newTrans.Protocol);

            // The address family of the accepted socket decides how its address strings are parsed
            // into endpoints.
            bool isIPv6 = newTrans.AddressFamily == AddressFamily.InterNetworkV6;

            #region Could build IPEndpoints (parsed properly the LocalAddress, RemoteAddress and RemotePort properties of the TransportInfo Structure)
            IPEndPoint localEP = IPEndPointResolver.CreateIPEndPoint(newTrans.LocalAddress, newTrans.LocalPort, isIPv6);

            // Could not create an IPEndpoint because the local address either empty or not an IP or the local port is not valid
            if (localEP == null)
                throw new VoIPException(
                        10011,
                        "Cannot create SIP transport: Invalid local address or port cannot be created.",
                        null);

            IPEndPoint remoteEP = IPEndPointResolver.CreateIPEndPoint(newTrans.RemoteAddress, newTrans.RemotePort, isIPv6);

            // Could not create an IPEndpoint because the remote address either empty or not an IP or the remote port is not valid
            if (remoteEP == null)
                throw new VoIPException(
                        10012,
                        "Cannot create SIP transport: Invalid remote address.",
                        null);

            #endregion

            TransportInfo info = new TransportInfo(localEP, newTrans.Protocol, remoteEP, 0);

            _transportContainer.AddTransport(info, newTrans);

            _depacketizerContainer.AddDepacketizer(info);

            // Accepted transports get the PacketHandler delegate too, as client transports do (a
            // shared UDP factory hands it to the transports of new peers). A transport that already
            // got the handler that way is subscribed once only.
            newTrans.PacketHandler = Transport_PacketReceived;
            newTrans.PacketReceived -= Transport_PacketReceived;
            newTrans.PacketReceived += new EventHandler<GenericEventArgs<OzTuple<IPEndPoint, byte[]>>>(Transport_PacketReceived);
            newTrans.Closed += new EventHandler<EventArgs>(Transport_Closed);
            OnTransportConnected(info);
        }

        /// <summary>
        /// Occurs when a transport is created and there is an incoming connection request on the transport and the transport connected successfully.
        /// 
        /// This event does not mean that the connection request accepted, it is simulatatenously a connection request and the response for it.
        /// </summary>
        public event EventHandler<TransportInfo> TransportConnected;

        private void OnTransportConnected(TransportInfo transportInfo)
        {
            if (TransportConnected != null)
            {
                TransportConnected(this, transportInfo);
            }
        }

        #region Transport Selector

        private void createTransportSelector(DependencyContainer container)
        {
            _transportSelector = container.Resolve<ISIPTransportSelector>();
        }

        /// <summary>
        /// Gets the transport used by the given SIP message, based on its transport info.
        /// </summary>
        /// <param name="msg">SIP Message in which the transport info is searched for</param>
        /// <returns>Transport for the given SIP Message</returns>
        protected ITransport GetTransport(SIPMessage msg)
        {
            return GetTransport(msg.TransportInfo);
        }

        /// <summary>
        /// The selector is checked again inside the lock so lookups stay serialized with transport
        /// creation and removal.
        /// </summary>
        protected ITransport GetTransport(TransportInfo info)
        {
            if (_transportSelector == null)
            {
                return null;
            }

            lock (_lockObj)
            {
                if (_transportSelector == null)
                {
                    return null;
                }
                return _transportSelector.GetTransport(info);
            }
        }

        #endregion

        #region Intercepting Transport Events

        private void Transport_Closed(object sender, EventArgs e)
        {
            ITransport transport = sender as ITransport;

            // Endpoints are parsed as IPv4 here regardless of the transport's family.
            IPEndPoint localEP = IPEndPointResolver.CreateIPEndPoint(transport.LocalAddress, transport.LocalPort, false);
            IPEndPoint remoteEP = IPEndPointResolver.CreateIPEndPoint(transport.RemoteAddress, transport.RemotePort, false);

            // Listening transport closed
            if (remoteEP == null)
            {
                WireDownTransportEvents(transport);
                TransportClosedEventArgs transportClosedEventArgs = new TransportClosedEventArgs()
                {
                    AddressFamily = transport.AddressFamily,
                    LocalAddress = transport.LocalAddress,
                    LocalPort = transport.LocalPort,
                    RemoteAddress = transport.RemoteAddress,
                    RemotePort = transport.RemotePort,
                    Protocol = transport.Protocol
                };

                OnTransportClosed(transportClosedEventArgs);

                return;
            }

            TransportInfo transportInfo = new TransportInfo(localEP, transport.Protocol, remoteEP, 0);

            RemoveTransport(transportInfo);
        }


        public bool RemoveTransport(TransportInfo transportInfo)
        {
            return RemoveTransport(transportInfo, true);
        }

        /// <summary>
        /// fireEvent is false when the caller already knows the transport is gone, such as after a
        /// failed connect.
        /// </summary>
        private bool RemoveTransport(TransportInfo transportInfo, bool fireEvent)
        {
            ITransport transport;
            lock (_lockObj)
            {
                // If nothing is stored under this key the removal stops here, logs a failure and
                // raises no event.
                if (!_transportContainer.RemoveTransport(transportInfo, out transport))
                {
                    LogManager.LogWithCode(_logger, 30003, transportInfo, false);
                    return false;
                }

                WireDownTransportEvents(transport);

                _transportFactoryContainer.RemoveTransport(transport);

                // Removes the entry from the list of listened ports, in case this RemoveTransport has been called
                // after the remote connection was dropped. This behaviour is unwanted
                if (transportInfo.RemoteEndPoint == null)
                    _listenPorts.TryRemovePort(transport.LocalAddress, transport.LocalPort, transport.Protocol);

                _depacketizerContainer.RemoveDepacketizer(transportInfo);
                LogManager.LogWithCode(_logger, 30003, transportInfo, true);
            }
            // The event is raised outside the lock so handlers can call back into this layer
            // without deadlocking on _lockObj.
            if (fireEvent)
            {
                TransportClosedEventArgs transportClosedEventArgs = new TransportClosedEventArgs()
                {
                    LocalAddress = transport.LocalAddress,
                    LocalPort = transport.LocalPort,
                    RemoteAddress = transport.RemoteAddress,
                    RemotePort = transport.RemotePort,
                    Protocol = transport.Protocol
                };

                OnTransportClosed(transportClosedEventArgs);
            }

            return true;
        }

        private void WireDownTransportEvents(ITransport transport)
        {
            transport.PacketReceived -= Transport_PacketReceived;
            transport.Closed -= Transport_Closed;
        }

        /// <summary>
        /// Occurs when a transport is closed.
        /// </summary>
        public event EventHandler<TransportClosedEventArgs> TransportClosed;

        private void OnTransportClosed(TransportClosedEventArgs args)
        {
            if (TransportClosed != null)
            {
                TransportClosed(this, args);
            }
        }
        #endregion

        #region Unsubscribe related Operations
        /// <summary>
        /// method needed to be accessible from headless mode
        /// </summary>
        /// <param name="localAddress"></param>
        /// <param name="port"></param>
        /// <param name="transportType"></param>
        /// <returns></returns>
        public bool UnsubscribeListenPort(string localAddress, int port, TransportType transportType)
        {
            ITransportFactory factory;

            if (transportType == TransportType.Udp)
            {
                factory = _transportFactoryContainer.TryGetFactory(localAddress, transportType, TransportShareMode.Shared);
            }
            else
            {
                factory = _transportFactoryContainer.TryGetFactory(localAddress, transportType, TransportShareMode.Exclusive);
            }

            if (factory == null)
            {
                return false;
            }

            bool retVal = false;

            UnsubscribePortResult unsubscribeResult = factory.UnsubscribeListenPort(port, ConnectionReceived);

            // A factory that no longer holds the port still counts as success when the local
            // record could be removed, so the two views are brought back in line.
            if (unsubscribeResult == UnsubscribePortResult.Success)
            {
                _listenPorts.TryRemovePort(localAddress, port, transportType);
                retVal = true;
            }
            else if (unsubscribeResult == UnsubscribePortResult.NotContains)
            {
                if (_listenPorts.TryRemovePort(localAddress, port, transportType))
                {
                    retVal = true;
                }
            }

            return retVal;
        }

        /// <summary>
        /// method needed to be accessible from headless mode
        /// </summary>
        /// <returns></returns>
        public bool UnsubscribeListenPorts()
        {
            bool retVal = true;

            foreach (var kvp in _listenPorts.Collection)
            {
                TransportType transType = kvp.Key.TransportType;
                string localAddress = kvp.Key.LocalAddress;
                ITransportFactory currFactory;
                if (transType == TransportType.Udp)
                {
                    currFactory = _transportFactoryContainer.TryGetFactory(localAddress, transType, TransportShareMode.Shared);
                }
                else
                {
                    currFactory = _transportFactoryContainer.TryGetFactory(localAddress, transType, TransportShareMode.Exclusive);
                }

                if (currFactory == null)
                {
                    retVal = false;
                }
                else
                {
                    foreach (int listenPort in kvp.Value)
                    {
                        if (currFactory.UnsubscribeListenPort(listenPort, ConnectionReceived) == UnsubscribePortResult.Success)
                        {
                            // Success leaves retVal unchanged; any single failure makes the whole
                            // result false.
                            retVal &= true;
                        }
                        else
                        {
                            retVal = false;
                        }
                    }
                }
            }
            // All records are cleared even when some unsubscribes failed.
            _listenPorts.Collection.Clear();

            return retVal;
        }
        #endregion

        /// <summary>
        /// Closes the created sockets.
        /// </summary>
        public void CloseTransports()
        {
            // Listen ports are released first so no new connections arrive while the existing
            // transports are being closed.
            UnsubscribeListenPorts();
            var transports = _transportContainer.GetAllTransports();
            foreach (var transport in transports)
            {

                transport.PacketReceived -= Transport_PacketReceived;
                _transportFactoryContainer.RemoveTransport(transport);

            }
            var factories = _transportFactoryContainer.GetAll();
            foreach (var factory in factories)
            {
                factory.Close();
            }

            // The container is cleared after the factories are closed; depacketizers and listen
            // records are not touched here.
            _transportContainer.Clear();
            LogManager.LogWithCode(_logger, 30004);
        }

        /// <summary>
        /// A null manipulator is ignored, so the current one (by default the null manipulator set
        /// in the constructor) stays in place.
        /// </summary>
        public void SetSDPMessageManipulator(ISDPMessageManipulator manipulator)
        {
            if (manipulator == null)
                return;

            _sdpMessageManipulator = manipulator;

            LogManager.LogWithCode(_logger, 30014, manipulator.GetType().Name);
        }

        private SIPMessage ManipulateOutgoingSDPMessage(SIPMessage msg)
        {
            // Messages without a body are not passed to the SDP manipulator.
            if (string.IsNullOrEmpty(msg.Body))
                return msg;

            var info = new MessageModifierInfo(msg.Body, msg.TransportInfo);
            string result = _sdpMessageManipulator.ModifyOutgoingMessage(info);
            // A null result from the manipulator means no change; otherwise the body is replaced
            // even if equal, and a log entry is written only when it differs.
            if (result == null)
                return msg;

            if (result != msg.Body)
            {
                LogManager.LogWithCode(_logger, 30016, msg.Body, result);
            }

            msg.SetBody(result);
            return msg;
        }

        /// <summary>
        /// Manupulates the sdp part of incoming messages.
        /// </summary>
        /// <param name="message"></param>
        /// <param name="transportInfo"></param>
        private void manipulateIncomingSDPMessage(ref string message, TransportInfo transportInfo)
        {
            string raw = message;
            // The body is taken as the text after the first blank line; with RemoveEmptyEntries, a
            // message with no body yields one part and is left alone.
            string[] splitted = raw.Split(new string[] { "\r\n\r\n" }, StringSplitOptions.RemoveEmptyEntries);

            if (splitted.Length > 1 && !string.IsNullOrEmpty(splitted[1]))
            {
                MessageModifierInfo info = new MessageModifierInfo(splitted[1], transportInfo);

                string result = _sdpMessageManipulator.ModifyIncomingMessage(info);
                if (result != null)
                {
                    // Any text after a second blank line is dropped, since only the first two
                    // parts are rejoined. Content-Length follows the new body, or the parser would
                    // cut the body at the old length and read the rest as another message.
                    string head = Regex.Replace(splitted[0], @"^(Content-Length|l)[ \t]*:[ \t]*\d+",
                        m => m.Groups[1].Value + ": " + Encoding.UTF8.GetByteCount(result), RegexOptions.IgnoreCase | RegexOptions.Multiline);
                    message = head + "\r\n\r\n" + result;

                    LogManager.LogWithCode(_logger, 30017, raw, message);
                }
            }
        }

        private string SIPMessageToString(SIPMessage msg)
        {
            // The SDP body is rewritten before the SIP part so the SIP manipulator sees the final
            // body.
            SIPMessage sdpChangedMsg = ManipulateOutgoingSDPMessage(msg);
            return ManipulateOutgoingSIPMessage(sdpChangedMsg);
        }

        private string ManipulateIncomingMessage(string m, TransportInfo transportInfo)
        {
            string oldMessage = m;
            // SDP is rewritten before the SIP manipulator so it sees the modified body.
            manipulateIncomingSDPMessage(ref oldMessage, transportInfo);
            manipulateIncomingSIPMessage(ref oldMessage, transportInfo);
            return oldMessage;
        }

        public void SetSIPMessageManipulator(ISIPMessageManipulator manipulator)
        {
            if (manipulator == null)
                return;

            _messageManipulator = manipulator;

            LogManager.LogWithCode(_logger, 30013, manipulator.GetType().Name);
        }

        /// <summary>
        /// Manipulates the sip part of outgoing messages.
        /// </summary>
        /// <param name="msg"></param>
        /// <returns></returns>
        private string ManipulateOutgoingSIPMessage(SIPMessage msg)
        {
            string raw = msg.SIPStringPart();
            MessageModifierInfo info = new MessageModifierInfo(raw, msg.TransportInfo);

            IEnumerable<PreparedExtensionHeader> toAdd = _messageManipulator.PrepareAdditionalHeaders(info);

            // Extra headers go after all existing ones. The message is rebuilt so they are
            // serialised, while the original msg stays unchanged.
            if (toAdd != null && toAdd.Count() != 0)
            {
                List<Header> newHeaders = new List<Header>();
                foreach (var hdr in msg.Headers)
                {
                    newHeaders.Add(hdr);
                }
                foreach (var nhdr in toAdd)
                {
                    newHeaders.Add(nhdr.ExtensionHeader);
                }
                SIPMessage newMsg = null;
                // Anything that is not a Request is treated as a Response here.
                if (msg as Request != null)
                {
                    newMsg = new Request((msg as Request).RequestLine, newHeaders, msg.Body);
                }
                else
                {
                    newMsg = new Response((msg as Response).StatusLine, newHeaders, msg.Body);
                }

                raw = newMsg.SIPStringPart();
            }

            // The manipulator receives the text with any added headers; a null result keeps that
            // text unchanged.
            info = new MessageModifierInfo(raw, msg.TransportInfo);
            string result = _messageManipulator.ModifyOutgoingMessage(info);

            if (result == null)
            {
                result = raw;
            }
            else
            {
                LogManager.LogWithCode(_logger, 30015, raw, result);
            }

            return result;
        }

        private void manipulateIncomingSIPMessage(ref string message, TransportInfo transportInfo)
        {
            string raw = message;
            MessageModifierInfo info = new MessageModifierInfo(message, transportInfo);
            string result = _messageManipulator.ModifyIncomingMessage(info);
            if (result != null)
            {
                message = result;
                LogManager.LogWithCode(_logger, 30018, raw, message);
            }
        }

        /// <summary>
        /// The source endpoint comes from the packet itself, and TransportInfo uses it too: the
        /// transport's connected remote can differ from it (a host name resolved anew) or be unset.
        /// </summary>
        private void Transport_PacketReceived(object sender, GenericEventArgs<OzTuple<IPEndPoint, byte[]>> genericEventArgs)
        {
            ITransport transport = (ITransport)sender;

            bool isIPv6 = transport.AddressFamily == AddressFamily.InterNetworkV6;

            var remoteEP = genericEventArgs.Item.Item1;
            var localEP = IPEndPointResolver.CreateIPEndPoint(transport.LocalAddress, transport.LocalPort, isIPv6);

            TransportInfo transportInfo = new TransportInfo(localEP, transport.Protocol, remoteEP, 0);

            var packetBytes = genericEventArgs.Item.Item2;

            SIPPacketReceived(transport, remoteEP, transportInfo, packetBytes);
        }

        private void SIPPacketReceived(ITransport transport, IPEndPoint remoteEP, TransportInfo transportInfo, byte[] packetBytes)
        {
            string rawFrame = Encoding.UTF8.GetString(packetBytes);
            logReceivePacket(remoteEP, rawFrame);

            // Each transport key has its own depacketizer, so partial stream data is buffered per
            // connection.
            ISIPDepacketizer depacketizer = _depacketizerContainer.GetDepacketizer(transportInfo);

            IEnumerable<SIPFrame> frames = null;
            try
            {
                frames = depacketizer.ParseFrames(packetBytes);
            }
            catch
            {
                depacketizer.ResetBuffer();
                LogManager.LogWithCode(_logger, 30011, remoteEP.Address, remoteEP.Port, transport.Protocol, rawFrame);
                return;
            }

            if (!frames.Any())
            {
                return;
            }

            var msgFrames = frames.Where(f => f.Type == SIPFrame.FrameType.SipMessage);

            // Only SIP message frames are passed on; other frame types are dropped here.
            List<string> manipMessages = new List<string>(msgFrames.Count());

            foreach (var msgFrame in msgFrames)
            {
                string msg = msgFrame.Data;
                // Incoming text is manipulated before parsing, so manipulators see the raw
                // message.
                string manipMsg = ManipulateIncomingMessage(msg, transportInfo);
                manipMessages.Add(manipMsg);
            }


            List<SIPMessage> messages = new List<SIPMessage>();
            try
            {
                foreach (var msg in manipMessages)
                {
                    IEnumerable<SIPMessage> msgs = depacketizer.ParseSipMessages(msg);
                    if (!msgs.Any())
                    {
                        // A frame that yields no message is logged and skipped; the other frames
                        // are still delivered.
                        LogManager.LogWithCode(_logger, 30012, msg);
                        continue;
                    }
                    messages.AddRange(msgs);
                }
            }
            catch
            {
                LogManager.LogWithCode(_logger, 30011, remoteEP.Address, remoteEP.Port, transport.Protocol, rawFrame);
                return;
            }


            if (transport.LocalAddress == "0.0.0.0")
            {
                var newTransportInfo = new TransportInfo(new IPEndPoint(
                            IPAddress.Parse("0.0.0.0"),
                            transport.LocalPort),
                     transport.Protocol, transportInfo.RemoteEndPoint, 0);

                _transportSelector.AddTransportInfoPair(transportInfo, newTransportInfo);
                transportInfo = newTransportInfo;
            }

            foreach (var msg in messages)
            {
                // SDP is parsed before the message is validated and passed up.
                _sdpParser.ParseSDP(msg);
                SIPMessageReceived(msg, transportInfo);
            }
        }

        private void logReceivePacket(IPEndPoint remoteEP, string message)
        {
            OzLogSource source;

            // Packet logging happens only when a log source exists for this exact "address:port"
            // identifier.
            string identifier = remoteEP.Address?.ToString() + ":" + remoteEP.Port.ToString();

            bool exist = OzLogSource.Exists(identifier, out source);

            if (!exist)
                return;

            OzLogger.Log(source, LogLevel.Verbose, "--->", message, false, false);
        }

        private void SIPMessageReceived(SIPMessage msg, TransportInfo transportInfo)
        {
            try
            {
                if (!_messageValidator.IsValid(msg))
                {
                    LogManager.LogWithCode(_logger, 30011, transportInfo.RemoteEndPoint.Address, transportInfo.RemoteEndPoint.Port, transportInfo.Protocol, msg.SIPStringPart());
                    return;
                }

                LogManager.LogWithCode(_logger, 30010,
                   transportInfo.RemoteEndPoint.Address,
                   transportInfo.RemoteEndPoint.Port,
                   transportInfo.Protocol,
                   msg.SIPStringPart()
               );

                _logger.Log(LogLevel.Debug, 30009, msg.SIPStringPart());

                // If the message is a Request message:
                if (msg is Request)
                {
                    Via via = msg.GetFirstVia();
                    string sentByHost = via.SentBy.Item1;
                    string remoteAddress = transportInfo.RemoteEndPoint.Address.ToString();
                    IPAddress sentByAddress;

                    // Mark the topmost Via with the address the request actually came from:
                    if (!IPAddress.TryParse(sentByHost, out sentByAddress) || sentByHost != remoteAddress)
                    {
                        via.AddFirstViaParam(new ViaParams("received", remoteAddress));
                    }

                    // An empty rport asks for the source port (RFC 3581), which the response is
                    // sent back to.
                    ViaParams rport = via.FirstViaParam.GetExtensionParam("rport");
                    if (rport != null && string.IsNullOrEmpty(rport.Value))
                    {
                        via.AddFirstViaParam(new ViaParams(rport.Name, transportInfo.RemoteEndPoint.Port.ToString()));
                    }
                }
                // TransportInfo is set after the Via check so upper layers and responses use the
                // key the packet arrived on.
                msg.TransportInfo = transportInfo;
                // Pass the received SIP Message to the upper layer:
                ItsUpperLayer.HandleMessage(msg);
            }
            catch (Exception e)
            {
                LogManager.LogWithCode(_logger, 30019, transportInfo.RemoteEndPoint, e, msg.SIPStringPart());
            }
        }

        #region Transmit message

        public void TransmitMessage(SIPMessage msg)
        {
            // Handle the message based on its type (Request or Response):
            if (msg is Request)
            {
                Request req = msg as Request;
                SendRequest(req);
            }
            else if (msg is Response)
            {
                Response resp = msg as Response;
                SendResponse(resp);
            }
        }

        /// <summary>
        /// This method sends out a request that can fail.
        /// </summary>
        /// <param name="msg"></param>
        private void SendRequest(Request msg)
        {
            // Computes the destination for the request message:
            AddrSpec addr = ComputeRequestDestination(msg);

            // Get the transport type of the address:
            TransportType transType = addr.GetTransportType();

            // If the destination requires a reliable transport that equals the one already used, the existing transport is used
            if (TransportTypeEx.IsReliable(transType) && msg.TransportInfo.Protocol == transType)
            {
                SendMessageOnExistingTransport(msg);
            }
            else
            {
                bool isIPv6 = msg.TransportInfo.LocalEndPoint.AddressFamily == AddressFamily.InterNetworkV6;
                OzTuple<string, int> hostPort = addr.GetAddressPort(transType);

                IPEndPoint remoteEndPoint = IPEndPointResolver.CreateIPEndPoint(hostPort.Item1, hostPort.Item2, transType, isIPv6);

                // if the transport type and the remote endpoint equal to the ones already used, the existing transport is used
                if (msg.TransportInfo.Protocol == transType && msg.TransportInfo.RemoteEndPoint.Equals(remoteEndPoint))
                {
                    SendMessageOnExistingTransport(msg);
                }
                else
                {
                    // Ok, a totally new transport is needed to send the message, because the
                    // protocol or the destination differs from the used transport. It is created
                    // (and connected) through this layer, so it has a real local port, sits in the
                    // containers and receives the answers.
                    string localAddress = NetworkAddressHelper.GetLocalAddress(remoteEndPoint.Address.ToString());
                    TransportInfo localEP = CreateAndConnectTransport(localAddress, transType, remoteEndPoint, remoteEndPoint.Address.ToString());
                    if (localEP == null)
                    {
                        return;
                    }
                    msg.TransportInfo = localEP;

                    string remoteAddress = remoteEndPoint.Address.ToString();
                    SendMessageToRemote(msg, remoteAddress, remoteEndPoint.Port);
                }
            }
        }


        /// <summary>
        /// A Route header with entries takes precedence over the Request-URI; only its first entry
        /// is used.
        /// </summary>
        private AddrSpec ComputeRequestDestination(Request msg)
        {
            Route route = msg.GetHeader<Route>();
            if (route != null && route.RouteParam.Any())
            {
                return route.RouteParam.First().NameAddress.AddrSpec;
            }

            // Else, the destination is the one pointed by the requestURI
            return msg.RequestLine.Uri;
        }

        /// <summary>
        /// Try to send the message via a TransportInfo already added to this Transport Container
        /// </summary>
        /// <param name="msg"></param>
        /// <returns>true if message is sent, False otherwise.</returns>
        private bool SendMessageOnExistingTransport(SIPMessage msg)
        {
            string raw = SIPMessageToString(msg);
            Ozeki.Network.IPacket packet = CreatePacket(raw);
            TransportInfo info = msg.TransportInfo;

            // A missing transport is reported through TransportClosed with the message attached,
            // so listeners can tell which send failed.
            ITransport transport = GetTransport(msg);
            if (transport == null)
            {
                TransportClosedEventArgs args = new TransportClosedEventArgs()
                {
                    AddressFamily = info.LocalEndPoint.AddressFamily,
                    LocalAddress = info.LocalEndPoint.Address.ToString(),
                    LocalPort = info.LocalEndPoint.Port,
                    Protocol = info.Protocol,
                    RemoteAddress = info.RemoteEndPoint.Address.ToString(),
                    RemotePort = info.RemoteEndPoint.Port
                }; args.SIPMessage = msg;
                OnTransportClosed(args);
                return false;
            }

            SendPacket(transport, packet, raw);
            return true;
        }

        private void SendMessageToRemote(SIPMessage msg, string remoteAddress, int remotePort)
        {
            string raw = SIPMessageToString(msg);
            logSendPacket(remoteAddress, remotePort, raw);
            Ozeki.Network.IPacket packet = CreatePacket(raw);

            // An existing transport is sent to the explicit address, so a shared UDP socket can
            // reach any remote.
            ITransport transport = GetTransport(msg);
            if (transport != null)
            {
                SendPacket(transport, packet, raw, remoteAddress, remotePort);
                return;
            }

            TransportType transportType = msg.TransportInfo.Protocol;
            IPEndPoint transportLocalIP = msg.TransportInfo.LocalEndPoint;
            // With no transport under this key, one is created and connected through this layer,
            // so it sits in the containers (and is removed again when the connect fails); the
            // message keeps it for its retransmissions.
            IPEndPoint remoteEP = IPEndPointResolver.CreateIPEndPoint(remoteAddress, remotePort, transportLocalIP.AddressFamily == AddressFamily.InterNetworkV6);
            TransportInfo info = remoteEP == null ? null : CreateAndConnectTransport(transportLocalIP.Address.ToString(), transportType, remoteEP, remoteAddress);
            transport = info == null ? null : GetTransport(info);

            if (transport == null)
            {
                return;
            }

            msg.TransportInfo = info;
            SendPacket(transport, packet, raw);
        }

        private void logSendPacket(string remoteAddress, int remotePort, string message)
        {
            OzLogSource source;

            string identifier = remoteAddress + ":" + remotePort.ToString();

            bool exist = OzLogSource.Exists(identifier, out source);

            if (!exist) return;

            OzLogger.Log(source, LogLevel.Verbose, "<---", message, false, false);
        }

        private Ozeki.Network.IPacket CreatePacket(string message)
        {
            return new StringPacket(message);
        }

        private void SendPacket(ITransport transport, Ozeki.Network.IPacket packet, string message, string remoteAddress, int remotePort)
        {
            LogManager.LogWithCode(_logger, 30008,
                transport.RemoteAddress, transport.RemotePort,
                transport.Protocol, message);
            _logger.Log(LogLevel.Debug, 30007, message);

            bool isIPv6 = transport.AddressFamily == AddressFamily.InterNetworkV6;

            IPEndPoint remoteEP = IPEndPointResolver.CreateIPEndPoint(remoteAddress, remotePort, isIPv6);

            // An address that cannot be parsed as an IP endpoint is logged and the packet is not
            // sent.
            if (remoteEP == null)
            {
                LogManager.LogWithCode(_logger, 30518,
                    transport.RemoteAddress, transport.RemotePort,
                    transport.Protocol, message);
                return;
            }

            transport.Send(packet, remoteEP);
        }

        private void SendPacket(ITransport transport, Ozeki.Network.IPacket packet, string message)
        {
            LogManager.LogWithCode(_logger, 30008,
                transport.RemoteAddress, transport.RemotePort,
                transport.Protocol, message);
            _logger.Log(LogLevel.Debug, 30007, message);
            // A null endpoint relies on the transport's connected remote.
            transport.Send(packet, null);
        }

        /// <summary>
        /// Sends a response message to the destination specified in the topmost Via header.
        /// Especially in the following cases
        ///     1) The transport protocol (TLS or TCP) was specified in topmost Via header, in this case the response must be sent using the same type of transport.
        ///     2) protocol (udp or tcp) was specified in a rport field in the topmost Via header in a request that was sent from that tranport.
        /// </summary>
        /// <param name="resp"></param>
        private void SendResponse(Response resp)
        {
            Via via = resp.GetFirstVia();

            // If the protocol used by the message creator to reach me is reliable, then the response should be sent through the same channel (Using the same Socket).
            if (TransportTypeEx.IsReliable(via.FirstViaParam.SendProtocol.Transport.Value))
            {
                SendResponseReliable(resp, via);
                return;
            }

            // If maddr was present in the Via header, the response is dispatched to maddr to the port indicated in sent-by (or the default port for that transport, if no port is specified)
            ViaParams maddrParam = via.FirstViaParam.GetParam(ViaParamsType.MAddr);
            if (maddrParam != null)
            {
                SendResponseMaddr(resp, via, maddrParam);
                return;
            }

            // The topmost via is a non-reliable protocol possible with multicast
            ViaParams rportParam = via.FirstViaParam.GetExtensionParam("rport");
            ViaParams receivedParam = via.FirstViaParam.GetParam(ViaParamsType.Received);

            // In the case of Unreliable Protocol with rport parameter, the request will
            // be sent to the host specified by received param and the port indicated in the rport param
            if (rportParam != null && receivedParam != null)
            {
                SendResponseRPort(resp, receivedParam, rportParam);
                return;
            }

            SendResponseUnreliableUnicast(resp, via);
        }

        private void SendResponseReliable(Response resp, Via firstVia)
        {
            bool sent = SendMessageOnExistingTransport(resp);
            // If there is not such a transport, the transport must be created to the received param:
            if (!sent)
            {
                ViaParams received = firstVia.FirstViaParam.GetParam(ViaParamsType.Received);
                if (received == null)
                {
                    return;
                }

                string remoteAddress = received.Value;

                // set port
                int port = firstVia.SentBy.Item2 ??
                          (firstVia.FirstViaParam.SendProtocol.Transport.Value == TransportType.Tls ? 5061 : 5060);

                SendMessageToRemote(resp, remoteAddress, port);
            }
        }

        private void SendResponseMaddr(Response resp, Via firstVia, ViaParams maddrParam)
        {
            string remoteAddress = maddrParam.Value;

            //default port
            int port = firstVia.SentBy.Item2 ?? 5060;

            // ttl parameter of the topmost via
            ViaParams ttlParam = firstVia.FirstViaParam.GetParam(ViaParamsType.Ttl);
            int ttl;
            // The TTL is parsed and defaults to 1, but the send below does not use it.
            if ((ttlParam == null) || !(int.TryParse(ttlParam.Value, out ttl)))
            {
                ttl = 1;// Default value for TTL parameter is 1
            }

            //send message
            SendMessageToRemote(resp, remoteAddress, port);
        }

        private void SendResponseRPort(Response resp, ViaParams received, ViaParams rport)
        {
            // rport is set to the port of the original request by the next upstream server that receives the response
            int rr_port;
            // The receiving side fills rport with the source port of the request.
            int.TryParse(rport.Value, out rr_port);
            SendMessageToRemote(resp, received.Value, rr_port);
        }

        private void SendResponseUnreliableUnicast(Response resp, Via firstVia)
        {
            //default remote address is where the request came from
            string remoteAddress = resp.TransportInfo.RemoteEndPoint.Address.ToString();

            // If the received param present in the topmost via, means the request was NAT'ed, so the response
            // must be sent to the interface from which the request was sent (proper address translation)
            ViaParams received = firstVia.FirstViaParam.GetParam(ViaParamsType.Received);
            if (received != null)
            {
                remoteAddress = received.Value;
            }

            // If the sent-by param is filled in the topmost via, the response must be sent to the received parameter but explicitly
            // to the sent-ent-by port parameter, not the default '5060'.
            int port = firstVia.SentBy.Item2 ?? 5060;

            SendMessageToRemote(resp, remoteAddress, port);
        }
        #endregion

        /// <summary>
        /// Creates the transport layer and resolves its dependencies.
        /// </summary>
        /// <param name="container">DependencyContainer instance</param>
        public SIPTransportLayer(DependencyContainer container)
        {
            // Null manipulators are set first so the send and receive paths never have to check
            // for null.
            _messageManipulator = new NullSIPMessageManipulator();
            _sdpMessageManipulator = new NullSDPMessageManipulator();
            _sipParser = container.Resolve<ISIPParser>();
            _sdpParser = container.Resolve<SIPMessageSDPParser>();
            _transportFactoryContainer = container.Resolve<ITransportFactoryContainer>();
            _listenPorts = container.Resolve<ListenPortContainer>();
            _depacketizerContainer = container.Resolve<SIPDepacketizerContainer>();
            _messageValidator = container.Resolve<ISIPMessageValidator>();
            _transportContainer = container.Resolve<ISIPTransportContainer>();


            // The selector must be resolved in the constructor: GetTransport returns null, and
            // every send fails, while it is unset.
            createTransportSelector(container);
            _logger = LogManager.GetLogger("SIP.TransportLayer");
        }

    }
}
