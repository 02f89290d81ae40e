using System.Collections.Concurrent;
using System.Net;
using Ozeki.Network;
using Ozeki.VoIP;
using Xunit;

namespace Ozeki.Tests.VoIP
{
    /// <summary>
    /// A SIP transport layer on 127.0.0.1 (UDP) with the transaction and dialog layers stacked
    /// on it, and itself on top as the user agent, collecting what reaches it.
    /// </summary>
    internal sealed class LayeredSipStack : ISIPProtocolLayer, ISIPTransactionUser, IDisposable
    {
        private readonly BlockingCollection<SIPMessage> _received = new BlockingCollection<SIPMessage>();

        /// <summary>Stacks the layers; the timers run on the given T1 (ms) so the tests stay short.</summary>
        public LayeredSipStack(int t1 = 20)
        {
            Bottom = new SipStack();
            Transactions = new SIPTransactionLayer { T1 = t1, T2 = 8 * t1, T4 = 10 * t1, ItsLowerLayer = Bottom.Layer };
            Bottom.Layer.ItsUpperLayer = Transactions;
            Dialogs = new SIPDialogLayer { ItsLowerLayer = Transactions, ItsUpperLayer = this };
            Transactions.ItsUpperLayer = Dialogs;
            EndPoint = Bottom.Listen(TransportType.Udp);
            Dialogs.Dialogs.DialogTerminated += (s, e) => Terminated.Add(e);
        }

        public SipStack Bottom { get; }

        public SIPTransactionLayer Transactions { get; }

        public SIPDialogLayer Dialogs { get; }

        public IPEndPoint EndPoint { get; }

        /// <summary>The transaction errors and ends told to this user agent ("error TIMEOUT OPTIONS", "terminated TimedOut OPTIONS").</summary>
        public BlockingCollection<string> Reports { get; } = new BlockingCollection<string>();

        public BlockingCollection<DialogTerminatedArgs> Terminated { get; } = new BlockingCollection<DialogTerminatedArgs>();

        public ISIPProtocolLayer ItsUpperLayer { get; set; }

        public ISIPProtocolLayer ItsLowerLayer { get; set; }

        public void HandleMessage(SIPMessage msg) => _received.Add(msg);

        public void OnTransactionTerminated(Request request, TransactionTermination transactionTermination)
            => Reports.Add("terminated " + transactionTermination + " " + request.CSeq.Method.Token);

        public void OnTransactionError(Request request, TransactionErrorInfo errorInfo)
            => Reports.Add("error " + errorInfo + " " + request.CSeq.Method.Token);

        /// <summary>The next message that reached the user agent (waits at most five seconds).</summary>
        public T Next<T>() where T : SIPMessage
        {
            Assert.True(_received.TryTake(out SIPMessage msg, TimeSpan.FromSeconds(5)), "No SIP message arrived.");
            return Assert.IsAssignableFrom<T>(msg);
        }

        /// <summary>The next response with the code (a 100 Trying before it is skipped, and any provisional one before a final one).</summary>
        public Response NextResponse(int code)
        {
            Response response;
            do
            {
                response = Next<Response>();
            }
            while (response.StatusLine.StatusCode < 200 && response.StatusLine.StatusCode != code && (code >= 200 || response.StatusLine.StatusCode == 100));
            Assert.Equal(code, response.StatusLine.StatusCode);
            return response;
        }

        /// <summary>True if nothing reaches the user agent within the time.</summary>
        public bool NothingArrives(int ms = 300) => !_received.TryTake(out _, ms);

        /// <summary>The next report (waits at most five seconds).</summary>
        public string NextReport()
        {
            Assert.True(Reports.TryTake(out string report, TimeSpan.FromSeconds(5)), "No report arrived.");
            return report;
        }

        /// <summary>The next request of the method a bare stack received (retransmitted others skipped).</summary>
        public static Request NextOf(SipStack far, MethodType method)
        {
            Request request;
            do
            {
                request = far.Next<Request>();
            }
            while (request.RequestLine.Method.Type != method);
            return request;
        }

        /// <summary>The next response with the code a bare stack received (others skipped).</summary>
        public static Response NextOf(SipStack far, int code)
        {
            Response response;
            do
            {
                response = far.Next<Response>();
            }
            while (response.StatusLine.StatusCode != code);
            return response;
        }

        /// <summary>An OPTIONS to the end point on a new transport of this stack, branch as SIPIDFactory makes it.</summary>
        public Request Options(IPEndPoint remote)
        {
            Request request = Bottom.OptionsTo(remote);
            request.GetFirstVia().AddFirstViaParam(new ViaParams("branch", new SIPIDFactory().CreateBranch()));
            return request;
        }

        /// <summary>An INVITE to the end point (Contact on the transport's port).</summary>
        public Request Invite(IPEndPoint remote)
        {
            Request options = Options(remote);
            var headers = options.Headers.Where(h => !(h is CSeq)).ToList();
            headers.Add(new CSeq(1, Method.CreateMethod(MethodType.Invite)));
            return new Request(new RequestLine(Method.CreateMethod(MethodType.Invite), options.RequestLine.Uri), headers, null) { TransportInfo = options.TransportInfo };
        }

        /// <summary>Answers the request through the dialog layer.</summary>
        public void Answer(Request request, ResponseCodes code)
        {
            Dialogs.TransmitMessage(Dialogs.GenerateResponse(request, code));
        }

        public void Dispose()
        {
            Bottom.Dispose();
        }
    }
}
