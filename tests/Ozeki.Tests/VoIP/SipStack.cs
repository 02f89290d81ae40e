using System.Collections.Concurrent;
using System.Net;
using Ozeki.Network;
using Ozeki.Tests.Network;
using Ozeki.VoIP;
using Xunit;

namespace Ozeki.Tests.VoIP
{
    /// <summary>
    /// One SIP transport layer on 127.0.0.1, built from a DependencyContainer holding what its
    /// constructor resolves, with itself as the upper layer collecting what arrives.
    /// </summary>
    internal sealed class SipStack : ISIPProtocolLayer, IDisposable
    {
        private readonly BlockingCollection<SIPMessage> _received = new BlockingCollection<SIPMessage>();

        public SipStack()
        {
            var container = new DependencyContainer();
            container.AddDependency<ISIPParser>(() => new SIP3261Parser(), true);
            container.AddDependency(() => new SIPMessageSDPParser(), true);
            container.AddDependency<ITransportFactoryContainer>(() => new TransportFactoryContainer(), true);
            container.AddDependency(() => new ListenPortContainer(), true);
            container.AddDependency(() => new SIPDepacketizerContainer(container.Resolve<ISIPParser>()), true);
            container.AddDependency<ISIPMessageValidator>(() => new SIPMessageValidator(), true);
            container.AddDependency<ISIPTransportContainer>(() => new SIPTransportContainer(), true);
            container.AddDependency<ISIPTransportSelector>(() => new SIPTransportSelector(container.Resolve<ISIPTransportContainer>()), true);
            container.AddDependency(() => new NatTransportContainer(container), true);

            int min = Loopback.RangeStart();
            Factories = new TransportFactoryManager(container, min, min + 39);
            Factories.AddTransportFactory("127.0.0.1", TransportType.Tcp);
            Layer = new SIPTransportLayer(container) { ItsUpperLayer = this };
        }

        public SIPTransportLayer Layer { get; }

        public TransportFactoryManager Factories { get; }

        /// <summary>Answers each request it receives with the response this makes (when set).</summary>
        public Func<Request, Response> Answer { get; set; }

        public ISIPProtocolLayer ItsUpperLayer { get; set; }

        public ISIPProtocolLayer ItsLowerLayer { get; set; }

        public void HandleMessage(SIPMessage msg)
        {
            _received.Add(msg);
            if (msg is Request request && Answer != null)
            {
                Response response = Answer(request);
                response.TransportInfo = request.TransportInfo;
                Layer.TransmitMessage(response);
            }
        }

        /// <summary>The next message that arrived (waits at most five seconds).</summary>
        public T Next<T>() where T : SIPMessage
        {
            Assert.True(_received.TryTake(out SIPMessage msg, TimeSpan.FromSeconds(5)), "No SIP message arrived.");
            return Assert.IsAssignableFrom<T>(msg);
        }

        /// <summary>True if no message arrives within half a second.</summary>
        public bool NothingArrives()
        {
            return !_received.TryTake(out _, TimeSpan.FromMilliseconds(500));
        }

        /// <summary>Listens on a free port of 127.0.0.1.</summary>
        public IPEndPoint Listen(TransportType type)
        {
            int port = Loopback.FreePort();
            Assert.True(Layer.ListenPort("127.0.0.1", port, type));
            return new IPEndPoint(IPAddress.Loopback, port);
        }

        /// <summary>An OPTIONS to the end point on a new UDP transport of this stack, its Via naming that transport's port.</summary>
        public Request OptionsTo(IPEndPoint remote)
        {
            TransportInfo transport = Layer.CreateAndConnectTransport("127.0.0.1", TransportType.Udp, remote, "127.0.0.1");
            Request request = Options(remote, TransportType.Udp, "127.0.0.1:" + transport.LocalEndPoint.Port);
            request.TransportInfo = transport;
            return request;
        }

        public void Dispose()
        {
            Layer.CloseTransports();
        }

        /// <summary>
        /// An OPTIONS request to the end point, its top Via naming sentBy (host:port) and the
        /// given Via parameters.
        /// </summary>
        internal static Request Options(IPEndPoint to, TransportType type, string sentBy, params ViaParams[] viaParams)
        {
            var uriParams = new List<UriParameter>();
            if (type != TransportType.Udp)
            {
                uriParams.Add(new UriParameter("transport", Transport.CreateTransport(type).Token.ToLowerInvariant()));
            }
            var uri = new AddrSpec(AddrSpecType.Sip, "bob", to.ToString(), uriParams, null);
            string[] hostPort = sentBy.Split(':');
            var via = new ViaParm(new SendProtocol("SIP", "2.0", Transport.CreateTransport(type)),
                new OzTuple<string, int?>(hostPort[0], int.Parse(hostPort[1])),
                new List<ViaParams> { new ViaParams("branch", "z9hG4bK" + Guid.NewGuid().ToString("N")) }.Concat(viaParams).ToList());
            var headers = new List<Header>
            {
                new Via(via),
                new ValueHeader(HeaderType.MaxForwards, "70"),
                new From(new NameAddress("Alice", new AddrSpec(AddrSpecType.Sip, "alice", "127.0.0.1", null, null)), new List<GenericParam> { new GenericParam("tag", "a1") }),
                new To(new NameAddress(null, uri), null),
                new CallID(Guid.NewGuid().ToString("N")),
                new CSeq(1, new Method(MethodType.Options, "OPTIONS")),
                new Contact(new ContactParam(new AddrSpec(AddrSpecType.Sip, "alice", sentBy, null, null), null)),
            };
            return new Request(new RequestLine(new Method(MethodType.Options, "OPTIONS"), uri), headers, null);
        }

        /// <summary>
        /// A 200 OK to the request, with its Via, From, To, Call-ID and CSeq.
        /// </summary>
        internal static Response Ok(Request request)
        {
            var headers = request.Headers.Where(h => h is Via || h is From || h is To || h is CallID || h is CSeq).Select(h => h.Clone()).ToList();
            return new Response(new StatusLine(200, "OK"), headers, null);
        }
    }
}
