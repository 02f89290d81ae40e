/*
 * Thread-safe map from CallRequestTaskID to the task that holds it, backed by a
 * ConcurrentDictionary. Keys compare by value through CallRequestTaskID's Equals and GetHashCode,
 * so two IDs with equal method, CSeq, call ID and direction count as the same key.
 */
using System.Collections.Concurrent;


namespace Ozeki.VoIP
{
    /// <summary>
    /// Container for ICallRequestTask objects.
    /// </summary>
    public class CallRequestTaskContainer
    {
        private ConcurrentDictionary<CallRequestTaskID, ICallRequestTask> _pendingRequests;

        public CallRequestTaskContainer()
        {
            _pendingRequests = new ConcurrentDictionary<CallRequestTaskID, ICallRequestTask>();
        }

        public bool Add(CallRequestTaskID requestId, ICallRequestTask request)
        {
            // Returns false and keeps the existing entry when an equal ID is already present.
            return _pendingRequests.TryAdd(requestId, request);
        }

        /// <summary>
        /// Gets the request.
        /// </summary>
        public ICallRequestTask GetRequest(CallRequestTaskID requestID)
        {
            ICallRequestTask request;
            // A missing ID leaves request at its default, so the method returns null.
            _pendingRequests.TryGetValue(requestID, out request);
            return request;
        }

        public bool Contains(CallRequestTaskID requestId)
        {
            return _pendingRequests.ContainsKey(requestId);
        }
        /// <summary>
        /// Removes an ICallRequestTask object from the pending requests collection.
        /// </summary>
        public bool RemoveRequest(CallRequestTaskID requestId)
        {
            ICallRequestTask transaction;
            return _pendingRequests.TryRemove(requestId, out transaction); 
        }

        public void Clear()
        {
            // Swaps in a new dictionary rather than emptying the old one; entries are not removed
            // one by one.
            _pendingRequests = new ConcurrentDictionary<CallRequestTaskID, ICallRequestTask>();
        }
    }
}
