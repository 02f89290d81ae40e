using System;
using Ozeki.Media;
using Ozeki.Network;

namespace Ozeki.VoIP
{
    /// <summary>
    /// One queued request of a call; it is matched to responses by CSeq and Call-ID.
    /// </summary>
    public interface ICallRequestTask
    {
        // through this property the container can search and select
        // tasks of a given type in the queue uncluding their position
        string Type { get; }

        /// <summary>
        /// The ID of the request is returned with Init() method.
        /// </summary>
        CallRequestTaskID RequestID { get; set; }

        /// <summary>
        /// Raised when the task is finished, so the scheduler can start the next one.
        /// </summary>
        event EventHandler Finished;

        CallRequestTaskID Init();
        /// <summary>
        /// Returns whether the task started.
        /// </summary>
        bool Start();
        void OnResponseReceived(ICallResponse response);
        void OnRequestReceived(ICallRequestArgs args);
        
    }
}
