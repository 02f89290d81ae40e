using Ozeki.Common;
using System;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using System.Linq;

namespace Ozeki.Network
{
  /// <summary>
  /// Owns every UDP socket it creates, keyed by local port, and hands out one UDPProxyTransport per
  /// remote and local end point pair sharing that socket.
  /// </summary>
  public class UDPProxyTransportFactory : BaseTransportFactory
  {
    /// <summary>
    /// Passed as the send and receive buffer size for each socket the factory creates.
    /// </summary>
    private const int MAX_BUFFER_SIZE = 4194304; // 4MB

    #region Members  
    // transports created by this factory
    private ConcurrentDictionaryEx<(IPEndPoint, IPEndPoint), UDPProxyTransport> _proxyTransports;
    // sockets created by this factory
    private ConcurrentDictionaryEx<int, Socket> _socketPool;
    // listening sockets
    private ConcurrentDictionaryEx<Socket, Token> _tokens;
    private SocketEventArgsPool _pool;
    private IPEndPoint _localIPEndPoint;

    private ILog _logger;

    private IEnumerable<int> reservedPorts;
    #endregion

    /// <summary>
    /// Factory constructor with localAddress still UDP.
    /// </summary>
    /// <param name="localAddress">IP address of local network interface card.</param>
    /// <param name="portRangeMinimum">Minimum port number for UDP port range</param>
    /// <param name="portRangeMaximum">Maximum port number for UDP port range</param>
    public UDPProxyTransportFactory(string localAddress, int portRangeMinimum, int portRangeMaximum)
       : base(localAddress, portRangeMinimum, portRangeMaximum)
    {
      // Shared pool of receive event args, one per listening socket, each with an 8192 byte
      // buffer.
      _pool = new SocketEventArgsPool(
        ReceiveCompleted,
        8192,
        100,
        100);

      // Port 0 here leaves the port choice open; this end point is only passed to the pool when
      // receive args are created.
      _localIPEndPoint = IPEndPointResolver.CreateIPEndPoint(localAddress, 0, false);
      _tokens = new ConcurrentDictionaryEx<Socket, Token>();
      _proxyTransports = new ConcurrentDictionaryEx<(IPEndPoint, IPEndPoint), UDPProxyTransport>();
      _socketPool = new ConcurrentDictionaryEx<int, Socket>();
      // Nothing in this class adds to this list, so ReservedPorts stays empty.
      reservedPorts = new List<int>();
      _logger = LogManager.GetLogger("Network.UDP.TransportFactory");

      LogManager.LogWithCode(_logger, 10100, localAddress);
    }

    public override IEnumerable<int> ReservedPorts
    {
      get
      {
        return reservedPorts;
      }
    }

    public override TransportType TransportType
    {
      get
      {
        return TransportType.Udp;
      }
    }

    /// <summary>
    /// Creates an unused transport with an arbitrary number. If such number cannot be determined the method will return null.
    /// </summary>
    /// <param name="evenPort">Indicates whether the port returned is an even or an odd number.</param>
    /// <returns>An unused transport with an arbitrary number. If such number cannot be determined the method will return null.</returns>
    public override ITransport CreateTransport(bool evenPort)
    {
      // try to find such port
      int limit = (this.MaxPort - this.MinPort) * 2;
      // The limit of twice the range width gives NextPort room to skip taken ports; for a range of
      // 10000 to 10100 it allows up to 199 tries.
      ITransport transport = null;
      int portTry = 0;
      // With MinPort equal to MaxPort the limit is 0 and no attempt is made, so null is returned.
      while (0 < --limit)
      {
        portTry = NextPort(evenPort, 0);
        transport = CreateTransport(portTry);

        if (transport != null)
        {
          break;
        }
      }

      if (transport == null)
      {
        LogManager.LogWithCode(_logger, 10108, portTry);
      }
      return transport;
    }

    /// <summary>
    /// Creates transport on a given port.
    /// </summary>
    /// <param name="localPort">Given port.</param>
    /// <returns>Transport on the given port if that port is not used already or null if the port is already taken.</returns>
    public override ITransport CreateTransport(int localPort)
    {
      Socket socket;
      // Port sharing is requested, so an existing socket on the port is reused instead of failing.
      bool socketAdded = this.CreateSocket(localPort, true, out socket);

      if (socket == null)
      {
        return null;
      }

      // A transport is created for reused sockets too; it bumps the socket's transport count.
      var transport = this.CreateTransport(socket);

      // Receiving is only started for a newly added socket, because a reused one already has a
      // receive loop.
      if (socketAdded)
      {
        this.ListenSocket(socket, localPort);
      }
      return transport;
    }

    /// <summary>
    /// Starts listening on the given port with the given callback. Creates UDP transport if the given port is not free.
    /// </summary>
    /// <param name="port">Port to listen on.</param>
    /// <param name="callback">Used to notify the caller, when the transport is set up.</param>
    /// <returns>True if the method was successful, false if the port is already taken and not shared or the factory cannot listen on the port.</returns>
    public override bool ListenPort(int port, EventHandler<GenericEventArgs<ITransport>> callback)
    {
      Socket socket;
      bool socketAdded = this.CreateSocket(port, true, out socket);

      if (socket == null)
      {
        LogManager.LogWithCode(_logger, 10102, port, "Cannot create socket");
        return false;
      }

      Token token;
      // Only one listen callback per socket; a second caller is refused until the first
      // unsubscribes.
      if (_tokens.TryGetValue(socket, out token))
      {
        lock (token)
        {
          if (token.Callback != null)
          {
            return false;
          }
          token.Callback = callback;
        }
      }

      // A reused socket gets the callback but returns false, since no new receive loop is started
      // for it.
      if (socketAdded)
      {
        return ListenSocket(socket, port);
      }

      LogManager.LogWithCode(_logger, 10102, port, "Socket add");
      return false;
    }

    /// <summary>
    /// Unsubscribes listen port.
    /// </summary>
    /// <param name="port">Port number.</param>
    /// <param name="callback">Listen port callback.</param>
    public override UnsubscribePortResult UnsubscribeListenPort(int port, EventHandler<GenericEventArgs<ITransport>> callback)
    {
      try
      {
        Socket socket;
        if (_socketPool.TryGetValue(port, out socket))
        {

          // A null entry means socket creation failed earlier, so there is nothing to release.
          if (socket == null)
          {
            return UnsubscribePortResult.Success;
          }

          // The socket is closed only if no transport uses it and no callback is set; otherwise
          // the callback is cleared below and closing is tried again.
          if (RemoveSocket(socket))
          {
            LogManager.LogWithCode(_logger, 10103, port);
            return UnsubscribePortResult.Success;
          }

          Token token;
          if (_tokens.TryGetValue(socket, out token))
          {
            lock (token)
            {
              // Only the callback that subscribed may clear it.
              if (token.Callback != callback)
              {
                return UnsubscribePortResult.NotSuccess;
              }
              token.Callback = null;
              RemoveSocket(socket);
              LogManager.LogWithCode(_logger, 10103, port);
              return UnsubscribePortResult.Success;
            }
          }

        }
        else
        {
          LogManager.LogWithCode(_logger, 10104, port);
          return UnsubscribePortResult.NotContains;
        }
      }
      catch (Exception ex)
      {
        LogManager.LogWithCode(_logger, 10112, ex.Message);
        return UnsubscribePortResult.Error;
      }
      return UnsubscribePortResult.NotSuccess;
    }

    /// <summary>
    /// Removes an UDPProxyTransport from the BaseTransportFactory and closes the socket if there is no transport left.
    /// </summary>
    /// <param name="transport">UDPProxyTransport to be removed</param>
    public override void Remove(ITransport transport)
    {
      UDPProxyTransport udpProxyTransport = transport as UDPProxyTransport;

      if (udpProxyTransport == null)
      {
        return;
      }

      RemoveTransport(udpProxyTransport);
    }

    /// <summary>
    /// Closes all sockets.
    /// </summary>
    public override void Close()
    {
      foreach (var pair in _tokens)
      {
        try
        {
          pair.Value.Socket.Close();
        }
        catch (Exception)
        {
        }
      }
    }

    #region private / protected methods

    /// <summary>
    /// Callback method for socket's ReceiveFromAsync method
    /// </summary>
    /// <param name="sender">The socket that completed the receive operation.</param>
    /// <param name="e">A SocketAsyncEventArgs object that contains information about the first succeeding operation completed on the UDP socket.</param>
    private void ReceiveCompleted(object sender, SocketAsyncEventArgs e)
    {
      // Any sender that is not a Socket is ignored and receiving on it stops.
      var senderSocket = sender as Socket;
      if (senderSocket == null)
      {
        return;
      }

      // process initial data
      if (!ProcessReceive(sender, e))
      {
        return;
      }

      // try to continue, until there is nothing more to read
      this.StartReceiveLoop(senderSocket, e);
    }

    /// <summary>
    /// Keeps one receive pending per socket, handling synchronous completions inline so the
    /// callback does not recurse on every datagram.
    /// </summary>
    private void StartReceiveLoop(Socket socket, SocketAsyncEventArgs args)
    {
      do
      {
        // call ReceiveFromAsync
        bool willRaiseEvent;
        try
        {
          willRaiseEvent = socket.ReceiveFromAsync(args);
        }
        catch (Exception e)
        {
          LogManager.LogWithCode(_logger, 10111, e.Message);
          return;
        }

        // if the operation is pending, the completion callback continues the loop
        if (willRaiseEvent)
        {
          return;
        }
        // the operation completed synchronously, so the
        // ReceiveCompleted callback is NOT called; the data is processed here
        // and the next ReceiveFromAsync call is made in this loop

      } while (this.ProcessReceive(socket, args));
    }

    /// <summary>
    /// Process completed receive operation. Copies the received data
    /// and passes it to the transport of the remote end point.
    /// </summary>
    /// <param name="sender">The sender of the event.</param>
    /// <param name="e">The SocketAsyncEventArgs object that contains udp specific information about the finished receive operation.</param>
    /// <returns>False if an exception was thrown or receiving should not continue.</returns>
    private bool ProcessReceive(object sender, SocketAsyncEventArgs e)
    {
      try
      {
        Token token = e.UserToken as Token;
        if (token == null)
        {
          // A null token means the args were removed with the socket, which ends the loop.
          return false;
        }

        IPEndPoint remoteEndPoint = e.RemoteEndPoint as IPEndPoint;

        if (token.Socket == null)
        {
          return false;
        }
        IPEndPoint localIPEndPoint = token.Socket.LocalEndPoint as IPEndPoint;

        UDPProxyTransport transport = null;
        // Transports are keyed by the remote and local end point pair, so the first datagram from
        // a new remote creates its transport.
        if (!_proxyTransports.TryGetValue(GetProxyTransportKey(remoteEndPoint, localIPEndPoint), out transport))
        {
          LogManager.LogWithCode(_logger, 10110, LocalAddress, remoteEndPoint.Address, remoteEndPoint.Port);

          UDPProxyTransport newTransport = new UDPProxyTransport(localIPEndPoint, remoteEndPoint, token.Socket);
          newTransport.ConnectionChanged += this.ProxyTransport_ConnectionChanged;

          if (newTransport.Connect(remoteEndPoint.Address.ToString(), remoteEndPoint.Port))
          {
            // A new transport takes the packet handler of the first existing transport so incoming
            // data reaches the same consumer.
            if (_proxyTransports.Count > 0)
            {
              if (_proxyTransports.First().Value.PacketHandler != null)
              {
                newTransport.PacketReceived += _proxyTransports.First().Value.PacketHandler;
              }
            }

            // The count must rise before the entry is added, or a concurrent RemoveToken could
            // close the socket under the new transport.
            token.IncrementTransportsNumber();
            _proxyTransports.TryAdd(GetProxyTransportKey(remoteEndPoint, newTransport.LocalEndPoint), newTransport);

            // raise only if no exception comes out of the connect method
            // and proxy transport has not been closed in the connect operation
            EventHandler<GenericEventArgs<ITransport>> listenCallback = token.Callback;
            if (listenCallback != null)
            {
              listenCallback(this, new GenericEventArgs<ITransport>(newTransport));
            }

            transport = newTransport;
          }
          else
          {
            newTransport.ConnectionChanged -= this.ProxyTransport_ConnectionChanged;
            newTransport.Close();
          }
        }

        // Data stays null on an error or a zero length datagram; the transport still gets the call
        // with the remote end point.
        byte[] data = null;
        if (e.BytesTransferred > 0 && e.SocketError == SocketError.Success)
        {
          data = new byte[e.BytesTransferred];
          // Copied out because the args buffer is reused by the next receive.
          Array.Copy(e.Buffer, e.Offset, data, 0, e.BytesTransferred);
        }

        // When every transport on this socket is gone, receiving stops even though data arrived.
        if (token.TransportsNumber <= 0)
        {
          return false;
        }

        if (transport != null)
        {
          transport.OnDataReceived(e.RemoteEndPoint, data);
        }

        return true;
      }
      catch (Exception ex)
      {
        LogManager.LogWithCode(_logger, 10111, ex.Message);
        return false;
      }
    }

    /// <summary>
    /// Remote ip address and name were changed in transport,
    /// sync collections.
    /// </summary>
    /// <param name="sender">sender of the event</param>
    /// <param name="e">event arguments of the event</param>
    private void ProxyTransport_ConnectionChanged(object sender, GenericEventArgs<ConnectionInformation> e)
    {
      UDPProxyTransport transport = (UDPProxyTransport)sender;

      // An unchanged end point needs no re-keying.
      if (e.Item.NewEndPoint.Equals(e.Item.OldEndPoint))
      {
        return;
      }

      if (_proxyTransports.ContainsKey(GetProxyTransportKey(e.Item.NewEndPoint, transport.LocalEndPoint)))
      {
        // Refuses the change when another transport already holds that remote and local pair,
        // keeping one transport per pair.
        e.Item.Result = false;
        return;
      }

      if (e.Item.OldEndPoint != null)
      {
        // The old key is removed before the new one is added so the transport is never listed
        // under two remotes.
        _proxyTransports.TryRemove(GetProxyTransportKey(e.Item.OldEndPoint, transport.LocalEndPoint));
        _proxyTransports.TryAdd(GetProxyTransportKey(e.Item.NewEndPoint, transport.LocalEndPoint), transport);
      }
      else
      {
        _proxyTransports.TryAdd(GetProxyTransportKey(e.Item.NewEndPoint, transport.LocalEndPoint), transport);
      }
    }

    /// <summary>
    /// Creates new socket and adds it to factory.
    /// </summary>
    /// <param name="localPort">The local port of the socket.</param>
    /// <param name="portSharingEnabled">Indicates whether socket may overwrite an exisiting one (true) or not (false) at the same port.</param>
    /// <param name="socket">Gets the added or found socket, null if creation is failed.</param>
    /// <returns>True if a new socket was added, otherwise false. A new socket cannot added if there is one at the port already and portSharingEnabled is true.</returns>    
    protected bool CreateSocket(int localPort, bool portSharingEnabled, out Socket socket)
    {
      bool socketAdded = false;

      Socket currentSocket;
      // Only without port sharing does an existing live socket block creation.
      if (!portSharingEnabled && _socketPool.TryGetValue(localPort, out currentSocket))
      {
        if (currentSocket != null)
        {
          socket = null;
          return false;
        }
      }

      // A failed create still stores null under the port, which later calls treat as a free slot
      // to retry.
      socket = _socketPool.AddOrUpdate(localPort,
        (port) =>
        {
          Socket newSocket = SocketFactory.CreateSocket(TransportType.Udp, LocalAddress, localPort, MAX_BUFFER_SIZE, _logger);

          if (newSocket != null)
          {
            socketAdded = true;
          }

          // The token is created inside the factory delegate so a socket never appears in the pool
          // without its receive args.
          CreateToken(newSocket);
          return newSocket;
        },
        (port, socket1) =>
        {
          if (socket1 == null)
          {
            Socket newSocket = SocketFactory.CreateSocket(TransportType.Udp, LocalAddress, localPort, MAX_BUFFER_SIZE, _logger);

            if (newSocket != null)
            {
              socketAdded = true;
            }

            CreateToken(newSocket);
            socket1 = newSocket;
          }
          return socket1;
        });

      return socketAdded;
    }

    /// <summary>
    /// Removes a socket from the factory if no transport uses it.
    /// </summary>
    /// <param name="socket">The socket to be removed.</param>
    /// <returns>True if the factory was able to remove the socket, otherwise false.</returns>
    /// <exception cref="ArgumentNullException">If the given socket is null.</exception>
    public bool RemoveSocket(Socket socket)
    {
      // The token check guards closing; a socket in use or listened on stays open.
      if (RemoveToken(socket))
      {
        // Reads LocalEndPoint before Close, because a closed socket no longer reports it.
        _socketPool.TryRemove(((IPEndPoint)socket.LocalEndPoint).Port);
        try
        {
          socket.Close();
        }
        catch (Exception)
        {
        }
        return true;
      }

      return false;
    }

    /// <summary>
    /// <para>Creates new Transport instance on the given socket.</para>
    /// </summary>
    /// <param name="socket">The socket used by the transport.</param>
    /// <param name="remoteEndpoint">Remote IP/Port info.</param>
    /// <returns><para>Transport instance with the data specified.</para></returns>
    private UDPProxyTransport CreateTransport(Socket socket, IPEndPoint remoteEndpoint = null)
    {
      if (socket == null)
      {
        return null;
      }

      Token token = null;
      if (_tokens.TryGetValue(socket, out token))
      {
        // Counted as a user of the socket before any remote is known, which keeps RemoveToken from
        // closing the socket.
        token.IncrementTransportsNumber();

        IPEndPoint localIPEndPoint = (IPEndPoint)socket.LocalEndPoint;
        // Remote is null until the transport connects; ConnectionChanged then registers it under
        // its key.
        UDPProxyTransport transport = new UDPProxyTransport(IPEndPointResolver.CreateIPEndPoint(
          localIPEndPoint.Address.ToString(), localIPEndPoint.Port, false), null, socket);
        transport.ConnectionChanged += this.ProxyTransport_ConnectionChanged;

        return transport;
      }

      return null;
    }

    /// <summary>
    /// Removes a transport from the factory and closes the socket of the transport if no other transports use the socket.
    /// </summary>
    /// <param name="transport">The transport to be removed.</param>
    private void RemoveTransport(UDPProxyTransport transport)
    {
      Token token;
      if (_tokens.TryGetValue(transport.Socket, out token))
      {
        // The count drops before RemoveSocket so the socket can close when this was its last
        // transport.
        token.DecrementTransportsNumber();

        if (transport.RemoteEndPoint != null)
        {
          _proxyTransports.TryRemove(GetProxyTransportKey(transport.RemoteEndPoint, transport.LocalEndPoint));
        }

        transport.ConnectionChanged -= this.ProxyTransport_ConnectionChanged;
        transport.Close();

        RemoveSocket(token.Socket);
      }
    }

    /// <summary>
    /// Starts listening with the socket at the given port.
    /// </summary>
    /// <param name="port">The port to listen at.</param>
    /// <param name="socket">The socket to listen with.</param>
    /// <returns>True if the socket has a token and receiving has been started, otherwise false.</returns>
    private bool ListenSocket(Socket socket, int port)
    {
      Token token;
      if (_tokens.TryGetValue(socket, out token))
      {
        this.StartReceiveLoop(socket, token.SocketAsyncEventArgs);
        LogManager.LogWithCode(_logger, 10101, port);
        return true;
      }

      LogManager.LogWithCode(_logger, 10102, port, "Token");
      return false;
    }

    /// <summary>
    /// Creates new Token instance for specified socket.
    /// </summary>
    /// <param name="socket">The Socket to create Token for.</param>
    private void CreateToken(Socket socket)
    {
      if (socket != null)
      {
        // GetOrAdd keeps one token and one receive args per socket even when called twice for the
        // same socket.
        _tokens.GetOrAdd(socket, (s) =>
        {
          SocketAsyncEventArgs e = _pool.CreateReceiveSocketEventArgs(_localIPEndPoint);
          Token token = new Token(socket, e);
          e.UserToken = token;
          return token;
        });
      }
    }

    /// <summary>
    /// Removes the token related to given socket if no transport uses it anymore and factory is not listening at in.
    /// </summary>
    /// <param name="socket">The socket to be removed.</param>
    /// <returns>True if the token related to the given socket has been removed. Otherwise false.</returns>
    private bool RemoveToken(Socket socket)
    {
      Token token;
      if (_tokens.TryGetValue(socket, out token))
      {
        lock (token)
        {
          // Checked under the token lock, the same lock ListenPort and UnsubscribeListenPort use
          // to set the callback.
          if (token.TransportsNumber == 0
            && token.Callback == null)
          {
            _tokens.TryRemove(token.Socket);
            // The args go back to the pool only after the token is removed, so no new receive can
            // pick them up.
            _pool.RemoveReceiveSocketEventArgs(token.SocketAsyncEventArgs);
            token.Invalidate();
            return true;
          }
        }
      }
      return false;
    }
    #endregion

    /// <summary>
    /// Pairs both end points, so only equal remote and local pairs share a dictionary slot.
    /// </summary>
    private static (IPEndPoint, IPEndPoint) GetProxyTransportKey(IPEndPoint remoteEndPoint, IPEndPoint localEndPoint)
    {
      return (remoteEndPoint, localEndPoint);
    }
  }
}
