/*
 * Defines numeric log event codes for the VoIP component, starting at 70000 and grouped by name
 * prefix: PC_ entries, then call media and codec entries, then PL_ entries.
 */
namespace Ozeki.VoIP
{
    /// <summary>
    /// Component specific VoIP log codes.
    /// </summary>
    public enum VoIPLogCodes
    {
        /// <summary>
        /// Only this member has an explicit value, so each later member is one greater than the one
        /// before it: PC_StartCall is 70001 and PC_Answering is 70002.
        /// </summary>
        PC_Created = 70000,
        PC_StartCall,
        PC_Answering,
        PC_Rejecting,
        PC_Cancelling,
        PC_CallStateChanging,
        PC_CallStateChanged,
        PC_CallErrorOccurred,
        PC_BlindTransfer,
        PC_AttendedTransferBegin,
        PC_AttendedTransfer,
        PC_TransferStateChanged,
        PC_SendINFO,
        PC_SendMESSAGE,
        PC_SendingReInvite,
        PC_CallTypeModified,
        PC_NoMediaChannel,
        PC_RemoteAnsweredMD,
        PC_RemoteAnsweredMDACK,
        PC_RemoteOfferReceived,
        PC_LocalEndpointModified,
        PC_Closed,
        PC_RemoteDTMFStarted,
        PC_RemoteDTMFStopped,
        PC_LocalDTMFStarted,
        PC_LocalDTMFStopped,
        PC_RemoteInfoReceived,
        PC_SetCallError,
        PC_InstantMessageReceived,
        PC_InstantMessageSendError,
        PC_InvalidSDP,

        /// <summary>
        /// The sequence continues without a gap across groups, so CallDtmfAutoModeUpdated follows
        /// PC_InvalidSDP at 70030 and takes 70031.
        /// </summary>
        CallDtmfAutoModeUpdated,
        CallCodecChanged,
        Debug,
        CallMedia_CheckDecodeRequired,
        CallMedia_SetInboundTypes,
        CallMedia_ChannelCreated,

        PL_Created,
        PL_Disposed,
        PL_DomainError,
        PL_MinExpiresResponse,
        PL_ExpiresTooSmall,
        PL_SetExpires,
        PL_ExpirationTimerTick,
        PL_KeepAlive,
        PL_KeepAliveModeChanged,
        PL_InvalidKeepAliveInterval,
        PL_KeepAliveIntervalChanged,
        PL_StateChanged,
        PL_StateChangedError,
        PL_OptionsRequest,
        PL_KeepAliveTimerStarted,
        PL_SendInstantMessage,
        PL_InstantMessageReceived,
        PL_InstantMessageSendError,
        PL_MessageSummaryReceived,
        PL_Subscribe,
        PL_Unsubscribe,
        PL_SubscriptionStateChanged,
        PL_DialEmpty,
        PL_CreateCallInvalidState,
        /// <summary>
        /// Although prefixed PC_, this member ends the list at 70061; adding or reordering any
        /// member above it shifts every later value.
        /// </summary>
        PC_Refer_Received,
    }
}
