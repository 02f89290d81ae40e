using System;

namespace Ozeki.Network
{
  /// <summary>
  /// Key class for TransportFactoryContainer.
  /// </summary>
  public class TransportAddressKey : IEquatable<TransportAddressKey>
  {
    #region Properties

    /// <summary>
    /// IP address of network interface.
    /// </summary>
    public string LocalAddress { get; private set; }

    /// <summary>
    /// Transport type of transport factory.
    /// </summary>
    public TransportType TransportType { get; private set; }

    /// <summary>
    /// Part of the key, so one address and transport type can hold both an exclusive and a shared
    /// factory.
    /// </summary>
    public TransportShareMode ShareMode { get; private set; }
    #endregion

    #region Constructor

    /// <summary>
    /// Class one and only constructor.
    /// Initializes TransportAddressKey instance with specified parameters.
    /// </summary>
    /// <param name="localAddress">Network interface IP address.</param>
    /// <param name="transportType">Transport type value.</param>
    /// <param name="mode">Share mode of the factory</param>
    public TransportAddressKey(string localAddress, TransportType transportType, TransportShareMode mode)
    {
      LocalAddress = localAddress;
      TransportType = transportType;
      ShareMode = mode;
    }
    #endregion

    public override bool Equals(object obj)
    {
      TransportAddressKey key = obj as TransportAddressKey;
      if (key == null)
      {
        return false;
      }

      return this.Equals(key);
    }

    /// <summary>
    /// Consistent with Equals: a null address contributes nothing, and equal keys always sum to the
    /// same value.
    /// </summary>
    public override int GetHashCode()
    {
      if (LocalAddress == null)
      {
        return TransportType.GetHashCode() + ShareMode.GetHashCode();
      }
      else
      {
        return LocalAddress.GetHashCode() + TransportType.GetHashCode() + ShareMode.GetHashCode();
      }
    }

    public bool Equals(TransportAddressKey other)
    {
      // Ordinal string comparison, so two spellings of the same address count as different keys.
      if (other.LocalAddress != this.LocalAddress)
      {
        return false;
      }

      if (other.TransportType != this.TransportType)
      {
        return false;
      }

      if (other.ShareMode != this.ShareMode)
      {
        return false;
      }

      return true;
    }

  }
}
