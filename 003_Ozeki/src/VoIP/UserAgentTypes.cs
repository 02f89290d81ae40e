using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using Ozeki.Common;
using Ozeki.Network;

namespace Ozeki.VoIP
{
    /// <summary>How a phone line keeps its way to the registrar open.</summary>
    public enum KeepAliveMode
    {
        /// <summary>No keep-alive.</summary>
        NONE,
        /// <summary>An OPTIONS request on each interval.</summary>
        OPTIONS,
        /// <summary>An empty line pair (CRLF CRLF) on the transport on each interval.</summary>
        CRLF
    }

    /// <summary>Whether the media of the calls is encrypted (SRTP).</summary>
    public enum SRTPMode
    {
        /// <summary>Plain RTP.</summary>
        None
    }

    /// <summary>The registration state of a phone line.</summary>
    public enum RegState
    {
        /// <summary>Not registered (never, or unregistered).</summary>
        NotRegistered,
        /// <summary>A REGISTER is on its way.</summary>
        RegistrationRequested,
        /// <summary>The registrar accepted the binding.</summary>
        RegistrationSucceeded,
        /// <summary>An unregistering REGISTER is on its way.</summary>
        UnregRequested,
        /// <summary>The registration failed; the error and status code tell why.</summary>
        Error
    }

    /// <summary>Why a registration failed.</summary>
    public enum RegError
    {
        /// <summary>No error.</summary>
        NoError,
        /// <summary>The registrar could not be reached (no answer, or the transport failed).</summary>
        ConnectionError,
        /// <summary>The registrar refused the credentials.</summary>
        AuthenticationError,
        /// <summary>The registrar answered with another failure.</summary>
        RegistrarError
    }

    /// <summary>The outcome of a register attempt.</summary>
    public enum RegisterStatus
    {
        /// <summary>Accepted.</summary>
        OK,
        /// <summary>Refused or failed.</summary>
        Failed
    }

    /// <summary>
    /// An instant message (SIP MESSAGE, RFC 3428) sent or received by a phone line.
    /// </summary>
    public class InstantMessage : EventArgs
    {
        /// <summary>Creates the message.</summary>
        public InstantMessage(string id, string sender, string recipient, string content, string contentType = "text/plain")
        {
            ID = id;
            Sender = sender;
            Recipient = recipient;
            Content = content;
            ContentType = string.IsNullOrEmpty(contentType) ? "text/plain" : contentType;
        }

        /// <summary>The message of a MESSAGE request: sender and recipient as user@host, its body and Content-Type.</summary>
        public static InstantMessage FromRequest(Request request)
        {
            SIPAddress from = request.From.ToSIPAddress();
            SIPAddress to = request.To.ToSIPAddress();
            VoIPMediaType type = request.GetHeader<ContentType>()?.MediaType;
            return new InstantMessage(request.CallID?.Value, from.UserName + "@" + from.Address, to.UserName + "@" + to.Address,
                request.Body, type == null ? "text/plain" : type.Type + "/" + type.SubType);
        }

        /// <summary>The ID of the message (the Call-ID of its request).</summary>
        public string ID { get; private set; }

        /// <summary>The sender (user, or user@host).</summary>
        public string Sender { get; private set; }

        /// <summary>The recipient (user, user@host, or a SIP URI).</summary>
        public string Recipient { get; private set; }

        /// <summary>The text.</summary>
        public string Content { get; private set; }

        /// <summary>The MIME type of the text.</summary>
        public string ContentType { get; private set; }
    }

    /// <summary>
    /// The answer to an instant message that was sent.
    /// </summary>
    public class SIPInstantMessageResult : EventArgs
    {
        /// <summary>Creates the result.</summary>
        public SIPInstantMessageResult(InstantMessage message, int statusCode, string reasonPhrase)
        {
            Message = message;
            StatusCode = statusCode;
            ReasonPhrase = reasonPhrase;
        }

        /// <summary>The message that was sent.</summary>
        public InstantMessage Message { get; private set; }

        /// <summary>The status code of the final answer (408 when none came).</summary>
        public int StatusCode { get; private set; }

        /// <summary>The reason phrase of the answer.</summary>
        public string ReasonPhrase { get; private set; }
    }

    /// <summary>
    /// A message handed to an extension (a phone line sends it on as an instant message).
    /// </summary>
    public class Message
    {
        /// <summary>Creates the message.</summary>
        public Message(string id, string sender, string recipient, string content, string contentType)
        {
            ID = id;
            Sender = sender;
            Recipient = recipient;
            Content = content;
            ContentType = contentType;
        }

        /// <summary>The ID.</summary>
        public string ID { get; private set; }

        /// <summary>The sender.</summary>
        public string Sender { get; private set; }

        /// <summary>The recipient.</summary>
        public string Recipient { get; private set; }

        /// <summary>The text.</summary>
        public string Content { get; private set; }

        /// <summary>The MIME type.</summary>
        public string ContentType { get; private set; }
    }

    /// <summary>
    /// What an answer to OPTIONS tells of the other side.
    /// </summary>
    public class OptionsResult : EventArgs
    {
        /// <summary>The status code of the answer (408 when none came).</summary>
        public int StatusCode { get; set; }

        /// <summary>The methods of its Allow header.</summary>
        public IEnumerable<string> AllowedMethods { get; set; }

        /// <summary>Its User-Agent (or Server) header.</summary>
        public string UserAgent { get; set; }
    }

    /// <summary>
    /// Named values attached to a line or call by the user.
    /// </summary>
    public class PropertyCollection : Dictionary<string, object>
    {
    }

    /// <summary>
    /// What a user agent instance sees of an incoming request when it decides whether it is its.
    /// </summary>
    public class SIPRequestInfo
    {
        /// <summary>The transport the request arrived on.</summary>
        public TransportInfo TransportInfo { get; set; }

        /// <summary>The Request-URI.</summary>
        public SIPAddress RequestURI { get; set; }
    }

    /// <summary>
    /// Builds the <see cref="SIPRequestInfo"/> of a request.
    /// </summary>
    public static class SIPRequestInfoEx
    {
        /// <summary>The transport and Request-URI of the request.</summary>
        public static SIPRequestInfo FromRequest(this Request request)
        {
            return new SIPRequestInfo { TransportInfo = request.TransportInfo, RequestURI = request.RequestLine.Uri.ToSIPAddress() };
        }
    }

    /// <summary>
    /// Reads parts of SIP messages.
    /// </summary>
    public static class SIPMessageUtils
    {
        /// <summary>The user name of the request's (Proxy-)Authorization credentials, or null.</summary>
        public static string GetUserNameFromAuthHeader(Request request)
        {
            foreach (AuthorizationHeader header in request.Headers.OfType<AuthorizationHeader>())
            {
                DigestElement user = header.Credentials.GetResponseItem(DigElementType.Username);
                if (user != null)
                {
                    return user.Value;
                }
            }
            return null;
        }

        /// <summary>A request inside a dialog: its To header has a tag.</summary>
        public static bool IsMidDialogRequest(Request request)
        {
            return SIPMessageTags.ToTag(request) != null;
        }
    }

    /// <summary>
    /// What was dialed: a bare number or name, or a SIP address.
    /// </summary>
    public class InternalDialInfo
    {
        /// <summary>The dialed text.</summary>
        public string Dialed { get; set; }

        /// <summary>The dialed SIP address (null when a bare number was dialed).</summary>
        public SIPAddress SIPDialed { get; set; }
    }

    /// <summary>
    /// Which headers of an incoming call are kept (filled by the calls step).
    /// </summary>
    public class InboundCallHeaderMapping
    {
        /// <summary>A copy.</summary>
        public InboundCallHeaderMapping Clone()
        {
            return (InboundCallHeaderMapping)MemberwiseClone();
        }
    }

    /// <summary>Which headers an outgoing call carries.</summary>
    public interface IOutboundCallHeaderMapping
    {
    }

    /// <summary>The default outgoing header mapping.</summary>
    public class OutboundCallHeaderMapping : IOutboundCallHeaderMapping
    {
    }

    /// <summary>Applies the inbound mapping of a line to its incoming calls.</summary>
    public class InboundCallHeaderMapper
    {
        /// <summary>Creates the mapper.</summary>
        public InboundCallHeaderMapper(InboundCallHeaderMapping mapping)
        {
            Mapping = mapping;
        }

        /// <summary>The mapping.</summary>
        public InboundCallHeaderMapping Mapping { get; private set; }

        /// <summary>The arguments of an incoming INVITE's headers.</summary>
        public InviteArgs Convert(InviteHeaders headers)
        {
            return new InviteArgs(headers.DialInfo, headers.MediaDescription);
        }
    }

    /// <summary>Applies the outbound mapping of a line to its outgoing calls.</summary>
    public class OutboundCallHeaderMapper
    {
        /// <summary>Creates the mapper.</summary>
        public OutboundCallHeaderMapper(IOutboundCallHeaderMapping mapping)
        {
            Mapping = mapping;
        }

        /// <summary>The mapping.</summary>
        public IOutboundCallHeaderMapping Mapping { get; private set; }
    }

    /// <summary>
    /// The CSeq numbers of a user agent instance's requests outside dialogs.
    /// </summary>
    public class CSequencer
    {
        private int _value;

        /// <summary>The next number (the first is 1).</summary>
        public int GetNext()
        {
            return Interlocked.Increment(ref _value);
        }
    }

    /// <summary>
    /// What the managers of a SIP client share: the client, its CSeq numbers, logger, the
    /// library's dependency container and the lock of the client.
    /// </summary>
    public class SIPUAManagerBaseArgs
    {
        /// <summary>Creates the arguments.</summary>
        public SIPUAManagerBaseArgs(SIPUAC client, CSequencer cSequencer, ILog logger, DependencyContainer container)
        {
            Client = client;
            CSequencer = cSequencer;
            Logger = logger;
            Container = container;
            Sync = new object();
        }

        /// <summary>The client.</summary>
        public SIPUAC Client { get; private set; }

        /// <summary>The CSeq numbers of the client.</summary>
        public CSequencer CSequencer { get; private set; }

        /// <summary>The logger of the client.</summary>
        public ILog Logger { get; private set; }

        /// <summary>The library's dependency container.</summary>
        public DependencyContainer Container { get; private set; }

        /// <summary>The lock of the client.</summary>
        public object Sync { get; private set; }
    }

    /// <summary>Decides whether an incoming request belongs to a user agent instance.</summary>
    public interface ISourceIdentifier
    {
        /// <summary>True when the request is the instance's.</summary>
        bool Identify(SIPUAInstanceInfo instanceInfo, SIPRequestInfo info);
    }

    /// <summary>The account side of a line's configuration.</summary>
    public interface ISIPClientConfiguration
    {
        /// <summary>The account.</summary>
        SIPAccount SIPAccount { get; }
    }

    /// <summary>What the user agent reads of a line's configuration.</summary>
    public interface ISIPConfiguration
    {
        /// <summary>Requests go to the outbound proxy when one is set.</summary>
        bool UseOutboundProxyAddress { get; }

        /// <summary>The identity is given explicitly (not taken from requests).</summary>
        bool ExplicitIdentity { get; }

        /// <summary>The NAT settings.</summary>
        INatConfiguration NatConfig { get; }
    }

    /// <summary>Makes the SIP client of a phone line.</summary>
    public interface ISIPClientFactory
    {
        /// <summary>The client of the configuration.</summary>
        SIPUAC Create(PhoneLineConfiguration config);
    }

    /// <summary>Makes phone lines.</summary>
    public interface IPhoneLineFactory
    {
        /// <summary>A line that registers (when its account asks so) with the account's registrar.</summary>
        AbstractPhoneLine CreatePhoneLine(PhoneLineConfiguration config);

        /// <summary>A line that listens on its local address and port and does not register.</summary>
        AbstractPhoneLine CreateDirectIPPhoneLine(DirectIPPhoneLineConfig config);
    }

    /// <summary>A SIP client (a phone line).</summary>
    public interface ISIPClient
    {
    }

    /// <summary>Something with a line configuration.</summary>
    public interface ISIPClientConfigurable
    {
    }

    /// <summary>A phone call of a line.</summary>
    public interface IPhoneCall : ICall
    {
    }

    /// <summary>
    /// A phone line as its user sees it.
    /// </summary>
    public interface IPhoneLine : IDisposable
    {
        /// <summary>Incoming calls are refused.</summary>
        bool DoNotDisturb { get; set; }

        /// <summary>Incoming calls are answered at once.</summary>
        bool AutoAnswer { get; set; }

        /// <summary>The configuration.</summary>
        ISIPClientConfiguration Config { get; }

        /// <summary>The registration data.</summary>
        RegInfo RegistrationInfo { get; }

        /// <summary>The registration state.</summary>
        RegState RegState { get; }

        /// <summary>Decides which incoming requests are the line's.</summary>
        ISourceIdentifier SourceIdentifier { get; set; }

        /// <summary>The user's named values.</summary>
        PropertyCollection CustomProperties { get; }

        /// <summary>The account.</summary>
        SIPAccount SIPAccount { get; }

        /// <summary>The calls of the line.</summary>
        IEnumerable<IPhoneCall> PhoneCalls { get; }

        /// <summary>The instant messaging of the line.</summary>
        IInstantMessageManager InstantMessaging { get; }

        /// <summary>The subscriptions of the line.</summary>
        ISIPSubscriptionManager Subscription { get; }

        /// <summary>Raised when the registration state changes.</summary>
        event EventHandler<RegistrationStateChangedArgs> RegistrationStateChanged;

        /// <summary>Raised when the line's local end point changes.</summary>
        event EventHandler<Ozeki.Media.VoIPEventArgs<IPEndPoint>> LocalEndPointChanged;
    }
}
