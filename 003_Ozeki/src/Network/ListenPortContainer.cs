/*
 * Keeps, under one lock, the listen ports registered for each local address and transport type,
 * with the share mode fixed at Shared in every key. An entry is created on the first add and
 * dropped when its last port is removed.
 */
using System.Collections.Generic;

namespace Ozeki.Network;

public class ListenPortContainer
{
    private object _lockObj;
    private TransportShareMode _transportMode = TransportShareMode.Shared;
    public Dictionary<TransportAddressKey, List<int>> Collection { get; private set; }

    public ListenPortContainer() {
        Collection = new Dictionary<TransportAddressKey, List<int>>();
        _lockObj = new object();
    }

    /// <summary>
    /// Always returns true, and adding the same port twice stores it twice.
    /// </summary>
    public bool TryAddPort(string localAddress, int port, TransportType transportType) {
        var key = new TransportAddressKey(localAddress, transportType, _transportMode);
        lock (_lockObj) {
            if (!Collection.ContainsKey(key)) {
                Collection.Add(key, new List<int>());
            }
            if (Collection.TryGetValue(key, out var list)) {
                list.Add(port);
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Removes one occurrence of the port and deletes the key once its list is empty.
    /// </summary>
    public bool TryRemovePort(string localAddress, int port, TransportType transportType) {
        var key = new TransportAddressKey(localAddress, transportType, _transportMode);
        lock (_lockObj) {
            if (Collection.TryGetValue(key, out var list)) {
                var removed = list.Remove(port);
                if (list.Count == 0) {
                    Collection.Remove(key);
                }
                return removed;
            }
        }
        return false;
    }

    /// <summary>
    /// Returns the stored list itself, so callers see later changes and read it outside the lock.
    /// An unknown key gives a new empty list that is not stored.
    /// </summary>
    public List<int> TryGetListenPorts(string localAddress, TransportType transportType) {
        var key = new TransportAddressKey(localAddress, transportType, _transportMode);
        lock (_lockObj) {
            if (Collection.TryGetValue(key, out var list)) {
                return list;
            }
        }
        return new List<int>();
    }
}
