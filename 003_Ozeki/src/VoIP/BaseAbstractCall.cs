using System;
using Ozeki.Media;

namespace Ozeki.VoIP
{
    /// <summary>
    /// The base of a call leg: its identity, state, dialed info, media description and the
    /// managers (INVITE, BYE, CANCEL, transfer, in-dialog MESSAGE, INFO) that carry its requests.
    /// </summary>
    public abstract class BaseAbstractCall : ISessionCall, IRelayLeg
    {
        /// <inheritdoc />
        public string CallID { get; protected set; }

        /// <inheritdoc />
        public bool IsIncoming { get; protected set; }

        /// <inheritdoc />
        public IExtensionBase Owner { get; protected set; }

        /// <inheritdoc />
        public DialInfo DialInfo { get; protected set; }

        /// <summary>The caller ID the call shows as the calling party.</summary>
        public string CallerIDAsCaller { get; protected set; }

        /// <summary>The state of the call.</summary>
        public CallStateManager CallStateManager { get; protected set; }

        /// <inheritdoc />
        public CallState CallState => CallStateManager.State;

        /// <inheritdoc />
        public MediaDescription MediaDescription { get; private set; }

        /// <inheritdoc />
        public IInviteManager Invite { get; protected set; }

        /// <summary>Ends the call by BYE.</summary>
        public ByeManager Bye { get; protected set; }

        IByeManager ISessionCall.Bye => Bye;

        /// <summary>Cancels the call's INVITE.</summary>
        public CancelManager Cancel { get; protected set; }

        /// <summary>The call's transfers.</summary>
        public ScheduledReferManager Transfer { get; protected set; }

        /// <summary>The call's in-dialog instant messages.</summary>
        public IInDialogInstantMessageManager Message { get; protected set; }

        /// <inheritdoc />
        public IInfoManager Info { get; protected set; }

        /// <inheritdoc />
        public event EventHandler<CallStateChangedArgs> CallStateChanged;

        /// <inheritdoc />
        public abstract bool Start();

        /// <summary>The SIP identification of the call (none by default).</summary>
        public virtual UserSIPInfo GetSIPInfo()
        {
            return null;
        }

        /// <summary>Keeps the media description the call agreed on.</summary>
        public virtual void UpdateMediaDescription(MediaDescription mediaDescription)
        {
            MediaDescription = mediaDescription;
        }

        /// <summary>Ends the call: BYE in a call, CANCEL while an outgoing one is set up, a 603 to a ringing incoming one.</summary>
        public virtual void HangUp()
        {
            var state = CallState;
            if (state.IsInCall())
                Bye.SendBye();
            else if (state.IsInSetupCall() && !IsIncoming)
                Cancel.SendCancel();
            else if (state.IsInSetupCall())
                Invite.SendResponse(new InviteResponseArgs((int)ResponseCodes.Decline));
        }

        /// <summary>Raises CallStateChanged.</summary>
        protected void OnCallStateChanged(CallStateChangedArgs e)
        {
            CallStateChanged?.Invoke(this, e);
        }

        /// <summary>What the call's party says (the media of its SIP info).</summary>
        public virtual event EventHandler<VoIPEventArgs<MediaData>> PartyMediaReceived
        {
            add
            {
                var media = GetSIPInfo()?.Info?.Media;
                if (media != null)
                    media.PartyMediaReceived += value;
            }
            remove
            {
                var media = GetSIPInfo()?.Info?.Media;
                if (media != null)
                    media.PartyMediaReceived -= value;
            }
        }

        /// <summary>Sends media to the call's party.</summary>
        public virtual void SendToParty(MediaData mediaData)
        {
            GetSIPInfo()?.Info?.Media?.SendToParty(mediaData);
        }
    }
}
