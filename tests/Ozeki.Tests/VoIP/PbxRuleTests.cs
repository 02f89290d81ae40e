/*
 * Tests the PBX's call routing with in-memory test doubles: a bare extension, a dial plan that
 * answers from a lambda and records every question, and an extension container filled from a list
 * of IDs. The routing tests call CallRouter directly and read its RoutingResult, its
 * LastRouteParams and the RoutingHistory that the router shares with the container. The later
 * tests build a whole PBXComposition on loopback ports, add extensions that answer on their own,
 * and wait on SessionCreated events through PhoneLineJobTests.Next. The last two tests drive one
 * CallSession by hand through SetSessionState to check its state rules and its talk time.
 */
using System.Collections.Concurrent;
using Ozeki.Network;
using Ozeki.VoIP;
using Xunit;

namespace Ozeki.Tests.VoIP
{
    /// <summary>
    /// The PBX's routing rules: the default dial plan, re-routing while a destination is not
    /// found, not found against not available, the dial plan's redirect and reject, the limit of
    /// attempts and the routing history.
    /// </summary>
    public class PbxRuleTests
    {
        /// <summary>
        /// Has an ID and nothing else: messages are dropped, so the router can find it, but it
        /// never answers a call.
        /// </summary>
        private sealed class Extension : IExtensionBase
        {
            public Extension(string id) { ExtensionID = id; }
            public string ExtensionID { get; }
            public string Type => "test";
            public void OnMessageReceived(Message message) { }
        }

        /// <summary>A dial plan that answers from a function of the route info.</summary>
        private sealed class Dialplan : IDialplanProvider
        {
            /// <summary>
            /// The lambda picks every answer; Asked keeps each RouteInfo in the order it was asked,
            /// so a test can count the questions and see what a later question carried.
            /// </summary>
            private readonly Func<RouteInfo, IDialplanResult> _rule;
            public Dialplan(Func<RouteInfo, IDialplanResult> rule) { _rule = rule; }
            public List<RouteInfo> Asked { get; } = new List<RouteInfo>();
            public string Name => "test";
            /// <summary>
            /// The question is recorded before the rule runs, so a rule that throws still shows up
            /// in Asked.
            /// </summary>
            public IDialplanResult GetDestination(RouteInfo routeInfo) { Asked.Add(routeInfo); return _rule(routeInfo); }
            public SessionMode GetSessionMode(IBaseCall caller, IBaseCall callee, SessionMode defaultSessionMode) => defaultSessionMode;
        }

        /// <summary>
        /// Each container gets its own RoutingHistory, so call IDs reused across tests never share
        /// a history. The result of TryAddExtension is ignored, so a repeated ID does not fail
        /// here.
        /// </summary>
        private static ExtensionContainer Extensions(params string[] ids)
        {
            var container = new ExtensionContainer(new RoutingHistory());
            foreach (string id in ids)
            {
                container.TryAddExtension(new Extension(id));
            }
            return container;
        }

        private static RouteParams Call(string callID, string dialed)
        {
            return new RouteParams
            {
                CallID = callID,
                Dialed = new Destination(new DialInfo(new SIPAddress(dialed, "127.0.0.1"), "100")),
                IsIncomingCall = true,
            };
        }

        [Fact]
        public void DefaultDialplanConnectsTheDialedExtensionAndOnlyANewCall()
        {
            var extensions = Extensions("200");
            // The 25 given here comes back as the destination's RingTime below, so the router
            // fills in this value for the default dial plan's destinations.
            var router = new CallRouter(25, extensions, new DefaultDialplanProvider());

            RoutingResult result = router.Route(Call("c1", "200"));
            Assert.Equal(RoutingResultStatus.Connect, result.Status);
            Assert.Equal("200", result.DestinationExtension.ExtensionID);
            Assert.Equal(25, result.DialplanDestination.RingTime);
            Assert.Equal("200", result.CalleeDialInfo.Dialed);

            // 201 is not in the container: the router reports not found, leaves a 404 in
            // LastRouteParams and still adds 201 to the call's history.
            RoutingResult unknown = router.Route(Call("c2", "201"));
            Assert.Equal(RoutingResultStatus.ExtensionNotFound, unknown.Status);
            Assert.Equal(404, router.LastRouteParams.Error.StatusCode);
            Assert.Equal(new[] { "201" }, extensions.RoutingHistory.GetRoutingHistory("c2").Select(d => d.ExtensionID));

            // A re-route after busy or no answer: the default dial plan has nothing more, and the
            // destination that was found and failed is "not available", not "not found".
            var busy = Call("c3", "200");
            // The call comes back from a destination that was found, so the result is not
            // available, and the 486 it carried stays in LastRouteParams instead of turning into a
            // 404.
            busy.RouteState = RoutingState.Busy;
            busy.Error = new RoutingErrorResponse(486);
            Assert.Equal(RoutingResultStatus.ExtensionNotAvailable, router.Route(busy).Status);
            Assert.Equal(486, router.LastRouteParams.Error.StatusCode);
            // No error object is set this time, but NoAnswer alone is still enough for not
            // available.
            var noAnswer = Call("c4", "200");
            noAnswer.RouteState = RoutingState.NoAnswer;
            Assert.Equal(RoutingResultStatus.ExtensionNotAvailable, router.Route(noAnswer).Status);
        }

        [Fact]
        public void NotFoundDestinationIsReroutedWithTheFailureUntilOneConnects()
        {
            var extensions = Extensions("300");
            // On the first question the plan passes the dialed 201 through; once told NotFound it
            // names 300. So the plan is asked twice: 201 fails with 404, then 300 connects.
            var dialplan = new Dialplan(info => info.RouteState == RoutingState.NotFound ? new Destination("300") : info.Dialed);
            var router = new CallRouter(60, extensions, dialplan);

            RoutingResult result = router.Route(Call("c1", "201"));

            Assert.Equal(RoutingResultStatus.Connect, result.Status);
            Assert.Equal("300", result.DestinationExtension.ExtensionID);
            // The second question tells the dial plan what failed and how.
            Assert.Equal(2, dialplan.Asked.Count);
            Assert.Equal(RoutingState.NotFound, dialplan.Asked[1].RouteState);
            Assert.Equal("201", dialplan.Asked[1].PrevDialedDestination.ExtensionID);
            Assert.Equal(404, dialplan.Asked[1].Error.StatusCode);
            // A newly built Destination is found in the set, so this check depends on Destination
            // comparing by value.
            Assert.Contains(new Destination("201"), dialplan.Asked[1].PreExistingRouteSet);
            Assert.Equal(new[] { "201", "300" }, extensions.RoutingHistory.GetRoutingHistory("c1").Select(d => d.ExtensionID));
            // The callee is told what the caller dialed when the dial plan names no dial info.
            Assert.Equal("201", result.CalleeDialInfo.Dialed);
        }

        [Fact]
        public void DialplanRejectAndRouteLimitEndRouting()
        {
            // The plan returns this same reject for every question, and the router hands it back
            // as it is.
            var reject = new RejectDestination(603, "Decline");
            var router = new CallRouter(60, Extensions("200"), new Dialplan(info => reject));
            RoutingResult result = router.Route(Call("c1", "200"));
            Assert.Equal(RoutingResultStatus.Reject, result.Status);
            Assert.Same(reject, result.DialplanResult);

            // A dial plan that keeps naming missing extensions is asked a bounded number of times.
            int next = 0;
            // next++ names "90", "91", and so on, and the container is empty, so every destination
            // fails. The count shows that routing stops after exactly MaxAttempts questions.
            var endless = new Dialplan(info => new Destination("9" + next++));
            var limited = new CallRouter(60, Extensions(), endless);
            Assert.Equal(RoutingResultStatus.ExtensionNotFound, limited.Route(Call("c2", "900")).Status);
            Assert.Equal(CallRouter.MaxAttempts, endless.Asked.Count);
        }

        [Fact]
        public void ExtensionFactory_ClientAtItsLinesAddress_IDTakenOnce_UnregisteredIsNotFound()
        {
            var extensions = Extensions();
            // The factory and the router share one container, so a registered client can be routed
            // to at once and stops being routable once it is removed.
            IExtensionFactory factory = new SIPExtensionFactory(extensions);
            var router = new CallRouter(25, extensions, new DefaultDialplanProvider());
            var bob = new SIPAddress("bob", "127.0.0.1:5070");
            // A line configuration without a SIP account gives no extension at all.
            Assert.Null(factory.CreateSIPClientExtension("200", new PhoneLineConfiguration((SIPAccount)null)));

            ISIPClientExtension client = factory.CreateSIPClientExtension("200", new DirectIPPhoneLineConfig("127.0.0.1", 5070, bob, TransportType.Udp));
            Assert.True(factory.RegisterSIPClientExtension(client));
            // A second client with the taken ID 200 is refused even though it is on another port
            // (5071), and it leaves no registration behind.
            Assert.False(factory.RegisterSIPClientExtension(factory.CreateSIPClientExtension("200", new DirectIPPhoneLineConfig("127.0.0.1", 5071))));
            Assert.Equal(new[] { client }, factory.GetRegistrations(bob));
            Assert.Equal(0, factory.GetRegistrationCount(new SIPAddress("bob", "127.0.0.1:5071")));
            Assert.Same(client, router.Route(Call("c1", "200")).DestinationExtension);

            // Unregistering removes the registration and the routing entry together, so the next
            // call to 200 is not found.
            Assert.True(factory.UnregisterSIPClientExtension(client));
            Assert.Equal(0, factory.GetRegistrationCount(bob));
            Assert.Equal(RoutingResultStatus.ExtensionNotFound, router.Route(Call("c2", "200")).Status);
        }

        [Fact]
        public void RouteWithoutDialplanGoesToTheGivenDestinationOnly()
        {
            var extensions = Extensions("200", "300");
            var dialplan = new Dialplan(info => new Destination("300"));
            var router = new CallRouter(60, extensions, dialplan);

            // 999 is dialed and the plan would say 300, but the given 200 is connected and the
            // plan is never asked.
            RoutingResult result = router.RouteWithoutDialplan(Call("c1", "999"), new Destination("200"));
            Assert.Equal(RoutingResultStatus.Connect, result.Status);
            Assert.Equal("200", result.DestinationExtension.ExtensionID);
            Assert.Empty(dialplan.Asked);

            // A missing destination that was given directly is not replaced: the call is not
            // found, and 201 is still recorded in its history.
            Assert.Equal(RoutingResultStatus.ExtensionNotFound, router.RouteWithoutDialplan(Call("c2", "999"), new Destination("201")).Status);
            Assert.Equal(new[] { "201" }, extensions.RoutingHistory.GetRoutingHistory("c2").Select(d => d.ExtensionID));
        }

        /// <summary>An extension of the PBX itself that answers as it is told.</summary>
        private sealed class Answering : IExtension
        {
            /// <summary>
            /// OnCalled records the call and then answers it at once with Answer, so each call
            /// routed here shows up in Calls.
            /// </summary>
            public Answering(string id, ResponseCodes answer) { ExtensionID = id; Answer = answer; }
            public string ExtensionID { get; }
            public string Type => "test";
            public ResponseCodes Answer { get; set; }
            /// <summary>
            /// A blocking collection lets the test wait, with a time limit, for a call to arrive.
            /// </summary>
            public BlockingCollection<IPBXCall> Calls { get; } = new BlockingCollection<IPBXCall>();
            public void OnMessageReceived(Message message) { }
            public void OnCalled(IPBXCall call, IncomingCallParams callParams) { Calls.Add(call); call.Respond(Answer); }
        }

        /// <summary>A caller leg of the PBX itself, with an audio offer.</summary>
        private static PBXServerCall Caller(string from, string dialed)
        {
            // The leg belongs to extension `from` and dials `dialed`. It then sends its first
            // INVITE with a minimal SDP offer: one audio stream on port 4000, payload type 0.
            var call = new PBXServerCall(new Extension(from), new DialParameters(new DialInfo(new SIPAddress(dialed, "127.0.0.1"), from)));
            ((IInviteManager)call).SendInitialInvite(new InviteArgs(call.DialInfo, new MediaDescription(SDPMessage.Parse("v=0\r\nm=audio 4000 RTP/AVP 0\r\n"))));
            return call;
        }

        private static void WaitUntil(Func<bool> condition)
        {
            // SpinUntil gives false if the condition is still unmet after 5000 ms, and the assert
            // then fails the test.
            Assert.True(SpinWait.SpinUntil(condition, 5000));
        }

        [Fact]
        public void RouteCallWithADestination_ConnectsItWithoutTheDialplan_AndBusyIsReroutedByTheDialplan()
        {
            // The PBX gets a block of 40 ports, min to min + 39, plus a free port for itself.
            int min = Ozeki.Tests.Network.Loopback.RangeStart();
            var pbx = new PBXComposition("127.0.0.1", Ozeki.Tests.Network.Loopback.FreePort(), min, min + 39);
            try
            {
                var busy = new Answering("200", ResponseCodes.BusyHere);
                var free = new Answering("300", ResponseCodes.OK);
                pbx.Extensions.TryAddExtension(busy);
                pbx.Extensions.TryAddExtension(free);
                var manager = pbx.CallManager;
                var sessions = new BlockingCollection<ISession>();
                manager.SessionCreated += (s, e) => sessions.Add(e.Item);

                // Straight to 300 although 200 was dialed.
                var caller = Caller("100", "200");
                // A call routed with an explicit destination skips the dial plan, so the busy 200
                // never sees it.
                manager.RouteCall(caller, new Destination("300"));
                Assert.True(free.Calls.TryTake(out _, 5000));
                // Each routed call raises SessionCreated once; Next waits up to 5 s for it.
                var session = (CallSession)PhoneLineJobTests.Next(sessions);
                WaitUntil(() => session.SessionState == SessionState.InCall);
                Assert.Empty(busy.Calls);

                // 200 is busy: a dial plan that sends busy callers to 300 connects them there.
                manager.DialplanProvider = new Dialplan(info => info.RouteState == RoutingState.Busy ? new Destination("300") : info.Dialed);
                caller = Caller("101", "200");
                manager.RouteCall(caller);
                Assert.True(busy.Calls.TryTake(out _, 5000));
                Assert.True(free.Calls.TryTake(out _, 5000));
                Assert.Equal(new[] { "200", "300" }, manager.GetRoutingHistory(caller.CallID).Select(d => d.ExtensionID));
                // The first session ends as Busy, and the re-route to 300 raises a second session.
                Assert.Equal(SessionState.Busy, PhoneLineJobTests.Next(sessions).SessionState);
                var rerouted = (CallSession)PhoneLineJobTests.Next(sessions);
                Assert.Equal("300", rerouted.Callee.Owner.ExtensionID);
                WaitUntil(() => rerouted.SessionState == SessionState.InCall);
            }
            finally
            {
                // Closed in finally, so the ports are released even when an assert fails.
                pbx.Close();
            }
        }

        /// <summary>A SIP client extension of the PBX that is not registered.</summary>
        private sealed class Unregistered : IPBXSIPClient
        {
            /// <summary>
            /// InstanceInfo is null and OnCalled does nothing; a call to this extension is expected
            /// to end in a NotFound session.
            /// </summary>
            public Unregistered(string id) { ExtensionID = id; }
            public string ExtensionID { get; }
            public string Type => "test";
            public SIPUAInstanceInfo InstanceInfo => null;
            public void OnMessageReceived(Message message) { }
            public void OnCalled(ISessionCall callee, ISessionCall caller) { }
        }

        [Fact]
        public void CallToAnUnregisteredSIPClient_IsRefusedWithNotFound()
        {
            int min = Ozeki.Tests.Network.Loopback.RangeStart();
            var pbx = new PBXComposition("127.0.0.1", Ozeki.Tests.Network.Loopback.FreePort(), min, min + 39);
            try
            {
                pbx.Extensions.TryAddExtension(new Unregistered("200"));
                var sessions = new BlockingCollection<ISession>();
                pbx.CallManager.SessionCreated += (s, e) => sessions.Add(e.Item);

                pbx.CallManager.RouteCall(Caller("100", "200"));
                Assert.Equal(SessionState.NotFound, PhoneLineJobTests.Next(sessions).SessionState);
            }
            finally
            {
                pbx.Close();
            }
        }

        [Fact]
        public void SessionStateRules_EndedIsFinal_TransferRequestedWaits_ActionsNeedTheirState()
        {
            var container = new SessionContainer();
            var callee = new PBXServerCall(new Extension("200"), new DialParameters(new DialInfo(new SIPAddress("200", "127.0.0.1"), "100")));
            // The session joins the caller leg from the Caller helper to a plain callee leg that
            // the test answers itself through Respond.
            var session = new SessionFactory(container).CreateSession(Caller("100", "200"), callee, SessionMode.ForceP2P, null, 60);
            var states = new BlockingCollection<SessionStateChangeEventArgs>();
            session.SessionStateChanged += (s, e) => states.Add(e);
            int closed = 0;
            session.Closed += (s, e) => closed++;

            // Every state change queues an event, so each Next below takes the next transition in
            // order.
            session.Start();
            Assert.Equal(SessionState.Setup, PhoneLineJobTests.Next(states).SessionState);
            // Hold is refused while the session is still in Setup.
            Assert.False(session.Hold());
            callee.Respond(ResponseCodes.Ringing);
            Assert.Equal(SessionState.Ringing, PhoneLineJobTests.Next(states).SessionState);
            // Blind transfer is refused while the session is Ringing.
            Assert.False(session.BlindTransfer(CallParty.Caller, "300"));
            callee.Respond(ResponseCodes.OK);
            var inCall = PhoneLineJobTests.Next(states);
            // The event also carries the state it left, here Ringing.
            Assert.Equal(SessionState.InCall, inCall.SessionState);
            Assert.Equal(SessionState.Ringing, inCall.PreviousSessionState);
            // Forward is refused once the call is answered, and a blind transfer with an empty
            // target is refused even in a call.
            Assert.False(session.Forward("300"));
            Assert.False(session.BlindTransfer(CallParty.Caller, ""));

            // A move back to InCall while a transfer is asked for is ignored.
            session.SetSessionState(SessionState.TransferRequested);
            session.SetSessionState(SessionState.InCall);
            // The requested transfer state is kept.
            Assert.Equal(SessionState.TransferRequested, session.SessionState);

            // A hang-up ends the session with the code's reason; an ended session stays ended.
            session.SetSessionState(SessionState.CalleeHungUp, 200);
            // Last reads the newest queued event without taking it; the reason phrase comes from
            // code 200.
            Assert.Equal("OK", states.Last().ReasonPhrase);
            session.SetSessionState(SessionState.InCall);
            Assert.Equal(SessionState.CalleeHungUp, session.SessionState);
            // Closed was raised once, for the hang-up, and the later attempt to change state did
            // not raise it again.
            Assert.Equal(1, closed);
        }

        [Fact]
        public void InCallReportedAgain_KeepsTheTalkTimeSoFar()
        {
            var callee = new PBXServerCall(new Extension("200"), new DialParameters(new DialInfo(new SIPAddress("200", "127.0.0.1"), "100")));
            var session = new SessionFactory(new SessionContainer()).CreateSession(Caller("100", "200"), callee, SessionMode.ForceP2P, null, 60);
            session.Start();
            callee.Respond(ResponseCodes.OK);
            WaitUntil(() => session.SessionState == SessionState.InCall);

            // About 300 ms of talk time build up before InCall is reported again; TalkDuration
            // still covers them, so the repeated report does not restart the clock.
            Thread.Sleep(300);
            session.SetSessionState(SessionState.InCall);
            Assert.True(session.TalkDuration >= TimeSpan.FromMilliseconds(300));
        }
    }
}
