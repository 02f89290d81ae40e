/*
 * Keeps phone lines keyed by their user agent's unique id and raises an event when a line is added
 * or removed. It finds which line a SIP client id belongs to by trying looser and looser matches.
 * It also groups the transports of direct IP lines by local endpoint and protocol, under a lock.
 * That lets all connections opened on one local socket be found and removed together.
 */
using Ozeki.Common;
using System.Collections.Generic;
using Ozeki.Network;
using System.Net;

namespace Ozeki.VoIP
{
    public class PhoneLineContainer : IContainerChecker
    {
        /// <summary>
        /// The same remote endpoint goes into every direct IP key, so transports that differ only
        /// on the remote side share one key.
        /// </summary>
        private static readonly IPEndPoint DummyRemoteEndPoint = new IPEndPoint(IPAddress.Loopback, 0);
        private ConcurrentDictionaryEx<string, AbstractPhoneLine> _phoneLines;
        private Dictionary<TransportInfo, List<TransportInfo>> _directIpTransports;
        /// <summary>
        /// Guards _directIpTransports and the lists inside it. The phone line dictionary is not
        /// covered by this lock.
        /// </summary>
        private object _directIpTransportsLock;

        public IEnumerable<AbstractPhoneLine> PhoneLines
        {
            get
            {
                return _phoneLines.Values;
            }
        }

        public event System.EventHandler<GenericEventArgs<AbstractPhoneLine>> PhoneLineAdded;
        public event System.EventHandler<GenericEventArgs<AbstractPhoneLine>> PhoneLineRemoved;

        public PhoneLineContainer()
        {
            _phoneLines = new ConcurrentDictionaryEx<string, AbstractPhoneLine>();
            _directIpTransports = new Dictionary<TransportInfo, List<TransportInfo>>();
            _directIpTransportsLock = new object();
        }

        /// <summary>
        /// Gets phone line which belongs to UA instance.
        /// </summary>
        /// <param name="uaInstance">UA instance.</param>
        /// <returns>Phone line which belongs to UA instance.</returns>
        public AbstractPhoneLine GetPhoneLine(IUserAgentInstance uaInstance)
        {
            AbstractPhoneLine line;
            // Returns null when no line has that unique id.
            _phoneLines.TryGetValue(uaInstance.InstanceInfo.UniqueID, out line);
            return line;
        }

        /// <summary>
        /// Gets phone line with matching client ID.
        /// </summary>
        /// <param name="clientID">Client ID.</param>
        /// <returns>Returns phone line with matching client ID.</returns>
        public AbstractPhoneLine GetPhoneLine(SIPClientID clientID)
        {
            // Matching runs in up to three passes, each only when the earlier ones found nothing:
            // exact client id, then same transport with a partially equal identity, then same
            // transport alone. Each pass takes the first hit in enumeration order.
            AbstractPhoneLine result = null;

            foreach (var item in _phoneLines)
            {
                if (item.Value.ClientID.Equals(clientID))
                {
                    result = item.Value;
                    break;
                }
            }

            // Before the second pass, an identity with exactly one parameter that is not transport
            // ends the search with null. An identity whose only parameter is transport goes on to
            // the looser passes. So does one with no parameters or with two or more.
            if (result == null && clientID.Identity.Parameters.Count != 0)
            {
                string transport = clientID.Identity.GetParam("transport");
                if (clientID.Identity.Parameters.Count == 1 && string.IsNullOrEmpty(transport))
                {
                    return null;
                }
            }

            if (result == null)
            {
                foreach (var item in _phoneLines)
                {
                    SIPClientID lineID = item.Value.ClientID;
                    if (lineID.TransportInfo.Equals(clientID.TransportInfo) &&
                        lineID.Identity.PartiallyEquals(clientID.Identity))
                    {
                        result = item.Value;
                        break;
                    }
                }
            }

            if (result == null)
            {
                foreach (var item in _phoneLines)
                {
                    if (item.Value.ClientID.TransportInfo.Equals(clientID.TransportInfo))
                    {
                        result = item.Value;
                        break;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Adds phone line.
        /// </summary>
        /// <param name="line">Phone line.</param>
        public bool AddPhoneLine(AbstractPhoneLine line)
        {
            // A null key returns false and raises no event. A key that is already present also
            // returns false, without PhoneLineAdded.
            string key = CreateKey(line);
            if (key == null)
                return false;

            if (_phoneLines.TryAdd(key, line))
            {
                OnPhoneLineAdded(line);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Removes phone line.
        /// </summary>
        /// <param name="line">Phone line.</param>
        public bool RemoveLine(AbstractPhoneLine line)
        {
            string key = CreateKey(line);
            if (key == null)
                return false;

            // PhoneLineRemoved is raised only when an entry was actually removed.
            if (_phoneLines.TryRemove(key))
            {
                OnPhoneLineRemoved(line);
                return true;
            }

            return false;
        }

        private string CreateKey(AbstractPhoneLine line)
        {
            return line.UAInstance.InstanceInfo.UniqueID;
        }

        private void OnPhoneLineAdded(AbstractPhoneLine line)
        {
            var temp = PhoneLineAdded;

            if (temp != null)
                temp(this, new GenericEventArgs<AbstractPhoneLine>(line));
        }

        private void OnPhoneLineRemoved(AbstractPhoneLine line)
        {
            var temp = PhoneLineRemoved;

            if (temp != null)
                temp(this, new GenericEventArgs<AbstractPhoneLine>(line));
        }

        public void AddDirectIpTransport(TransportInfo transportInfo)
        {
            // Example: transports from one local endpoint over UDP to remotes A and B both map to
            // the key made of that endpoint, UDP and loopback port 0, so they land in one list.
            var key = new TransportInfo(transportInfo.LocalEndPoint, transportInfo.Protocol,
                DummyRemoteEndPoint);

            lock (_directIpTransportsLock)
            {
                List<TransportInfo> transports;

                if (!_directIpTransports.TryGetValue(key, out transports))
                {
                    transports = new List<TransportInfo>();
                    _directIpTransports[key] = transports;
                }

                // There is no duplicate check, so adding the same transport twice stores it twice.
                transports.Add(transportInfo);
            }
        }

        public List<TransportInfo> GetDirectIpTransports(TransportInfo transportInfo)
        {
            var key = new TransportInfo(transportInfo.LocalEndPoint, transportInfo.Protocol,
                DummyRemoteEndPoint);

            lock (_directIpTransportsLock)
            {
                List<TransportInfo> transports;

                if (!_directIpTransports.TryGetValue(key, out transports))
                {
                    return new List<TransportInfo>();
                }

                // A copy is returned so callers can go through it after the lock is released. An
                // unknown key gives an empty list, not null.
                return new List<TransportInfo>(transports);
            }
        }

        public bool RemoveDirectIpTransport(TransportInfo transportInfo)
        {
            var key = new TransportInfo(transportInfo.LocalEndPoint, transportInfo.Protocol,
                DummyRemoteEndPoint);

            lock (_directIpTransportsLock)
            {
                List<TransportInfo> transports;

                if (!_directIpTransports.TryGetValue(key, out transports))
                {
                    return false;
                }

                // List.Remove uses TransportInfo equality, so the remote side must match too. The
                // key is dropped when its last transport is removed.
                bool removed = transports.Remove(transportInfo);

                if (removed && transports.Count == 0)
                {
                    _directIpTransports.Remove(key);
                }

                return removed;
            }
        }

        public bool TryRemoveDirectIpTransports(TransportInfo transportInfo, out List<TransportInfo> transports)
        {
            transports = null;

            var key = new TransportInfo(transportInfo.LocalEndPoint, transportInfo.Protocol,
                DummyRemoteEndPoint);

            lock (_directIpTransportsLock)
            {
                // On success the out list is the one taken out of the dictionary, holding every
                // transport recorded for that local endpoint and protocol. On failure it is null.
                if (!_directIpTransports.TryGetValue(key, out transports))
                {
                    return false;
                }

                return _directIpTransports.Remove(key);
            }
        }

        public bool IsCleared()
        {
            // Counts only phone lines; direct IP transports do not affect the result.
            return _phoneLines.Count == 0;
        }

        internal List<AbstractPhoneLine> GetPhoneLines(IPEndPoint localEP, Ozeki.Network.TransportType protocol)
        {
            var result = new List<AbstractPhoneLine>();

            foreach (var line in _phoneLines.Values)
            {
                // Lines match on the local endpoint and protocol of their transport; the remote
                // side is ignored.
                if (line.TransportInfo.LocalEndPoint.Equals(localEP) &&
                    line.TransportInfo.Protocol == protocol)
                {
                    result.Add(line);
                }
            }

            return result;
        }
    }
}
