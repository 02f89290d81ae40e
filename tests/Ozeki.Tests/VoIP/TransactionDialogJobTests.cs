using System.Net;
using Ozeki.Network;
using Ozeki.VoIP;
using Xunit;

namespace Ozeki.Tests.VoIP
{
    /// <summary>
    /// The jobs of the transaction and dialog layers: two stacks on 127.0.0.1 over UDP, the
    /// transaction and dialog layers stacked on each transport layer (a bare transport layer
    /// where the test plays the far side by hand).
    /// </summary>
    public class TransactionDialogJobTests
    {
        [Fact]
        public void NonInvite_IsRetransmittedOnTimerE_UntilAnswered_AndTheAnswerReachesTheSenderOnce()
        {
            using var caller = new LayeredSipStack();
            using var far = new SipStack();
            // far has no Answer set, so it only collects what arrives, and each Next waits up to
            // five seconds.
            IPEndPoint listened = far.Listen(TransportType.Udp);

            Request options = caller.Options(listened);
            // The request goes in through the Dialogs layer, so the transaction layer below it
            // does the retransmitting.
            caller.Dialogs.TransmitMessage(options);
            Request first = far.Next<Request>();
            // The transaction layer gives the request a branch starting with z9hG4bK.
            Assert.StartsWith("z9hG4bK", first.GetFirstVia().FirstViaParam.GetParam(ViaParamsType.Branch).Value);
            Request again = far.Next<Request>();
            // With no answer, the second copy is a retransmission of the same transaction, so it
            // has the same transaction ID.
            Assert.Equal(TransactionID.GetTransactionID(first), TransactionID.GetTransactionID(again));
            // A third copy is drained as well, so at least three were sent before the answer.
            far.Next<Request>();

            // Ok copies Via, From, To, Call-ID and CSeq from the received request. Copying its
            // TransportInfo sends the answer back the way the request came.
            Response ok = SipStack.Ok(again);
            ok.TransportInfo = again.TransportInfo;
            far.Layer.TransmitMessage(ok);
            far.Layer.TransmitMessage(ok);
            // The 200 was sent twice, but only one copy reaches the caller; the client transaction
            // absorbs the duplicate.
            Assert.Equal(200, caller.NextResponse(200).StatusLine.StatusCode);
            Assert.True(caller.NothingArrives());
            // Answered: no more retransmissions once the far side's copies are drained.
            int late = 0;
            // At most two copies already in flight may still arrive. The loop has to end with a
            // half-second silence.
            while (!far.NothingArrives())
            {
                Assert.True(++late < 3, "Still retransmitted after the answer.");
            }
        }

        [Fact]
        public void NonInvite_WithNoAnswer_EndsOnTimerF_WithATimeoutError()
        {
            // A short T1 makes the timers scaled from it run out within the test.
            using var caller = new LayeredSipStack(t1: 10);
            using var far = new SipStack();
            IPEndPoint listened = far.Listen(TransportType.Udp);

            caller.Dialogs.TransmitMessage(caller.Options(listened));
            // The caller gets the timeout error first and then the transaction's termination, and
            // no response after that.
            Assert.Equal("error TIMEOUT OPTIONS", caller.NextReport());
            Assert.Equal("terminated TimedOut OPTIONS", caller.NextReport());
            Assert.True(caller.NothingArrives(50));
        }

        [Fact]
        public void Invite_AnsweredBusy_IsAckedByTheClientTransaction()
        {
            using var caller = new LayeredSipStack();
            using var far = new SipStack();
            IPEndPoint listened = far.Listen(TransportType.Udp);

            Request invite = caller.Invite(listened);
            caller.Dialogs.TransmitMessage(invite);
            Request received = far.Next<Request>();
            // CreateResponse builds the 486 from the received INVITE. The To tag is added by hand,
            // as the answering side would add it.
            Response busy = SIPTransactionLayer.CreateResponse(received, 486, null);
            busy.To.Params.Add(new GenericParam("tag", "far1"));
            far.Layer.TransmitMessage(busy);

            Assert.Equal(486, caller.NextResponse(486).StatusLine.StatusCode);
            // The ACK for a non-2xx final answer is sent by the client transaction itself, not by
            // the test.
            Request ack = LayeredSipStack.NextOf(far, MethodType.Ack);
            Assert.Equal(MethodType.Ack, ack.RequestLine.Method.Type);
            // This ACK belongs to the INVITE transaction, so both have the same transaction ID.
            Assert.Equal(TransactionID.GetTransactionID(received), TransactionID.GetTransactionID(ack));
            // The ACK carries the To tag of the 486 and the INVITE's CSeq number.
            Assert.Equal("far1", SIPMessageTags.ToTag(ack));
            Assert.Equal(invite.CSeq.Value, ack.CSeq.Value);
            // A failure answer leaves no dialog behind.
            Assert.Equal(0, caller.Dialogs.Dialogs.Count);
        }

        [Fact]
        public void Invite_Answered180Then200_MakesOneDialogEachSide_AckedEndToEnd_AndByeEndsThem()
        {
            using var caller = new LayeredSipStack();
            using var callee = new LayeredSipStack();

            caller.Dialogs.TransmitMessage(caller.Invite(callee.EndPoint));
            Request invite = callee.Next<Request>();
            callee.Answer(invite, ResponseCodes.Ringing);
            Assert.Equal(180, caller.NextResponse(180).StatusLine.StatusCode);
            // After the 180 the caller holds an early dialog, found by the pending ID computed
            // from the INVITE.
            Assert.Equal(DialogState.Early, caller.Dialogs.Dialogs.TryGetDialog(PendingDialogID.CalculateFromSIPMessage(invite)).State);
            callee.Answer(invite, ResponseCodes.OK);
            Response ok = caller.NextResponse(200);

            ISIPDialog callerDialog = caller.Dialogs.Dialogs.TryGetDialog(ok);
            // The callee still finds its dialog by the pending ID of the INVITE.
            ISIPDialog calleeDialog = callee.Dialogs.Dialogs.TryGetDialog(PendingDialogID.CalculateFromSIPMessage(invite));
            Assert.Equal(1, caller.Dialogs.Dialogs.Count);
            Assert.Equal(1, callee.Dialogs.Dialogs.Count);
            Assert.Equal(DialogState.Confirmed, callerDialog.State);
            Assert.Equal(DialogState.Confirmed, calleeDialog.State);
            // The two IDs mirror each other: same Call-ID, with the local and remote tags swapped.
            Assert.Equal(new DialogID(callerDialog.DialogID.CallID, calleeDialog.DialogID.RemoteTag, calleeDialog.DialogID.LocalTag), callerDialog.DialogID);

            // The dialog builds the ACK for the 2xx, and it goes out through the Dialogs layer end
            // to end.
            caller.Dialogs.TransmitMessage(callerDialog.CreateAck(ok));
            Request ack = callee.Next<Request>();
            Assert.Equal(MethodType.Ack, ack.RequestLine.Method.Type);
            // The ACK stopped the 2xx retransmission: no retransmitted 200 is re-ACKed.
            Assert.True(callee.NothingArrives(400) && caller.NothingArrives(0));

            TransactionID inviteID = TransactionID.GetTransactionID(invite);
            // The callee keeps the INVITE, under its transaction ID, for as long as the dialog
            // lives.
            Assert.Same(invite, callee.Transactions.RequestContentBuffer.GetRequest(inviteID));
            Request bye = calleeDialog.CreateRequest(MethodType.Bye);
            callee.Dialogs.TransmitMessage(bye);
            // The callee's dialog ends, with reason Normal, as soon as it sends the BYE.
            Assert.Equal(DialogTerminationReason.Normal, callee.Terminated.Take().Reason);
            Request byeReceived = caller.Next<Request>();
            Assert.Equal(MethodType.Bye, byeReceived.RequestLine.Method.Type);
            // The caller's dialog ends when the BYE arrives, within one second, before the caller
            // answers it.
            Assert.True(caller.Terminated.TryTake(out DialogTerminatedArgs ended, 1000));
            Assert.Same(callerDialog, ended.Dialog);
            caller.Answer(byeReceived, ResponseCodes.OK);
            Assert.Equal(200, callee.NextResponse(200).StatusLine.StatusCode);
            Assert.Equal(0, caller.Dialogs.Dialogs.Count + callee.Dialogs.Dialogs.Count);
            // Once both dialogs are gone, the stored INVITE has been released.
            Assert.Null(callee.Transactions.RequestContentBuffer.GetRequest(inviteID));
        }

        [Fact]
        public void Cancel_BeforeTheFinalAnswer_Gets200_AndTheInvite487()
        {
            using var caller = new LayeredSipStack();
            using var callee = new LayeredSipStack();

            Request invite = caller.Invite(callee.EndPoint);
            caller.Dialogs.TransmitMessage(invite);
            Request received = callee.Next<Request>();
            // The 180 puts the INVITE in the proceeding state, where a CANCEL still applies.
            callee.Answer(received, ResponseCodes.Ringing);
            caller.NextResponse(180);

            caller.Dialogs.TransmitMessage(SIPTransaction.CreateCancel(invite));
            Assert.Equal(MethodType.Cancel, callee.Next<Request>().RequestLine.Method.Type);
            // Each final answer is taken by its status code. The CSeq methods show that the 200
            // answers the CANCEL and the 487 answers the INVITE.
            var finals = new[] { caller.NextResponse(200), caller.NextResponse(487) };
            Assert.Equal(MethodType.Cancel, finals[0].CSeq.Method.Type);
            Assert.Equal(MethodType.Invite, finals[1].CSeq.Method.Type);
            // No dialog remains on either side, not even the early one from the 180.
            Assert.Equal(0, caller.Dialogs.Dialogs.Count + callee.Dialogs.Dialogs.Count);
        }

        [Fact]
        public void RetransmittedRequest_IsAbsorbedByTheServerTransaction_AndGetsTheLastAnswerAgain()
        {
            using var far = new SipStack();
            using var callee = new LayeredSipStack();
            // OptionsTo attaches a new UDP transport of far. Sending the same object twice reuses
            // its branch, so both copies belong to one transaction.
            Request options = far.OptionsTo(callee.EndPoint);

            far.Layer.TransmitMessage(options);
            far.Layer.TransmitMessage(options);
            Request received = callee.Next<Request>();
            // The server transaction passes only the first copy up.
            Assert.True(callee.NothingArrives());
            callee.Answer(received, ResponseCodes.OK);
            Assert.Equal(200, far.Next<Response>().StatusLine.StatusCode);
            // A copy sent after the answer is answered again with the stored 200, and the callee
            // is not told about it.
            far.Layer.TransmitMessage(options);
            Assert.Equal(200, far.Next<Response>().StatusLine.StatusCode);
            Assert.True(callee.NothingArrives());
        }
    }
}
