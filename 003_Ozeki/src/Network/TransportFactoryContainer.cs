using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace Ozeki.Network
{
  /// <summary>
  /// Container class for TransportFactory instances.
  /// </summary>
  public class TransportFactoryContainer : ITransportFactoryContainer
  {
    #region Members

    // The actual collection of the transport factories.
    private ConcurrentDictionary<TransportAddressKey, ITransportFactory> _collection;

    #endregion

    #region Constructor

    /// <summary>
    /// Class only and default constructor.
    /// </summary>
    public TransportFactoryContainer()
    {
      _collection = new ConcurrentDictionary<TransportAddressKey, ITransportFactory>();
    }
    #endregion

    #region Public

    /// <summary>
    /// Tries to add a new entry to the container.
    /// </summary>
    /// <param name="transportFactory">The transport factory to add.</param>
    /// <param name="shareMode">Share mode of the factory.</param>
    /// <returns>True or false.</returns>
    public bool TryAddFactory(ITransportFactory transportFactory, TransportShareMode shareMode)
    {
      TransportAddressKey key = new TransportAddressKey(transportFactory.LocalAddress, transportFactory.TransportType, shareMode);
      return _collection.TryAdd(key, transportFactory);
    }

    /// <summary>
    /// Tries to remove a given key from the container.
    /// </summary>
    /// <param name="localAddress">Network card IP address.</param>
    /// <param name="transportType">The type of the transport.</param>
    /// <returns>Whether the removal was succesful.</returns>
    public bool TryRemoveFactory(string localAddress, TransportType transportType)
    {
      // The non-short-circuit OR makes both modes get removed even when the first removal
      // succeeds.
      return TryRemoveFactory(localAddress, transportType, TransportShareMode.Exclusive) | TryRemoveFactory(localAddress, transportType, TransportShareMode.Shared);
    }

    /// <summary>
    /// Tries to remove a given key from the container.
    /// </summary>
    /// <param name="localAddress">Network card IP address.</param>
    /// <param name="transportType">The type of the transport.</param>
    /// <param name="mode">Mode of the Factory instance to be obtained.</param>
    /// <returns>Whether the removal was succesful.</returns>
    public bool TryRemoveFactory(string localAddress, TransportType transportType, TransportShareMode mode)
    {
      // The loopback factory is never removed by these calls; only Reset closes it.
      if (localAddress == "127.0.0.1")
      {
        return false;
      }

      TransportAddressKey key = new TransportAddressKey(localAddress, transportType, mode);
      ITransportFactory transportFactory;
      // The factory is closed only after removal, so no caller can still get it from the
      // container.
      if (_collection.TryRemove(key, out transportFactory))
      {
        transportFactory.Close();
        return true;
      }
      else
      {
        return false;
      }
    }

    /// <summary>
    /// Gets all factories with the specified transport type.
    /// </summary>
    /// <param name="transportType">The type of the transport.</param>
    /// <returns>The matching ITransportFactory instances.</returns>
    public IEnumerable<ITransportFactory> TryGetFactories(TransportType transportType)
    {
      List<ITransportFactory> list = new List<ITransportFactory>();
      foreach (var pair in _collection)
      {
        if (pair.Key.TransportType == transportType)
        {
          list.Add(pair.Value);
        }
      }
      return list;
    }

    /// <summary>
    /// Gets all existing transport factories.
    /// </summary>
    /// <returns>Collection of the transport factories.</returns>
    public IEnumerable<ITransportFactory> GetAll()
    {
      // Returns the live values collection, so later additions or removals may not appear in it.
      return _collection.Values;
    }

    /// <summary>
    /// Attempts to get the value associated with the specified key from the dictionary.
    /// </summary>
    /// <param name="localAddress">The IP address associated with the wanted factory.</param>
    /// <param name="transportType">The type of the transport.</param>
    /// <param name="mode">Mode of the Factory instance to be obtained.</param>
    /// <returns>Available ITransportFactory instance or null.</returns>
    public ITransportFactory TryGetFactory(string localAddress, TransportType transportType, TransportShareMode mode = TransportShareMode.Exclusive)
    {
      TransportAddressKey key = new TransportAddressKey(localAddress, transportType, mode);
      ITransportFactory transportFactory;
      _collection.TryGetValue(key, out transportFactory);
      return transportFactory;
    }

    /// <summary>
    /// Returns if there is a factory with the given parameters.
    /// </summary>
    /// <param name="localAddress">The IP address associated with the checked factory.</param>
    /// <param name="transportType">The type of the transport.</param>
    /// <param name="mode">Mode of the Factory instance to be obtained.</param>
    /// <returns>True if there is a factory with the given address and protocol, otherwise false.</returns>
    public bool ContainsFactory(string localAddress, TransportType transportType, TransportShareMode mode)
    {
      TransportAddressKey key = new TransportAddressKey(localAddress, transportType, mode);
      return _collection.ContainsKey(key);
    }

    /// <summary>
    /// Gets the keys associated with the container.
    /// </summary>
    public ICollection<TransportAddressKey> Keys
    {
      get
      {
        return _collection.Keys;
      }
    }

    /// <summary>
    /// Gets local addresses of the transport factories.
    /// </summary>
    /// <returns>List of the local addresses.</returns>
    public List<string> GetLocalAddresses()
    {
      List<string> localAddresses = new List<string>();
      foreach (TransportAddressKey key in _collection.Keys)
      {
        if (!localAddresses.Contains(key.LocalAddress))
        {
          localAddresses.Add(key.LocalAddress);
        }
      }
      return localAddresses;
    }

    /// <summary>
    /// Closes all sockets, unbinds ports.
    /// </summary>
    public void Reset()
    {
      foreach (ITransportFactory transportFactory in _collection.Values)
      {
        transportFactory.Close();
      }
      // The dictionary is replaced rather than cleared; factories added during the loop are
      // dropped without being closed.
      _collection = new ConcurrentDictionary<TransportAddressKey, ITransportFactory>();
    }

    /// <summary>
    /// Creates a new transport based on the specified parameters.
    /// </summary>
    /// <param name="localAddress">The local IP address for the transport.</param>
    /// <param name="protocol">The desirable IP transportation technique.</param>
    /// <param name="mode">Mode of the Factory instance to be obtained.</param>
    /// <returns>A new ITransport instance or null.</returns>
    public ITransport CreateTransport(string localAddress, TransportType protocol, TransportShareMode mode = TransportShareMode.Exclusive)
    {
      ITransportFactory factory = TryGetFactory(localAddress, protocol, mode);
      if (factory == null)
      {
        return null;
      }
      return factory.CreateTransport(false);
    }

    /// <summary>
    /// Creates a new transport based on the specified parameters.
    /// </summary>
    /// <param name="localAddress">The local IP address for the transport.</param>
    /// <param name="port">Port number of the local address</param>
    /// <param name="protocol">The desirable IP transportation technique.</param>
    /// <param name="mode">Mode of the Factory instance to be obtained.</param>
    /// <returns>A new ITransport instance or null.</returns>
    public ITransport CreateTransport(string localAddress, int port, TransportType protocol, TransportShareMode mode)
    {
      ITransportFactory factory = TryGetFactory(localAddress, protocol, mode);
      if (factory == null)
      {
        return null;
      }

      // A port of 0 or less means any free port, always with an odd-or-even choice of false.
      if (port > 0)
      {
        return factory.CreateTransport(port);
      }
      else
      {
        return factory.CreateTransport(false);
      }
    }

    /// <summary>
    /// Removes the given ITransport instance from the container.
    /// </summary>
    /// <param name="transport">The transport to be removed.</param>
    public void RemoveTransport(ITransport transport)
    {
      // The transport's mode is unknown here, so both factories are asked; Remove ignores
      // transports it does not own.
      RemoveTransport(transport, TransportShareMode.Exclusive);
      RemoveTransport(transport, TransportShareMode.Shared);
    }

    private void RemoveTransport(ITransport transport, TransportShareMode shareMode)
    {
      ITransportFactory factory = TryGetFactory(transport.LocalAddress, transport.Protocol, shareMode);
      if (factory == null)
      {
        return;
      }
      factory.Remove(transport);
    }
    #endregion
  }
}
