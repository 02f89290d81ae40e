using Ozeki.Network;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace Ozeki.VoIP
{
    /// <summary>
    /// Queries pulic IP- and remote NAT addresses (if needed). If NAT traversal method is STUN, public IP
    /// is queried from a STUN server.
    /// </summary>
    public class PublicAddressResolver : Ozeki.Network.IPublicAddressResolver
    {
        #region Private fields

        private INatManager _natManager;
        private ConcurrentDictionary<string, string> _publicIPs;
        private object _sync;
        private bool _queryInProgress;

        #endregion

        #region Constructors

        /// <summary>
        /// Public addresses are cached per local address in a concurrent dictionary so lookups need
        /// no lock while a query runs.
        /// </summary>
        public PublicAddressResolver(DependencyContainer container)
        {
            _natManager = container.Resolve<INatManager>();

            _publicIPs = new ConcurrentDictionary<string, string>();
            _sync = new object();
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Queries public addresses for local interfaces through the NAT manager.
        /// The query can take a long time; addresses without a result are left unchanged.
        /// </summary>
        /// <param name="localAddresses">Local addresses</param>
        /// <param name="natConfig">NAT configuration</param>
        public void QueryPublicAddresses(IEnumerable<string> localAddresses, INatConfiguration natConfig)
        {
            // The lock serialises queries; a thread arriving while one runs waits for it to
            // finish, then runs its own query.
            lock (_sync)
            {
                if (_queryInProgress) return;
                _queryInProgress = true;
                try
                {
                foreach (string localAddress in localAddresses)
                {
                    // Each lookup may block for a long time, and the lock is held throughout.
                    string result = _natManager.GetPublicAddress(localAddress, natConfig);
                    // A null result keeps any earlier cached address for that interface instead of
                    // erasing it.
                    if (result != null)
                    {
                        _publicIPs.AddOrUpdate(localAddress, result, (key, oldValue) => result);
                    }
                }
                }
                finally
                {
                    // Reset in a finally block, so an exception from the NAT manager does not leave
                    // the flag set.
                    _queryInProgress = false;
                }
            }
        }

        /// <summary>
        /// Returns public IP for SIP signaling between given addresses. Remote address is passed because
        /// in case of PTP unit requires different public IP to reach a PBX on the Internet.
        /// </summary>
        public string GetPublicIP(string localAddress, string remoteAddress, INatConfiguration natConfig)
        {
            // With no NAT configuration or traversal, the local address is returned as the public
            // one.
            if (natConfig == null) return localAddress;
            if (natConfig.TraversalMethodType == NatTraversalMethod.None) return localAddress;
            // A manual method with an empty static address falls through to the cached query
            // result.
            if (natConfig.TraversalMethodType == NatTraversalMethod.Manual
                && !string.IsNullOrEmpty(natConfig.StaticPublicAddress))
            {
                return natConfig.StaticPublicAddress;
            }

            string result;
            // Returns null when no query has yet produced a result for this local address.
            _publicIPs.TryGetValue(localAddress, out result);
            return result;
        }
        #endregion
    }
}
