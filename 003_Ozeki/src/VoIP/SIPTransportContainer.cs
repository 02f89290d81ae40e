using Ozeki.Common;
using Ozeki.Network;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace Ozeki.VoIP
{
    /// <summary>
    /// Container class for storing ITransport objects. Container can be used to check if transports for given transport identifiers have been closed.
    /// ITransport objects are stored in a concurrent dictionary for atomic operations.
    /// For accessing the the pairs within dictionary within iteration, use the GetAllTransports method to obtain a copy of the ITransport value list.
    /// </summary>
    public class SIPTransportContainer : ISIPTransportContainer, IContainerChecker
    {
        /// <summary>
        /// Keyed by TransportInfo, so at most one transport is stored for each key. A duplicate add
        /// returns false and leaves the first entry in place.
        /// </summary>
        private ConcurrentDictionary<TransportInfo, ITransport> _transports;


        /// <summary>
        /// Constructor for creating SIPTransportContainer object.
        /// </summary>
        public SIPTransportContainer()
        {
            _transports = new ConcurrentDictionary<TransportInfo, ITransport>();
        }

        /// <summary>
        /// Add transport pair to container.
        /// </summary>
        /// <param name="key">Identifier for transport id.</param>
        /// <param name="transport">IP Transport for the given id.</param>
        /// <returns>True, if transport pair is added to container. False, if addition was unsuccessful.</returns>
        public bool AddTransport(TransportInfo key, ITransport transport)
        {
            return _transports.TryAdd(key, transport);
        }
        /// <summary>
        /// Removes transport pair from container. 
        /// </summary>
        /// <param name="key">Identifier for transport id.</param>
        /// <param name="transport">Output parameter for the removed transport.</param>
        /// <returns>True, if removal operation was successful. False, if removal failed.</returns>
        public bool RemoveTransport(TransportInfo key, out ITransport transport)
        {
            return _transports.TryRemove(key, out transport);
        }

        /// <summary>
        /// Get IP transport for given transport identifier.
        /// </summary>
        /// <param name="key">Identifier for transport id.</param>
        /// <returns>Transport object for given transport id.</returns>
        public ITransport GetTransport(TransportInfo key)
        {
            ITransport transport;
            // Returns null when the key is absent, not an exception.
            _transports.TryGetValue(key, out transport);
            return transport;
        }
        /// <summary>
        /// Get List of all contained transports.
        /// When iterating over transport list, this method should be used to obtain copy of ITransport list.
        /// </summary>
        /// <returns>Copy of trasport list.</returns>
        public ICollection<ITransport> GetAllTransports()
        {
            // The copy lets callers iterate while other threads add or remove transports.
            return new List<ITransport>(_transports.Values);
        }

        /// <summary>
        /// Removes all transport from container.
        /// </summary>
        public void Clear()
        {
            _transports.Clear();
        }

        /// <summary>
        /// Indicates if container is empty.
        /// </summary>
        /// <returns>True, if container is empty. False, if container isn't empty.</returns>
        public bool IsCleared()
        {
            return _transports.Count == 0;
        }
    }
}
