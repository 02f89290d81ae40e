using System.Collections.Generic;
using System.Linq;
using Ozeki.Media;

namespace Ozeki.VoIP
{
    /// <summary>
    /// An INVITE of a call leg: what was dialed and the media offered.
    /// </summary>
    public class InviteArgs : System.EventArgs
    {
        /// <summary>Creates the arguments.</summary>
        public InviteArgs(DialInfo dialInfo, MediaDescription mediaDescription)
        {
            DialInfo = dialInfo;
            MediaDescription = mediaDescription;
        }

        /// <summary>What was dialed, with the caller ID.</summary>
        public DialInfo DialInfo { get; private set; }

        /// <summary>The media offered (null: none).</summary>
        public MediaDescription MediaDescription { get; private set; }

        /// <summary>What the other party told of itself.</summary>
        public UserSIPInfo OtherPartySIPInfo { get; set; }
    }

    /// <summary>
    /// An answer to an INVITE.
    /// </summary>
    public class InviteResponseArgs : System.EventArgs
    {
        /// <summary>Creates the answer of the status code.</summary>
        public InviteResponseArgs(int statusCode)
            : this(null, statusCode)
        {
        }

        /// <summary>Creates the answer of an extension.</summary>
        public InviteResponseArgs(string extensionID, int statusCode)
        {
            ExtensionID = extensionID;
            StatusCode = statusCode;
            Details = new InviteResponseDetails();
        }

        /// <summary>The answering extension (null: not named).</summary>
        public string ExtensionID { get; private set; }

        /// <summary>The status code.</summary>
        public int StatusCode { get; private set; }

        /// <summary>The reason phrase (null: the standard one).</summary>
        public string ReasonPhrase { get; set; }

        /// <summary>The media and redirection of the answer.</summary>
        public InviteResponseDetails Details { get; private set; }
    }

    /// <summary>
    /// The media and redirection an INVITE answer carries.
    /// </summary>
    public class InviteResponseDetails
    {
        /// <summary>The media answered (2xx, 183).</summary>
        public MediaDescription MediaDescription { get; set; }

        /// <summary>Where a 3xx sends the caller.</summary>
        public RedirectionInfo RedirectionInfo { get; set; }
    }

    /// <summary>
    /// A BYE.
    /// </summary>
    public class ByeRequestArgs : System.EventArgs
    {
    }

    /// <summary>
    /// A SIP INFO request with its content.
    /// </summary>
    public class InfoRequestArgs : System.EventArgs
    {
        /// <summary>The content.</summary>
        public InfoData Package { get; set; }
    }

    /// <summary>
    /// What a party tells of itself in its INVITE.
    /// </summary>
    public class UserSIPInfo
    {
        /// <summary>The party's SIP call info.</summary>
        public SIPCallBasicInfo Info { get; set; }

        /// <summary>The NAT settings of the party's media.</summary>
        public Ozeki.Network.INatConfiguration SDPNatConfig { get; set; }
    }

    /// <summary>
    /// The 3xx answers that redirect a caller; the value is the status code.
    /// </summary>
    public enum RedirectionType
    {
        /// <summary>300 Multiple Choices.</summary>
        MultipleChoices = 300,
        /// <summary>301 Moved Permanently.</summary>
        MovedPermanently = 301,
        /// <summary>302 Moved Temporarily.</summary>
        MovedTemporarily = 302,
        /// <summary>305 Use Proxy.</summary>
        UseProxy = 305,
        /// <summary>380 Alternative Service.</summary>
        AlternativeService = 380,
    }

    /// <summary>
    /// Where and how a caller is redirected.
    /// </summary>
    public class RedirectionInfo
    {
        /// <summary>Creates the redirection to a number.</summary>
        public RedirectionInfo(RedirectionType type, string target)
        {
            Type = type;
            Target = target;
        }

        /// <summary>Creates the redirection to a SIP address.</summary>
        public RedirectionInfo(RedirectionType type, SIPAddress targetSIPAddress)
            : this(type, targetSIPAddress?.UserName)
        {
            TargetSIPAddress = targetSIPAddress;
        }

        /// <summary>The kind of redirection.</summary>
        public RedirectionType Type { get; private set; }

        /// <summary>The number redirected to.</summary>
        public string Target { get; private set; }

        /// <summary>The SIP address redirected to (null: only a number).</summary>
        public SIPAddress TargetSIPAddress { get; private set; }

        /// <inheritdoc />
        public override string ToString()
        {
            return (int)Type + " " + (TargetSIPAddress != null ? TargetSIPAddress.ToString() : Target);
        }
    }

    /// <summary>
    /// How an outgoing leg is dialed.
    /// </summary>
    public class DialParameters
    {
        /// <summary>Creates the parameters of what is dialed.</summary>
        public DialParameters(DialInfo dialInfo)
        {
            DialInfo = dialInfo;
        }

        /// <summary>What is dialed.</summary>
        public DialInfo DialInfo { get; private set; }
    }

    /// <summary>
    /// Dialed info made from a target.
    /// </summary>
    public static class ExDialInfo
    {
        /// <summary>The dialed info of a number or, when given, a SIP address.</summary>
        public static DialInfo Create(string target, SIPAddress targetSIPAddress)
        {
            return new DialInfo(targetSIPAddress ?? new SIPAddress(target, string.Empty), null);
        }

        /// <summary>The dial info of an INVITE's arguments.</summary>
        public static DialInfo ToDialInfo(DialInfo dialInfo)
        {
            return dialInfo;
        }
    }

    /// <summary>
    /// The media a call leg agreed on: the channels of its SDP.
    /// </summary>
    public class MediaDescription
    {
        /// <summary>Creates the description of the SDP.</summary>
        public MediaDescription(SDPMessage sdp)
        {
            SDP = sdp;
        }

        /// <summary>The SDP.</summary>
        public SDPMessage SDP { get; private set; }

        /// <summary>The channels.</summary>
        public List<MediaChannelDescription> Channels => SDP.MediaChannels;

        /// <summary>The media types of the channels not refused (port 0).</summary>
        public IEnumerable<MediaType> ActiveMediaTypes => Channels.Where(c => c.Port != 0).Select(c => c.MediaType).Distinct().ToList();

        /// <summary>The remote address of the channel (its own connection address, or the session's).</summary>
        public string GetChannelRemoteAddress(int index)
        {
            if (index < 0 || index >= Channels.Count)
                return null;
            return Channels[index].ConnectionAddress ?? SDP.ConnectionAddress;
        }
    }

    /// <summary>
    /// The codecs a call leg uses, per channel.
    /// </summary>
    public class CallMediaInfo
    {
        /// <summary>The channels.</summary>
        public List<CallMediaChannelInfo> Channels { get; } = new List<CallMediaChannelInfo>();

        /// <summary>The info of the media description (empty for null).</summary>
        public static CallMediaInfo FromMediaDescription(MediaDescription mediaDescription)
        {
            var info = new CallMediaInfo();
            if (mediaDescription == null)
                return info;
            foreach (var channel in mediaDescription.Channels.Where(c => c.Port != 0))
            {
                var codec = channel.SupportedCodecs.FirstOrDefault();
                info.Channels.Add(new CallMediaChannelInfo(channel.MediaType) { Encoder = codec, Decoder = codec });
            }
            return info;
        }
    }
}
