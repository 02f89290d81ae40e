/*
 * Tests the identifiers, the request building and the timer branches of the transaction and dialog
 * layers. The pure tests parse requests made by Invite() and compare TransactionID, DialogIDs and
 * PendingDialogID values. They also check the requests a SIPDialog builds from an INVITE and its
 * 200. The network tests use SenderTo, where a bare SipStack sends Invite()-made requests with a
 * chosen branch, CSeq, method and To tag to a LayeredSipStack, so the test controls what the
 * stack's server side sees. The short-T1 tests count the retransmissions that reach the bare side
 * before the layer gives up.
 */
using System.Net;
using Ozeki.Network;
using Ozeki.VoIP;
using Xunit;

namespace Ozeki.Tests.VoIP
{
    /// <summary>
    /// The matching rules and timer branches of the transaction and dialog layers.
    /// </summary>
    public class TransactionDialogRuleTests
    {
        private static Request Parse(string text)
        {
            // The texts are written with \n, so they are turned into CRLF. The added CRLF makes
            // the blank line that ends the headers, since each text ends with "Content-Length:
            // 0\n".
            return (Request)new SIP3261Parser().Parse(text.Replace("\n", "\r\n") + "\r\n");
        }

        private static Request Invite(string branch, string via = "host.invalid:5070", int cseq = 1, string method = "INVITE", string toTag = "", int port = 5060)
        {
            // The method is also used as the CSeq method. To has a tag only when toTag supplies
            // one; From always has tag f1 and the Call-ID is always c1.
            return Parse(method + " sip:bob@127.0.0.1:" + port + " SIP/2.0\nVia: SIP/2.0/UDP " + via + ";branch=" + branch +
                "\nMax-Forwards: 70\nFrom: <sip:alice@host.invalid>;tag=f1\nTo: <sip:bob@127.0.0.1>" + toTag + "\nCall-ID: c1\nCSeq: " + cseq + " " + method +
                "\nContact: <sip:alice@host.invalid:5070>\nContent-Length: 0\n");
        }

        /// <summary>
        /// A bare transport layer playing the far side: sends the requests Invite() makes to the
        /// stack (branch, CSeq, method, To tag).
        /// </summary>
        private static Func<string, int, string, string, Request> SenderTo(SipStack far, LayeredSipStack callee)
        {
            // All requests go over this one transport, so the Via port stays the same and every
            // answer comes back to far.
            TransportInfo transport = far.Layer.CreateAndConnectTransport("127.0.0.1", TransportType.Udp, callee.EndPoint, "127.0.0.1");
            return (branch, cseq, method, toTag) =>
            {
                // The Via names this transport's local port, and the request URI port is the
                // callee's, so the request reaches the callee.
                Request request = Invite(branch, "127.0.0.1:" + transport.LocalEndPoint.Port, cseq, method, toTag, callee.EndPoint.Port);
                request.TransportInfo = transport;
                far.Layer.TransmitMessage(request);
                return request;
            };
        }

        [Fact]
        public void TransactionIDs_MatchOnBranchSentByAndMethod_AckJoinsTheInvite_OldBranchesUseCallIdTagsAndCSeq()
        {
            Request invite = Invite("z9hG4bKa");
            // The ACK shares the INVITE's branch and sent-by, so it joins the INVITE's
            // transaction, and so does a response built from the INVITE.
            Assert.Equal(TransactionID.GetTransactionID(invite), TransactionID.GetTransactionID(Invite("z9hG4bKa", method: "ACK")));
            Assert.Equal(TransactionID.GetTransactionID(invite), TransactionID.GetTransactionID(SIPTransactionLayer.CreateResponse(invite, 486, null)));
            // A CANCEL with the same branch is still a separate transaction.
            Assert.NotEqual(TransactionID.GetTransactionID(invite), TransactionID.GetTransactionID(Invite("z9hG4bKa", method: "CANCEL")));
            // Changing either the sent-by or the branch changes the ID.
            Assert.NotEqual(TransactionID.GetTransactionID(invite), TransactionID.GetTransactionID(Invite("z9hG4bKa", via: "other.invalid:5070")));
            Assert.NotEqual(TransactionID.GetTransactionID(invite), TransactionID.GetTransactionID(Invite("z9hG4bKb")));
            // RFC 2543 branches (no magic cookie) are told apart by the CSeq number as well.
            Assert.NotEqual(TransactionID.GetTransactionID(Invite("old")), TransactionID.GetTransactionID(Invite("old", cseq: 2)));
            // With an old-style branch and the same CSeq, the ACK still matches its INVITE.
            Assert.Equal(TransactionID.GetTransactionID(Invite("old")), TransactionID.GetTransactionID(Invite("old", method: "ACK")));

            Request bare = Invite(new SIPIDFactory().CreateBranch());
            // EnsureBranch leaves a branch that starts with z9hG4bK.
            SIPMessageTags.EnsureBranch(bare);
            Assert.StartsWith("z9hG4bK", bare.GetFirstVia().FirstViaParam.GetParam(ViaParamsType.Branch).Value);
            SIPMessageTags.EnsureBranch(invite);
            // A branch that is already there is left unchanged.
            Assert.Equal("z9hG4bKa", invite.GetFirstVia().FirstViaParam.GetParam(ViaParamsType.Branch).Value);
        }

        [Fact]
        public void DialogIDs_OfAMessage_AndThePendingIDOfBothSides()
        {
            Request inDialog = Invite("z9hG4bKa", method: "BYE", toTag: ";tag=t1");
            DialogIDs ids = DialogIDs.CreateFromSIPMessage(inDialog);
            // For the UAC, the local tag is the From tag f1 and the remote tag is the To tag t1;
            // the UAS has the two swapped.
            Assert.Equal(new DialogID("c1", "f1", "t1"), ids.UACDialogID);
            Assert.Equal(new DialogID("c1", "t1", "f1"), ids.UASDialogID);
            // With no To tag there is no UAC dialog ID.
            Assert.Null(DialogIDs.CreateFromSIPMessage(Invite("z9hG4bKa")).UACDialogID);
            // A DialogID compares to null without throwing, both ways round.
            Assert.True(ids.UACDialogID != null && (DialogID)null == null);
            // The answering side's pending ID, made from its dialog ID, is the one of the INVITE.
            Request invite = Invite("z9hG4bKa");
            Assert.Equal(PendingDialogID.CalculateFromSIPMessage(invite), PendingDialogIDEx.AsUASPendingDialogID(ids.UASDialogID));
            // The pending ID maps back to the INVITE's transaction ID.
            Assert.Equal(TransactionID.GetTransactionID(invite), PendingDialogID.CalculateFromSIPMessage(invite).GetTransactionID());
        }

        [Fact]
        public void DialogRequests_FollowTheRouteSet_LooseOrStrict_AndCountTheLocalCSeq()
        {
            Request invite = Invite("z9hG4bKa");
            invite.TransportInfo = new TransportInfo(new IPEndPoint(IPAddress.Loopback, 5070), TransportType.Udp, new IPEndPoint(IPAddress.Loopback, 5060), 0);
            Response ok = SIPTransactionLayer.CreateResponse(invite, 200, null);
            ok.To.Params.Add(new GenericParam("tag", "t1"));
            // The Contact of the 200 gives the remote target.
            ok.AddHeader(new Contact(new ContactParam(SIP3261Parser.ParseAddrSpec("sip:bob@10.0.0.2:5080"), null)));
            // The 200 lists the Record-Route entries as p2, then p1, and both are loose (lr).
            foreach (Header header in SIP3261Parser.ParseHeader("Record-Route", "<sip:p2.invalid;lr>, <sip:p1.invalid;lr>"))
            {
                ok.AddHeader(header);
            }

            ISIPDialog loose = new SIPDialog(invite, ok, true, null);
            Request bye = loose.CreateRequest(MethodType.Bye);
            // When all the routes are loose, the request URI is the remote target from the
            // Contact.
            Assert.Equal("sip:bob@10.0.0.2:5080", bye.RequestLine.Uri.SIPStringPart());
            // The caller uses the Record-Route list in reverse: p1 first, then p2.
            Assert.Equal(new[] { "p1.invalid", "p2.invalid" }, bye.GetHeader<Route>().RouteParam.Select(r => r.NameAddress.AddrSpec.Address));
            // The local CSeq counts on from the INVITE's 1, so the first new request gets 2 and
            // the next gets 3.
            Assert.Equal(2, bye.CSeq.Value);
            Assert.Equal(3, loose.CreateRequest(MethodType.Options).CSeq.Value);
            // The ACK reuses the INVITE's CSeq of 1 and does not advance the counter.
            Assert.Equal(1, loose.CreateAck(ok).CSeq.Value);
            Assert.Equal("t1", SIPMessageTags.ToTag(bye));
            Assert.Equal("f1", SIPMessageTags.FromTag(bye));

            Response strictOk = SIPTransactionLayer.CreateResponse(invite, 200, null);
            strictOk.To.Params.Add(new GenericParam("tag", "t2"));
            strictOk.AddHeader(ok.GetHeader<Contact>());
            // With no lr, p1 is a strict router.
            strictOk.AddHeader(SIP3261Parser.ParseHeader("Record-Route", "<sip:p1.invalid>").Single());
            Request strict = new SIPDialog(invite, strictOk, true, null).CreateRequest(MethodType.Bye);
            // With a strict first route, p1 becomes the request URI and the remote target moves
            // into Route; this single-route case leaves only the Contact address there.
            Assert.Equal("sip:p1.invalid", strict.RequestLine.Uri.SIPStringPart());
            Assert.Equal("10.0.0.2:5080", strict.GetHeader<Route>().RouteParam.Single().NameAddress.AddrSpec.Address);
        }

        [Fact]
        public void InDialogRequests_UnknownDialogGets481_OlderCSeqGets500_ByeEndsTheDialog()
        {
            using var far = new SipStack();
            using var callee = new LayeredSipStack();
            var send = SenderTo(far, callee);
            // A BYE whose tag matches no dialog gets a 481 from the layers, and nothing is passed
            // up.
            send("z9hG4bK1", 1, "BYE", ";tag=nope");
            Assert.Equal(481, far.Next<Response>().StatusLine.StatusCode);
            Assert.True(callee.NothingArrives(100));

            send("z9hG4bK2", 5, "INVITE", "");
            Request invite = callee.Next<Request>();
            callee.Answer(invite, ResponseCodes.OK);
            // Taking the 200 by status code gives the To tag the callee added to it.
            string tag = SIPMessageTags.ToTag(LayeredSipStack.NextOf(far, 200));
            // A new branch is used, because the ACK for a 2xx is a transaction of its own.
            send("z9hG4bK3", 5, "ACK", ";tag=" + tag);
            Assert.Equal(MethodType.Ack, callee.Next<Request>().RequestLine.Method.Type);

            // INFO with CSeq 4 is lower than the remote CSeq of 5 already seen, so it gets a 500.
            send("z9hG4bK4", 4, "INFO", ";tag=" + tag);
            LayeredSipStack.NextOf(far, 500);
            // A BYE with the higher CSeq 6 is passed up and ends the dialog with reason Normal.
            send("z9hG4bK5", 6, "BYE", ";tag=" + tag);
            Assert.Equal(MethodType.Bye, callee.Next<Request>().RequestLine.Method.Type);
            Assert.Equal(DialogTerminationReason.Normal, callee.Terminated.Take().Reason);
            // Nothing else reached the callee, not even the refused INFO.
            Assert.True(callee.NothingArrives(100));
        }

        [Fact]
        public void UnackedOk_IsRetransmittedFromT1Up_AndEndsTheDialogWithATimeout()
        {
            using var far = new SipStack();
            using var callee = new LayeredSipStack(t1: 10);
            // far never sends an ACK, so the callee keeps retransmitting its 200 until the dialog
            // times out.
            SenderTo(far, callee)("z9hG4bK1", 1, "INVITE", "");
            callee.Answer(callee.Next<Request>(), ResponseCodes.OK);

            // The dialog ends with reason Timeout within five seconds.
            Assert.True(callee.Terminated.TryTake(out DialogTerminatedArgs ended, 5000));
            Assert.Equal(DialogTerminationReason.Timeout, ended.Reason);
            int oks = 0;
            while (!far.NothingArrives())
            {
                oks++;
            }
            // The count covers the first 200 and all its retransmissions; the range allows for
            // timing.
            Assert.InRange(oks, 10, 12);
        }

        [Fact]
        public void BusyAnswer_IsRetransmittedOnTimerG_UntilTimerH_WhenNoAckComes()
        {
            using var far = new SipStack();
            using var callee = new LayeredSipStack(t1: 10);
            SenderTo(far, callee)("z9hG4bK1", 1, "INVITE", "");
            // No ACK comes for the 486, so the server transaction retransmits it until it times
            // out.
            callee.Answer(callee.Next<Request>(), ResponseCodes.BusyHere);

            Assert.Equal("error TIMEOUT INVITE", callee.NextReport());
            Assert.Equal("terminated TimedOut INVITE", callee.NextReport());
            // The first response far receives is the 100 the server INVITE transaction sent before
            // the 486.
            Assert.Equal(100, far.Next<Response>().StatusLine.StatusCode);
            int busy = 0;
            while (!far.NothingArrives())
            {
                busy++;
            }
            // The count covers the 486 copies that arrive before the silence.
            Assert.InRange(busy, 5, 12);
        }

        [Fact]
        public void Invite_IsRetransmittedOnTimerA_AndTimesOutOnB_OnlyWhileUnanswered()
        {
            using var caller = new LayeredSipStack(t1: 10);
            using var far = new SipStack();
            IPEndPoint listened = far.Listen(TransportType.Udp);
            // far never answers this first INVITE.
            caller.Dialogs.TransmitMessage(caller.Invite(listened));
            Assert.Equal("error TIMEOUT INVITE", caller.NextReport());
            Assert.Equal("terminated TimedOut INVITE", caller.NextReport());
            int sent = 0;
            while (!far.NothingArrives())
            {
                sent++;
            }
            // The count covers the first INVITE and its retransmissions up to the timeout.
            Assert.InRange(sent, 5, 8);

            caller.Dialogs.TransmitMessage(caller.Invite(listened));
            Request invite = far.Next<Request>();
            // A provisional answer for the second INVITE stops its retransmissions.
            far.Layer.TransmitMessage(SIPTransactionLayer.CreateResponse(invite, 180, null));
            Assert.Equal(180, caller.NextResponse(180).StatusLine.StatusCode);
            // No timeout report follows the provisional answer within a second.
            Assert.False(caller.Reports.TryTake(out _, 1000));
        }

        [Fact]
        public void RetransmittedOk_GetsTheAckAgain_WithoutReachingTheCaller()
        {
            using var caller = new LayeredSipStack();
            using var far = new SipStack();
            IPEndPoint listened = far.Listen(TransportType.Udp);
            caller.Dialogs.TransmitMessage(caller.Invite(listened));
            Request invite = far.Next<Request>();
            Response ok = SIPTransactionLayer.CreateResponse(invite, 200, null);
            ok.To.Params.Add(new GenericParam("tag", "t1"));
            // The Contact points to far's listening end point, so the ACK from the dialog reaches
            // far.
            ok.AddHeader(new Contact(new ContactParam(SIP3261Parser.ParseAddrSpec("sip:bob@" + listened), null)));
            far.Layer.TransmitMessage(ok);

            Response received = caller.NextResponse(200);
            caller.Dialogs.TransmitMessage(caller.Dialogs.Dialogs.TryGetDialog(received).CreateAck(received));
            Request ack = LayeredSipStack.NextOf(far, MethodType.Ack);
            far.Layer.TransmitMessage(ok);
            // The retransmitted 200 is ACKed again without the test building the ACK.
            Request again = LayeredSipStack.NextOf(far, MethodType.Ack);
            Assert.Equal(MethodType.Ack, again.RequestLine.Method.Type);
            // The repeated ACK has the same transaction ID as the first one.
            Assert.Equal(TransactionID.GetTransactionID(ack), TransactionID.GetTransactionID(again));
            // The retransmitted 200 does not reach the caller's upper layer.
            Assert.True(caller.NothingArrives());
        }

        [Fact]
        public void Cancel_OfNoKnownInvite_Gets481()
        {
            using var far = new SipStack();
            using var callee = new LayeredSipStack();
            // A CANCEL that matches no known INVITE gets a 481, and the callee's upper layer is
            // not told.
            SenderTo(far, callee)("z9hG4bK1", 1, "CANCEL", "");
            Assert.Equal(481, far.Next<Response>().StatusLine.StatusCode);
            Assert.True(callee.NothingArrives(100));
        }
    }
}
