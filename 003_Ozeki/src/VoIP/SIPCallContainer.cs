using System.Collections.Concurrent;
using System.Linq;

namespace Ozeki.VoIP
{
    /// <summary>
    /// The SIP calls of the user agents: the ones with a dialog ID by it (active), the others by
    /// their pending dialog ID. A call added moves to the active ones when it gets its dialog ID
    /// and leaves when it ends.
    /// </summary>
    public class SIPCallContainer
    {
        /// <summary>The calls with a dialog ID.</summary>
        public ConcurrentDictionary<DialogID, IBaseSIPCall> ActiveCalls { get; } = new ConcurrentDictionary<DialogID, IBaseSIPCall>();

        /// <summary>The calls still without a dialog ID.</summary>
        public ConcurrentDictionary<PendingDialogID, IBaseSIPCall> PendingCalls { get; } = new ConcurrentDictionary<PendingDialogID, IBaseSIPCall>();

        /// <summary>Holds the call until it ends.</summary>
        public void Add(SIPCall call)
        {
            call.DialogIDChanged += (s, e) => Place(call);
            call.CallStateChanged += (s, e) =>
            {
                if (e.State.IsCallEnded())
                {
                    RemoveActiveCall(call);
                    RemovePendingCall(call);
                }
            };
            Place(call);
        }

        private void Place(SIPCall call)
        {
            RemoveActiveCall(call);
            RemovePendingCall(call);
            if (call.CallState.IsCallEnded())
                return;
            if (call.DialogID != null)
                ActiveCalls[call.DialogID] = call;
            else if (call.PendingDialogID != null)
                PendingCalls[call.PendingDialogID] = call;
        }

        /// <summary>The call of the dialog ID, or null.</summary>
        public IBaseSIPCall TryGetActiveCall(DialogID dialogID)
        {
            return ActiveCalls.TryGetValue(dialogID, out IBaseSIPCall call) ? call : null;
        }

        /// <summary>The call of the pending dialog ID, or null.</summary>
        public IBaseSIPCall TryGetPendingCall(PendingDialogID pendingDialogID)
        {
            return PendingCalls.TryGetValue(pendingDialogID, out IBaseSIPCall call) ? call : null;
        }

        /// <summary>Takes the call from the active ones.</summary>
        public void RemoveActiveCall(IBaseSIPCall call)
        {
            foreach (var entry in ActiveCalls.Where(e => e.Value == call).ToList())
                ActiveCalls.TryRemove(entry);
        }

        /// <summary>Takes the call from the pending ones.</summary>
        public void RemovePendingCall(IBaseSIPCall call)
        {
            foreach (var entry in PendingCalls.Where(e => e.Value == call).ToList())
                PendingCalls.TryRemove(entry);
        }
    }
}
