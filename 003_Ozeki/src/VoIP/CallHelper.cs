using Ozeki.Media;

namespace Ozeki.VoIP
{
    /// <summary>
    /// A helper class for common sip routines
    /// </summary>
    public class CallHelper
    {
        private ISDPFactory _sdpProvider;
        private SIPCallContainer _callContainer;
        private IDialogContainer _dialogContainer;
        private ITransactionContainer _transactionContainer;
        private RequestContentBuffer _requestContainer;
        private SIPReasonPhrases _reasonPhrases;

        /// <summary>
        /// Creates a new CallHelper instance
        /// </summary>
        /// <param name="container">The container the components are resolved from</param>
        public CallHelper(DependencyContainer container)
        {
            _callContainer = container.Resolve<SIPCallContainer>();
            _sdpProvider = container.Resolve<ISDPFactory>();
            _dialogContainer = container.Resolve<IDialogContainer>();
            _requestContainer = container.Resolve<RequestContentBuffer>();
            _transactionContainer = container.Resolve<ITransactionContainer>();
            _reasonPhrases = new SIPReasonPhrases();
        }
        
        /// <summary>
        /// Gets the SIP dialog for an SIP dialog ID
        /// </summary>
        public ISIPDialog GetDialog(DialogID dialogID)
        {
            // A default DialogID means no dialog yet, so it is never looked up.
            if (dialogID == default(DialogID))
            {
                return null;
            }
            return _dialogContainer.TryGetDialog(dialogID);
        }

        /// <summary>
        /// Gets the ISIPDialog for an SIPMessage
        /// </summary>
        public ISIPDialog GetDialog(SIPMessage msg)
        {
            return _dialogContainer.TryGetDialog(msg);
        }

        /// <summary>
        /// Gets the dialog for an SIP call
        /// </summary>
        public ISIPDialog GetDialog(IBaseSIPCall call)
        {
            if (call.DialogID == default(DialogID))
            {
                return null;
            }
            var dialog = _dialogContainer.TryGetDialog(call.DialogID);
            if (dialog == null)
            {
                return null;
            }
            return dialog;
        }

        /// <summary>
        /// Gets an SIP call for a SIP message and dialog ID
        /// </summary>
        public IBaseSIPCall GetCall(SIPMessage msg, DialogID dialogID)
        {
            // Active calls by dialog ID come first, then pending calls by an ID computed from the
            // message.
            IBaseSIPCall call = null;
            if (dialogID != default(DialogID))
            {
                call = _callContainer.TryGetActiveCall(dialogID);
            }
            if (call == null)
            {
                var pDialogID = PendingDialogID.CalculateFromSIPMessage(msg);
                call = _callContainer.TryGetPendingCall(pDialogID);
            }
            return call;
        }

        /// <summary>
        /// Gets an SIP call for a SIP Message
        /// </summary>
        public IBaseSIPCall GetCall(SIPMessage msg)
        {
            DialogIDs ids = DialogIDs.CreateFromSIPMessage(msg);
            return GetCall(ids);
        }

        /// <summary>
        /// Get an Ozeki.VoIP.Request for a response
        /// </summary>
        public Request GetRequest(Response resp)
        {
            var tid = TransactionID.GetTransactionID(resp);
            if (tid == null)
            {
                return null;
            }
            var transaction = _transactionContainer.GetTransaction(tid);
            if (transaction == null)
            {
                return null;
            }
            return transaction.RequestMessage;
        }

        /// <summary>
        /// Gets the last remote Ozeki.VoIP.Request for an Ozeki.VoIP.SIPCall object
        /// </summary>
        public Request GetLastRemoteInvite(IBaseSIPCall call)
        {
            ISIPDialog dialog = GetDialog(call);
            if (dialog != null)
            {
                return GetLastRemoteInvite(dialog);
            }
            // Without a dialog, the initial INVITE stands in for the last remote one.
            return GetInitialInvite(call);
        }
        /// <summary>
        /// Gets the initial Ozeki.VoIP.Request for an Ozeki.VoIP.SIPCall object
        /// </summary>
        public Request GetInitialInvite(IBaseSIPCall call)
        {
            ISIPDialog dialog = GetDialog(call);
            if (dialog != null)
            {
                return dialog.RequestMessage;
            }
            if (call.PendingDialogID == null)
            {
                return null;
            }
            // Pending calls are found through the transaction of their initial request.
            var tid = call.PendingDialogID.GetTransactionID();
            if (tid == null)
            {
                return null;
            }
            var transaction = _transactionContainer.GetTransaction(tid);
            if (transaction == null)
            {
                return null;
            }
            return transaction.RequestMessage;
        }

        /// <summary>
        /// Gets the original INVITE for a SIP Transaction ID
        /// </summary>
        public Request GetFirstInvite(TransactionID transactionID)
        {
            // Reads the content buffer, not the transaction container, so it may find requests
            // whose transaction is gone.
            return _requestContainer.GetRequest(transactionID);
        }

        /// <summary>
        /// Gets the SIP Request for a TransactionID
        /// </summary>
        public Request GetRequest(TransactionID transactionID)
        {
            if (transactionID == null)
            {
                return null;
            }
            var transaction = _transactionContainer.GetTransaction(transactionID);
            if (transaction == null)
            {
                return null;
            }
            return transaction.RequestMessage;
        }

        /// <summary>
        /// Gets the SIP Request for an ISIPDialog
        /// </summary>
        public Request GetLastRemoteInvite(ISIPDialog dialog)
        {
            var tr = _transactionContainer.GetTransaction(dialog.LastRemoteInviteTransactionID);
            if (tr == null)
            {
                return null;
            }
            return tr.RequestMessage;
        }

        /// <summary>
        /// Encapsulates a SDP content in a sdp message
        /// </summary>
        public SDPMessage CreateSDP(MediaDescription mediaDescription)
        {
            return _sdpProvider.CreateSDPMessage(mediaDescription);
        }

        /// <summary>
        /// Gets a media description object for a SIP message
        /// </summary>
        public MediaDescription GetMediaDescription(SIPMessage message)
        {
            if (message.SDP == null)
            {
                return null;
            }
            return _sdpProvider.CreateMediaDescription(message.SDP);
        }

        /// <summary>
        /// Removes an SIP call from the active and the pending calls
        /// </summary>
        public void RemoveCall(IBaseSIPCall call)
        {
            // Removed from both maps because a call may sit in either one.
            _callContainer.RemoveActiveCall(call);
            _callContainer.RemovePendingCall(call);
        }

        /// <summary>
        /// Gets an SIP Call based on its dialog
        /// </summary>
        public IBaseSIPCall GetCall(DialogID dialogID)
        {
            if (dialogID == default(DialogID))
                return null;
            return _callContainer.TryGetActiveCall(dialogID);
        }

        /// <summary>
        /// Gets an SIP Call based on its Dialog IDs
        /// </summary>
        public IBaseSIPCall GetCall(DialogIDs dialogIDs)
        {
            IBaseSIPCall call = null;
            // The UAC ID is tried before the UAS ID, and pending lookup is the last resort.
            call = GetCall(dialogIDs.UACDialogID);
            if (call == null)
            {
                call = GetCall(dialogIDs.UASDialogID);
            }
            if (call == null && dialogIDs.PendingDialogID != null)
            {
                call = _callContainer.TryGetPendingCall(dialogIDs.PendingDialogID);
            }
            return call;
        }

        /// <summary>
        /// Gets a reason phrase for an SIP response code
        /// </summary>
        /// <param name="code">The SIP code</param>
        /// <param name="reasonPhrase">The reason phrase, if provided.</param>
        /// <returns>The default, if reasonPhrase is empty.</returns>
        public string GetReasonPhrase(int code, string reasonPhrase)
        {
            // A non-empty given phrase always wins over the default.
            if (!string.IsNullOrEmpty(reasonPhrase))
                return reasonPhrase;
            return _reasonPhrases.GetReasonPhrase(code);
        }

        /// <summary>
        /// False when the originating transaction is unknown.
        /// </summary>
        internal bool IsMidDialogResponse(Response resp)
        {
            Request request = GetRequest(resp);
            if (request == null)
            {
                return false;
            }
            return SIPMessageUtils.IsMidDialogRequest(request);
        }
    }
}
