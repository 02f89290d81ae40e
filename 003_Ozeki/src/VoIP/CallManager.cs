/*
 * Routes calls on a PBX and manages the call sessions that result from routing them. A call enters
 * through a RouteCall or RouteSessionCall overload and passes PreRouteCall, which drops null
 * callers and applies license filtering. The call then gets RouteParams and SessionIds, and a new
 * CallRouter routes it. ProcessRoutingResult either starts a SIP or virtual session, or ends the
 * caller with an error, a redirect or a rejection. Sessions added to the shared session container
 * are subscribed for state changes and transfer requests, so a failed leg is routed again and
 * blind or attended transfers become new sessions; AddSession and RemoveSession keep the session
 * container and the call container in step.
 */
using Ozeki.Common;
using Ozeki.Media;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ozeki.VoIP
{
    /// <summary>
    /// Implements ICallManager; its virtual members let a subclass replace the dialplan provider,
    /// ring time, session mode and the RouteParams-based routing step.
    /// </summary>
    public class CallManager:ICallManager
    {
        /// <summary>
        /// Only read by GetRoutingHistory, which looks up destinations by call ID.
        /// </summary>
        private RoutingHistory routingHistory;
        private ISessionContainerPbx sessionContainer;
        private SessionFactory sessionFactory;
        private ICallManagerExtensions callManagerExtensions;
        private IRoutingContainer routingContainer;
        /// <summary>
        /// Holds the calls that take part in registered sessions; a call is added for each session
        /// and removed only when no active session still refers to it.
        /// </summary>
        private SessionCallContainer callContainer;
        private IPBXOutgoingCallFactory callFactory;
        /// <summary>
        /// Keeps attended transfers that wait for both sessions to be ready; each entry is removed
        /// in pendingAttendedTransfer_Ready whatever the outcome.
        /// </summary>
        private List<PendingAttendedTransfer> pendingAttendedTransfers;
        private ILog logger;
        private int defaultRingTime;
        private SessionMode sessionMode;

        /// <summary>
        /// Static, so each new CallManager replaces the source used by every instance.
        /// </summary>
        public static OzLogSource LogSource;

        /// <summary>
        /// Resolves all collaborators from the container, then sets ring time and session mode
        /// through their setters so the defaults (60 and ForceP2P) are logged like later changes.
        /// </summary>
        public CallManager(DependencyContainer container)
        {
            routingHistory = container.Resolve<RoutingHistory>();
            sessionContainer = container.Resolve<ISessionContainerPbx>();
            routingContainer = container.Resolve<IRoutingContainer>();
            sessionFactory = container.Resolve<SessionFactory>();
            callManagerExtensions = container.Resolve<ICallManagerExtensions>();
            // Assigned to the field directly, so the DialplanProvider setter and its log entry are
            // skipped for the initial provider.
            dialplanProvider = new DefaultDialplanProvider();
            callContainer = container.Resolve<SessionCallContainer>();
            callFactory = container.Resolve<IPBXOutgoingCallFactory>();
            pendingAttendedTransfers = new List<PendingAttendedTransfer>();
            logger = LogManager.GetLogger("PBX.CallManager");
            LogSource = OzLogSource.Create("PBX.CallManager");
            this.DefaultRingTime = 60;
            this.SessionMode = SessionMode.ForceP2P;
        }

        IDialplanProvider dialplanProvider;

        /// <summary>
        /// A null value falls back to a new DefaultDialplanProvider, so this setter never leaves
        /// the field null; CallRouter and GetSessionMode read it on every routed call.
        /// </summary>
        public virtual IDialplanProvider DialplanProvider 
        {
            get { return dialplanProvider; }
            set 
            {
                if (value == null)
                {
                    dialplanProvider = new DefaultDialplanProvider();
                    LogManager.LogWithCode(logger, 83502, dialplanProvider.Name, dialplanProvider.GetHashCode());
                }
                else
                {
                    dialplanProvider = value;
                    LogManager.LogWithCode(logger, 83502, value.Name, value.GetHashCode());
                }
            }
        }

        /// <summary>
        /// Not range-checked; read on each routing to build the CallRouter, and used as the ring
        /// time for license-filtered and attended-transfer sessions.
        /// </summary>
        public virtual int DefaultRingTime
        {
            get { return defaultRingTime; }
            set 
            {
                defaultRingTime = value;
                LogManager.LogWithCode(logger, 83501, value);
                OzLogger.Log(LogSource, LogLevel.Info, "Default ring time: " + value.ToString());
            }
        }

        /// <summary>
        /// The fallback mode handed to DialplanProvider.GetSessionMode for routed sessions, and the
        /// mode used directly for license-filtered and attended-transfer sessions.
        /// </summary>
        public virtual SessionMode SessionMode
        {
            get { return sessionMode; }
            set
            {
                sessionMode = value;
                LogManager.LogWithCode(logger, 83500, value);
                OzLogger.Log(LogSource, LogLevel.Info, "Default session mode: " + value.ToString());
            }
        }

        public virtual ISessionContainer SessionContainer
        {
            get { return sessionContainer; }
        }

        /// <summary>
        /// The IBaseCall overloads accept only ISessionCall instances, throw VoIPException 10100
        /// for anything else, and forward to the typed overload.
        /// </summary>
        public void RouteCall(IBaseCall caller)
        {
            var call = caller as ISessionCall;
            if (call == null) { throw new Ozeki.Common.VoIPException(10100, "Caller cannot start session calls."); }
            this.RouteCall(call);
        }

        public void RouteCall(IBaseCall caller, Destination destination)
        {
            var call = caller as ISessionCall;
            if (call == null) { throw new Ozeki.Common.VoIPException(10100, "Caller cannot start session calls."); }
            this.RouteCall(call, destination);
        }

        public void RouteSessionCall(IBaseCall caller, string masterSessionId, string parentSessionId, string sessionId)
        {
            var call = caller as ISessionCall;
            if (call == null) { throw new Ozeki.Common.VoIPException(10100, "Caller cannot start session calls."); }
            this.RouteSessionCall(call, masterSessionId, parentSessionId, sessionId);
        }

        /// <summary>
        /// Bypasses the dialplan: the given destination is added to PreExistingRouteSet and passed
        /// to RouteWithoutDialplan, under a new master session ID on every call.
        /// </summary>
        public virtual void RouteCall(ISessionCall caller, Destination destination)
        {
            if (PreRouteCall(caller))
            {
                return;
            }

            RouteParams routeParams = RouteParams.FromSIPCall(caller);
            routeParams.IsIncomingCall = true;
            routeParams.PreExistingRouteSet.Add(destination);
            routeParams.SessionIds = new SessionIds(Ozeki.Common.UniqueIdGenerator.GenerateId());
            // A router is built per routing, so LastRouteParams describes only this call and is
            // what the result handling reads.
            var callRouter = new CallRouter(DefaultRingTime, routingContainer, DialplanProvider) { ExtensionStatusChecker = callManagerExtensions.ExtensionStatusChecker };
            var result = callRouter.RouteWithoutDialplan(routeParams, destination);
            ProcessRoutingResult(caller, result, callRouter.LastRouteParams);
        }

        /// <summary>
        /// Keeps the caller's existing session hierarchy IDs; because SessionIds is already set,
        /// the protected RouteCall does not generate a new master ID.
        /// </summary>
        public void RouteSessionCall(ISessionCall caller, string masterSessionId, string parentSessionId, string sessionId)
        {
            if (PreRouteCall(caller))
            {
                return;
            }

            RouteParams routeParams = RouteParams.FromSIPCall(caller);
            routeParams.IsIncomingCall = true;
            routeParams.SessionIds = new SessionIds(masterSessionId, parentSessionId, sessionId);
            RouteCall(caller, routeParams);
        }

        public List<Destination> GetRoutingHistory(string callID)
        {
            return routingHistory.GetRoutingHistory(callID);
        }

        public IEnumerable<ISession> ActiveSessions
        {
            get { return sessionContainer.ActiveSessions; }
        }

        /// <summary>
        /// Acts only when the license is NotActivated and a CallFilter exists. Returns true when it
        /// took over the call, either connecting it to the extension the filter chose or answering
        /// 486 when no outgoing call could be created. Returns false when the license is activated,
        /// when there is no filter, or when the filter returns null, so normal routing goes on.
        /// </summary>
        private bool IsLicenseNotActivated_CreateFilteredCall(ISessionCall caller)
        {
            if (LicenseManager.Instance.LicenseType == LicenseType.NotActivated)
            {
                if (callManagerExtensions.CallFilter == null)
                {
                    return false;
                }

                var extension = callManagerExtensions.CallFilter.FilterCall(caller);
                if (extension != null)
                {
                    var callee = callFactory.CreateOutgoingServerCall(extension, new DialParameters(caller.DialInfo));
                    if (callee == null)
                    {
                        caller.Invite.SendResponse(new InviteResponseArgs(486));
                        return true;
                    }

                    // The extension is told of the call before the session starts; the session
                    // gets null SessionIds and the default ring time instead of dialplan values.
                    extension.OnCalled(callee, new IncomingCallParams());
                    CreateAndStartSession(caller, callee, this.SessionMode, this.DefaultRingTime, null);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Normal entry for a new incoming call; logs a banner with the call ID before routing
        /// through the dialplan.
        /// </summary>
        public void RouteCall(ISessionCall caller)
        {
            if (PreRouteCall(caller))
            {
                return;
            }

            RouteParams routeParams = RouteParams.FromSIPCall(caller);
            routeParams.IsIncomingCall = true;

            OzLogger.Log(LogSource,LogLevel.Info, "[Call router]", "-------------[" + caller.CallID + "]------------\r\n" + "New call created by " + caller.ToString() + "; " + routeParams.ToString());
            RouteCall(caller, routeParams);
        }

        /// <summary>
        /// Shared step for new calls, session calls, legs routed again after failure, redirections
        /// and blind transfers. Example: a new incoming call arrives with null SessionIds and gets
        /// a fresh master ID here, while a leg routed again from SessionStateChanged already
        /// carries its master and parent IDs and keeps them.
        /// </summary>
        protected virtual void RouteCall(ISessionCall caller, RouteParams routeParams)
        {
            if (routeParams.SessionIds == null)
            {
                var masterSessionId = Ozeki.Common.UniqueIdGenerator.GenerateId();
                routeParams.SessionIds = new SessionIds(masterSessionId);
            }

            var callRouter = new CallRouter(this.DefaultRingTime, routingContainer, this.DialplanProvider) { ExtensionStatusChecker = callManagerExtensions.ExtensionStatusChecker };
            var result = callRouter.Route(routeParams);
            OzLogger.Log(LogSource, LogLevel.Info, "[Call router] Routing result for call ID:" + caller.CallID +"; " + result.ToString());
            ProcessRoutingResult(caller, result, callRouter.LastRouteParams);
        }

        /// <summary>
        /// For NotFound and NotAvailable a default error is set only when the router left none, so
        /// a code chosen during routing wins over the default.
        /// </summary>
        private void ProcessRoutingResult(ISessionCall caller, RoutingResult result, RouteParams lastRouteParams)
        {
            switch (result.Status)
            {
                case RoutingResultStatus.Connect:
                    StartSession(caller, result, lastRouteParams);
                    
                    break;
                case RoutingResultStatus.ExtensionNotFound:
                    OzLogger.Log(LogSource,LogLevel.Info, "[Call router] Disconnecting call. Extension not found. Call ID:" + caller.CallID + ";");
                    if (lastRouteParams.Error == null)
                    {
                        lastRouteParams.Error = new RoutingErrorResponse(ResponseCodes.NotFound);
                    }

                    DisconnectIncomingCall(caller, lastRouteParams);
                    break;

                case RoutingResultStatus.ExtensionNotAvailable:
                    OzLogger.Log(LogSource, LogLevel.Info, "[Call router] Disconnecting call. Extension not available. Call ID:" + caller.CallID + ";");
                    if (lastRouteParams.Error == null)
                    {
                        lastRouteParams.Error = new RoutingErrorResponse(ResponseCodes.TemporarilyUnavailable);
                    }

                    DisconnectIncomingCall(caller, lastRouteParams);
                    break;

                case RoutingResultStatus.Redirection:
                    OzLogger.Log(LogSource,LogLevel.Info, "[Call router] Redirecting call. Call ID:" + caller.CallID + ";");
                    var redirectDest = result.DialplanResult as RedirectDestination;
                    DisconnectRedirection(caller, lastRouteParams, redirectDest);
                    break;

                case RoutingResultStatus.Reject:
                    OzLogger.Log(LogSource,LogLevel.Info, "[Call router] Rejecting call. Call ID:" + caller.CallID + ";");
                    var rejectDest = result.DialplanResult as RejectDestination;
                    DisconnectForceReject(caller, lastRouteParams, rejectDest);
                    break;

                default:
                    OzLogger.Log(LogSource,LogLevel.Info, "[Call router] Disconnecting call. General error. Call ID:" + caller.CallID + ";");
                    // Any other status goes out with whatever error the router set, or NotFound as
                    // applied later in the disconnect path.
                    DisconnectIncomingCall(caller, lastRouteParams);
                    break;
            }
        }

        /// <summary>
        /// A SIP extension with no InstanceInfo is treated as not registered and the caller is
        /// disconnected; every other extension type gets a virtual session.
        /// </summary>
        private void StartSession(ISessionCall caller, RoutingResult result, RouteParams routeParams)
        {
            var sipExtension = result.DestinationExtension as IPBXSIPClient;
            if (sipExtension != null)
            {
                if(sipExtension.InstanceInfo == null)
                {
                    OzLogger.Log(LogSource, LogLevel.Info, "[Call router] Disconnecting call. Destination extension not registered. Call ID:" + caller.CallID + ";");
                    DisconnectIncomingCall(caller, routeParams);
                    return;
                }

                OzLogger.Log(LogSource,LogLevel.Info, "[Call router] Starting SIP session. Call ID:" + caller.CallID + ";");
                StartSIPSession(caller, sipExtension, result, routeParams);
            }
            else
            {
                OzLogger.Log(LogSource,LogLevel.Info, "[Call router] Starting virtual session. Call ID:" + caller.CallID + ";");
                StartVirtualSession(caller, result.DestinationExtension, result, routeParams);
            }
        }

        /// <summary>
        /// Creates a server-side call to a non-SIP extension, starts the session with the dialplan
        /// destination's ring time, and only then lets an IExtension accept the call and answer
        /// Ringing.
        /// </summary>
        private void StartVirtualSession(ISessionCall caller, IExtensionBase extension, RoutingResult result, RouteParams routeParams)
        {
            var dialParams = new DialParameters(result.CalleeDialInfo);
            var callee = callFactory.CreateOutgoingServerCall(result.DestinationExtension, dialParams);
            if (callee == null)
            {
                this.DisconnectIncomingCall(caller, routeParams);
                return;
            }
            var sessionMode = DialplanProvider.GetSessionMode(caller, callee, this.SessionMode);
            CreateAndStartSession(caller, callee, sessionMode, result.DialplanDestination.RingTime, routeParams.SessionIds);

            var epForAcceptCall = extension as IExtension;
            if (epForAcceptCall != null)
            {
                // The extension receives the route details, the dialplan's additional parameters
                // and the caller's active media types.
                var incomingCallParams = IncomingCallParams.FromRouteInfo(result, routeParams);
                incomingCallParams.AdditionalParameters = result.DialplanDestination.AdditionalParameters;
                incomingCallParams.SupportedMediaTypes = caller.MediaDescription.ActiveMediaTypes;
                epForAcceptCall.OnCalled(callee, incomingCallParams);
                callee.Respond(ResponseCodes.Ringing);
            }
        }

        /// <summary>
        /// Returns true when routing must stop: a null caller is ignored without a response, and a
        /// call handled by license filtering needs no routing.
        /// </summary>
        private bool PreRouteCall(ISessionCall caller)
        {
            if (caller == null)
            {
                return true;
            }

            if (IsLicenseNotActivated_CreateFilteredCall(caller))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Creates an outgoing SIP call to the registered extension and informs the extension of
        /// callee and caller before the session mode is chosen and the session started.
        /// </summary>
        private void StartSIPSession(ISessionCall caller, IPBXSIPClient sipExtension, RoutingResult result, RouteParams routeParams)
        {
            var dialParams = new DialParameters(result.CalleeDialInfo);
            var callee = callFactory.CreateOutgoingSIPCall(sipExtension, dialParams);
            if(callee == null)
            {
                OzLogger.Log(LogSource,LogLevel.Info, "[Call router] Disconnection session. Could not find called extension. Call ID:" + caller.CallID + ";");
                this.DisconnectIncomingCall(caller, routeParams);
                return;
            }
            sipExtension.OnCalled(callee, caller);
            SessionMode sessionMode = DialplanProvider.GetSessionMode(caller, callee, this.SessionMode);
            OzLogger.Log(LogSource,LogLevel.Info, "[Call router] Connecting extensions (" + OzA_NiceTypeName.Get(sessionMode) + "): " + caller.ToString() + " -> " + callee.ToString() + " . Call ID:" + caller.CallID + ";");
            CreateAndStartSession(caller, callee, sessionMode, result.DialplanDestination.RingTime, routeParams.SessionIds);
        }

        /// <summary>
        /// Builds an error session and starts it with the redirection target and reason phrase, so
        /// the caller gets a redirect instead of an error code.
        /// </summary>
        private void DisconnectRedirection(ISessionCall caller, RouteParams routeParams, RedirectDestination redirectDest)
        {
            var errorSession = CreateErrorSession(caller, routeParams);
            if(errorSession != null)
            {
                errorSession.StartWithRedirection(redirectDest.RedirectionInfo, redirectDest.ReasonPhrase);
            }
        }

        /// <summary>
        /// A positive status code from the reject destination replaces any earlier error; if none
        /// was set either way, BusyHere is used. Example: StatusCode 0 with no prior error yields
        /// BusyHere.
        /// </summary>
        private void DisconnectForceReject(ISessionCall caller, RouteParams routeParams, RejectDestination disconnectParams)
        {
            if (disconnectParams.StatusCode > 0)
            {
                routeParams.Error = new RoutingErrorResponse(disconnectParams.StatusCode, disconnectParams.ReasonPhrase);
            }

            if (routeParams.Error == null)
            {
                routeParams.Error = new RoutingErrorResponse(ResponseCodes.BusyHere);
            }

            DisconnectIncomingCall(caller, routeParams);
        }

        /// <summary>
        /// For a transferred call the error is first reported to the transfer, then handling
        /// continues to SendErrorResponseToCaller. An incoming call instead gets an error session
        /// started with the error (NotFound by default) and returns; other calls also fall through
        /// to SendErrorResponseToCaller.
        /// </summary>
        private void DisconnectIncomingCall(ISessionCall caller, RouteParams routeParams)
        {
            if(routeParams.IsTransferredCall)
            {
                NotifyError(caller, routeParams.Error, routeParams.SessionIds.SessionId);
            }
            else if (routeParams.IsIncomingCall)
            {
                if (routeParams.Error == null)
                {
                    routeParams.Error = new RoutingErrorResponse(ResponseCodes.NotFound);
                }

                var errorSession = CreateErrorSession(caller, routeParams);
                if(errorSession != null)
                {
                    errorSession.StartWithError(routeParams.Error.ToInviteResponseArgs());
                    NotifyError(caller, routeParams.Error, routeParams.SessionIds.SessionId);
                    return;
                }
            }

            SendErrorResponseToCaller(caller, routeParams);
        }

        /// <summary>
        /// A NoAnswer route state always turns the error into TemporarilyUnavailable, even if one
        /// was set; otherwise NotFound fills a missing error.
        /// </summary>
        private void SendErrorResponseToCaller(ISessionCall caller, RouteParams routeParams)
        {
            if(routeParams.RouteState == RoutingState.NoAnswer)
            {
                routeParams.Error = new RoutingErrorResponse(ResponseCodes.TemporarilyUnavailable);
            }

            if (routeParams.Error == null)
            {
                routeParams.Error = new RoutingErrorResponse(ResponseCodes.NotFound);
            }

            var args = routeParams.Error.ToInviteResponseArgs();
            // A final INVITE response is sent only while the caller is still in setup or ringing;
            // after that the error is only reported and the call may be ended with BYE.
            if (caller.CallState.IsInSetupCall() || caller.CallState.IsRinging())
            {
                caller.Invite.SendResponse(args);
            }

            NotifyError(caller, routeParams.Error, routeParams.SessionIds.SessionId);
        }

        /// <summary>
        /// A null error does nothing. Otherwise the status code is mapped to a transfer state for
        /// sessions transferring the caller's call, and the caller gets a BYE only when no internal
        /// session still uses it, so a caller kept in another session is not hung up.
        /// </summary>
        private void NotifyError(ISessionCall caller, RoutingErrorResponse error, string sessionId)
        {
            if(error == null)
            {
                return;
            }

            var transferState = TransferStateEx.FromStatusCode(error.StatusCode);
            NotifyTransferState(sessionId, caller.CallID, null, transferState);
            if(!sessionContainer.GetInternalSessions(caller).Any())
            {
                caller.Bye.SendBye();
            }
        }

        /// <summary>
        /// Returns true when the session was started; if the container refuses it, the session is
        /// neither registered nor started and false is returned.
        /// </summary>
        public bool CreateAndStartSession(ISessionCall caller, ISessionCall callee, SessionMode sMode, int ringTime, SessionIds sessionIds = null)
        {
            var session = sessionFactory.CreateSession(caller, callee, sMode, sessionIds, ringTime);
            // Skip adding sessions to license EP so that there can multiple running concurrently
            if (callee.Owner is LicenseExtension)
            {
                session.Start();
                return true;
            }

            // Registering before Start means handlers are in place before the session can raise
            // state changes.
            bool addResult = this.AddSession(session);
            if (addResult)
            {
                session.Start();
            }
            return addResult;
        }

        /// <summary>
        /// TryAddSession is the gate: only on success are events subscribed, both calls registered
        /// and SessionCreated raised; on failure nothing is changed.
        /// </summary>
        private bool AddSession(CallSession session)
        {
            if (sessionContainer.TryAddSession(session))
            {
                SubscribeSessionEvents(session);
                callContainer.AddSIPCall(session.Caller);
                callContainer.AddSIPCall(session.Callee);
                OnSessionCreated(session);
                return true;
            }
            return false;
        }

        private void SubscribeSessionEvents(CallSession session)
        {
            session.SessionStateChanged += this.SessionStateChanged;
            session.AttendedTransferRequest += this.PerformAttendedTransfer;
            session.BlindTransferRequest += this.PerformBlindTransfer;
            session.Closed += this.Session_Closed;
        }

        /// <summary>
        /// Closed stays subscribed so SessionClosed is still raised after the session is removed;
        /// Session_Closed unsubscribes itself.
        /// </summary>
        private void UnsubscribeSessionEvents(CallSession session)
        {
            session.SessionStateChanged -= this.SessionStateChanged;
            session.AttendedTransferRequest -= this.PerformAttendedTransfer;
            session.BlindTransferRequest -= this.PerformBlindTransfer;
        }

        /// <summary>
        /// Returns what the session container's Exists gives for the session.
        /// </summary>
        internal CallSession SessionExists(ISession session)
        {
            return sessionContainer.Exists(session);
        }

        /// <summary>
        /// Raised for sessions added through AddSession and also for error sessions, which are
        /// never added to the container.
        /// </summary>
        public event EventHandler<VoIPEventArgs<ISession>> SessionCreated;
        private void OnSessionCreated(CallSession session)
        {
            // Copying the delegate to a local keeps it from becoming null between the check and
            // the call.
            var handler = this.SessionCreated;
            if (handler != null) { handler(this, new VoIPEventArgs<ISession>(session)); }
        }

        /// <summary>
        /// The callee is a server call to a NotFoundExtension for the dialed number, with ForceP2P
        /// and a fixed ring time of 60. The session is not added to the container and only Closed
        /// is subscribed, so its state changes are never routed again.
        /// </summary>
        private CallSession CreateErrorSession(ISessionCall caller, RouteParams routeParams)
        {
            var dummyEp = new NotFoundExtension(routeParams.DialInfo.Dialed);
            var dialParams = new DialParameters(routeParams.DialInfo);
            var calle = callFactory.CreateOutgoingServerCall(dummyEp, dialParams);
            var session = sessionFactory.CreateSession(caller, calle, SessionMode.ForceP2P, routeParams.SessionIds, 60);
            OnSessionCreated(session);
            session.Closed += this.Session_Closed;
            return session;
        }

        /// <summary>
        /// InCall marks any transfer that led to this session as completed. An ended session is
        /// removed first; then attended-transfer failures close the related sessions, and other
        /// ended sessions that did not finish normally are routed again.
        /// </summary>
        private void SessionStateChanged(object sender, SessionStateChangeEventArgs e)
        {
            CallSession session = (CallSession)sender;
            if (session.SessionState == SessionState.InCall)
            {
                NotifyTransferState(session, TransferState.Completed);
            }
            else if (session.SessionState.IsSessionEnded())
            {
                RemoveSession(session);
                // In an attended transfer, the callee hanging up ends every session that shares
                // this caller's call ID.
                if (e.SessionState == SessionState.CalleeHungUp && session.Transfer != null && session.Transfer.TransferType == TransferType.AttendedTransfer)
                {
                    CloseAllSessions(session);
                }

                // A session created by an attended transfer that ends with an error also closes
                // all related sessions instead of being routed again.
                if (e.SessionState.IsSessionEndedWithError() && session.SessionCreationMode == SessionCreationMode.AttendedTransfer)
                {
                    CloseAllSessions(session);
                }
                else
                {
                    // These end states are final, so there is nothing to route again.
                    if (session.SessionState.IsCompleted() || session.SessionState.IsTransferEnded() ||
                        session.SessionState == SessionState.Aborted ||
                        e.SessionState == SessionState.Cancelled)
                    {
                        return;
                    }

                    // Error stays the state for any session state not listed in the switch below.
                    RoutingState routingState = RoutingState.Error;
                    var routeError = new RoutingErrorResponse(e.StatusCode, e.ReasonPhrase);
                   
                    // Keeps master and parent IDs with no session ID, so the routed-again leg
                    // stays in the same hierarchy.
                    SessionIds sessionIds = new SessionIds(session.MasterSessionID, session.ParentSessionID,
                        null);
                    switch (e.SessionState)
                    {
                        // Redirection routes toward the new target instead of going through the
                        // fallback below.
                        case SessionState.Redirected:
                            PerformRedirection(session, session.RedirectionInfo);
                            return;
                        case SessionState.NotFound:
                            routingState = RoutingState.NotFound;
                            break;
                        case SessionState.Busy:
                            routingState = RoutingState.Busy;
                            break;
                        case SessionState.NotAnswered:
                            routingState = RoutingState.NoAnswer;
                            break;
                    }

                    LogManager.LogWithCode(logger, 83522, session.SessionID);
                    // The destination that just failed is given both as PrevDialedDestination and
                    // in PreExistingRouteSet, together with the failure state and the SIP code and
                    // phrase from the event.
                    Destination prevDest = new Destination(session.Callee.Owner.ExtensionID) { DialInfo = session.Callee.DialInfo };
                    RouteParams routeParams = RouteParams.FromSIPCall(session.Caller);
                    routeParams.SessionIds = sessionIds;
                    routeParams.RouteState = routingState;
                    routeParams.Error = routeError;
                    routeParams.PrevDialedDestination = prevDest;
                    routeParams.PreExistingRouteSet.Add(prevDest);
                    RouteCall(session.Caller, routeParams);
                }
            }
        }

        /// <summary>
        /// Routes the caller toward the redirection target inside the same master and parent
        /// session. Missing redirection info ends the caller with TemporarilyUnavailable. BusyHere
        /// is preset as the error, so if the target then cannot be found, ProcessRoutingResult
        /// keeps BusyHere instead of setting NotFound.
        /// </summary>
        private void PerformRedirection(CallSession session, RedirectionInfo redirectionInfo)
        {
            LogManager.LogWithCode(logger, 83519, session.SessionID, redirectionInfo);
            var routeParams = RouteParams.FromSIPCall(session.Caller);
            routeParams.SessionIds = new SessionIds(session.MasterSessionID, session.ParentSessionID, null);
            routeParams.RouteState = RoutingState.Calling;
            routeParams.IsIncomingCall = true;
            if (redirectionInfo == null)
            {
                routeParams.Error = new RoutingErrorResponse(ResponseCodes.TemporarilyUnavailable);
                DisconnectIncomingCall(session.Caller, routeParams);
                return;
            }

            routeParams.Error = new RoutingErrorResponse(ResponseCodes.BusyHere);
            routeParams.Dialed = new Destination(ExDialInfo.Create(redirectionInfo.Target, redirectionInfo.TargetSIPAddress));
            routeParams.PreExistingRouteSet.Add(new Destination(session.Callee.Owner.ExtensionID) { DialInfo = session.Callee.DialInfo });
            RouteCall(session.Caller, routeParams);
        }

        /// <summary>
        /// Lets a TransferFilter veto the transfer, then accepts it and reports Trying. The target
        /// call's internal session must exist, or the transfer fails. If both sessions are already
        /// Transferring, the new session starts at once; otherwise the transfer waits as pending
        /// until it signals Ready.
        /// </summary>
        private void PerformAttendedTransfer(object sender, SessionAttendedTransferEventArgs e)
        {
            CallSession session = (CallSession)sender;
            var sessionLogger = LogManager.GetLogger(string.Format("{0}.{1}", "PBX.Session", session.SessionID));
            LogManager.LogWithCode(logger, 83517, session.SessionID, e.Transferor.Owner.ExtensionID, e.Transferee.Owner.ExtensionID, e.Target.Owner.ExtensionID);

            if (callManagerExtensions.TransferFilter != null)
            {
                if (!callManagerExtensions.TransferFilter.IsAttendedTransferAllowed(session, e))
                {
                    LogManager.LogWithCode(sessionLogger, 83516);
                    session.RejectTransfer();
                    return;
                }
            }

            session.AcceptTransfer();
            session.NotifyTransferState(TransferState.Trying);

            var target = sessionContainer.GetInternalSession(e.Target);
            if (target == null)
            {
                session.NotifyTransferState(TransferState.Failed);
                return;
            }

            if (session.SessionState == SessionState.Transferring && target.SessionState == SessionState.Transferring)
            {
                StartAttendedSession(session, target, e);
                return;
            }

            PendingAttendedTransfer attendedTransfer = new PendingAttendedTransfer(session, target, e);
            this.pendingAttendedTransfers.Add(attendedTransfer);
            // The pending entry is stored before subscribing, and the Ready handler removes it
            // again.
            attendedTransfer.Ready += this.pendingAttendedTransfer_Ready;
        }

        /// <summary>
        /// Unsubscribes and forgets the pending transfer in every case; the new session starts only
        /// when the event carries true.
        /// </summary>
        private void pendingAttendedTransfer_Ready(object sender, Ozeki.Common.GenericEventArgs<bool> e)
        {
            PendingAttendedTransfer attendedTransfer = sender as PendingAttendedTransfer;
            attendedTransfer.Ready -= this.pendingAttendedTransfer_Ready;
            pendingAttendedTransfers.Remove(attendedTransfer);
            if (!e.Item)
                return;

            StartAttendedSession(attendedTransfer.TransferorSession, attendedTransfer.TransfereeSession, attendedTransfer.Transfer);
        }

        /// <summary>
        /// Connects transferee to target in a new session that keeps the transferor's master ID and
        /// records both the transferor and transferee session IDs, using the default session mode
        /// and ring time instead of dialplan values.
        /// </summary>
        private void StartAttendedSession(CallSession transferorSession, CallSession transfereeSession, SessionAttendedTransferEventArgs e)
        {
            var masterSessionId = transferorSession.MasterSessionID;
            SessionIds sessionIds = new SessionIds(masterSessionId, null, null, transferorSession.SessionID, transfereeSession.SessionID);
            this.CreateAndStartSession(e.Transferee, e.Target, this.SessionMode, this.DefaultRingTime, sessionIds);
        }
       
        /// <summary>
        /// Uses both the caller and callee call IDs of the session to find the transfers it belongs
        /// to.
        /// </summary>
        private void NotifyTransferState(CallSession attendedSession, TransferState transferState)
        {
            string callerCallID = attendedSession.CallerInfo.CallID;
            string calleeCallID = attendedSession.CalleeInfo.CallID;
            NotifyTransferState(attendedSession.SessionID, callerCallID, calleeCallID, transferState);
        }

        /// <summary>
        /// Updates every transferring session matching the call IDs; more than one match is logged
        /// with its count, and null entries are skipped.
        /// </summary>
        private void NotifyTransferState(string sessionID, string callerCallID, string calleeCallID, TransferState transferState)
        {
            var sessionLogger = LogManager.GetLogger(string.Format("{0}.{1}", "PBX.Session", sessionID));
            var transferInfos = sessionContainer.GetTransferringSessions(callerCallID, calleeCallID).ToList();
            if (transferInfos.Count > 1)
            {
                LogManager.LogWithCode(sessionLogger, 83514, transferInfos.Count);
            }
            foreach(var sess in transferInfos)
            {
                if(sess != null)
                {
                    sess.NotifyTransferState(transferState);
                }
            }
        }

        /// <summary>
        /// Rejects the transfer when the target is missing, has neither a number nor a SIP address,
        /// is refused by the TransferFilter, or yields no dial info. Otherwise it accepts, reports
        /// Trying and routes the transferee as a new caller. The RouteParams name the transferor's
        /// extension as source and carry the transferring session's ID, so routing results can be
        /// reported back to that transfer.
        /// </summary>
        private void PerformBlindTransfer(object sender, SessionBlindTransferEventArgs e)
        {
            CallSession session = (CallSession)sender;
            if(e.Target == null)
            {
                session.RejectTransfer();
                return;
            }

            if(string.IsNullOrEmpty(e.Target.Target) && e.Target.TargetSIPAddress == null)
            {
                session.RejectTransfer();
                return;
            }

            var sessionLogger = LogManager.GetLogger(string.Format("{0}.{1}", "PBX.Session", session.SessionID));
            LogManager.LogWithCode(logger, 83518, session.SessionID, e.Transferor.Owner.ExtensionID, e.Transferee.Owner.ExtensionID, e.Target);

            if (callManagerExtensions.TransferFilter != null)
            {
                if (!callManagerExtensions.TransferFilter.IsBlindTransferAllowed(session, e))
                {
                    LogManager.LogWithCode(sessionLogger, 83515);
                    session.RejectTransfer();
                    return;
                }
            }

            DialInfo dialInf = e.GetDialInfo();
            if(dialInf == null)
            {
                session.RejectTransfer();
                return;
            }

            session.AcceptTransfer();
            NotifyTransferState(session, TransferState.Trying);
            var routeParams = new RouteParams();
            routeParams.Dialed = new Destination(dialInf);
            routeParams.RouteState = RoutingState.Calling;
            routeParams.SessionIds = new SessionIds(session.MasterSessionID, null, null, session.SessionID);
            routeParams.SourceExtension = e.Transferor.Owner;
            routeParams.SourceInitialDialInfo = dialInf;
            routeParams.Transferee = e.Transferee;
            RouteCall(e.Transferee, routeParams);
        }

        /// <summary>
        /// Reports the transfer as failed, then removes every internal session keyed by the main
        /// session's caller call ID from both containers.
        /// </summary>
        private void CloseAllSessions(CallSession mainSession)
        {
            NotifyTransferState(mainSession, TransferState.Failed);
            List<CallSession> sessions = sessionContainer.GetInternalSessions(mainSession.CallerInfo.CallID).ToList();
            foreach (var session in sessions)
            {
                RemoveSession(session);
            }
        }

        /// <summary>
        /// Each call leaves the call container only when no remaining active session has it as
        /// caller or callee. Example: a transferee that is in sessions A and B stays registered
        /// when A is removed, because B still refers to it.
        /// </summary>
        private void RemoveSession(CallSession session)
        {
            UnsubscribeSessionEvents(session);
            sessionContainer.TryRemoveSession(session);
            if (sessionContainer.ActiveSessions.Count(sess => sess.CallerInfo.CallID == session.Caller.CallID ||
                                                              sess.CalleeInfo.CallID == session.Caller.CallID) == 0)
            {
                callContainer.RemoveSIPCall(session.Caller);
            }

            if (sessionContainer.ActiveSessions.Count(sess => sess.CallerInfo.CallID == session.Callee.CallID ||
                                                              sess.CalleeInfo.CallID == session.Callee.CallID) == 0)
            {
                callContainer.RemoveSIPCall(session.Callee);
            }
        }

        /// <summary>
        /// Unsubscribes itself so SessionClosed is raised once per session, for both registered
        /// sessions and error sessions.
        /// </summary>
        private void Session_Closed(object sender, EventArgs e)
        {
            var session = sender as CallSession;
            session.Closed -= this.Session_Closed;
            OnSessionClosed(session);
        }

        public event EventHandler<VoIPEventArgs<ISession>> SessionClosed;
        private void OnSessionClosed(CallSession session)
        {
            var handler = SessionClosed;
            if (handler != null) { handler(this, new VoIPEventArgs<ISession>(session)); }
        }
    }
}
