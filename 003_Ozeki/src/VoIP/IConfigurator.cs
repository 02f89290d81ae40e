using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using Ozeki.Common;
using Ozeki.Media;
using Ozeki.Network;


namespace Ozeki.VoIP
{    
    /// <summary>
    /// Configurator for call.
    /// </summary>
    public interface IConfigurator : System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>Gets or sets the user agent field for SIP request messages.</summary>
        string Server_UserAgentName { get; set; }

        /// <summary>Gets or sets the default contact expire time in registration requests.</summary>
        int Registration_DefaultExpireTime { get; set; }        

        /// <summary>Gets or sets the name of sessions.</summary>
        /// <remarks>See the details in Section 5.2 RFC3264</remarks>
        string SDP_SessionName { get; set; }

        /// <summary>Gets or sets the interval for timed events in the SIP objects. The value is in milliseconds.</summary>
        int SessionTimerInterval { get; set; }

        /// <summary>Gets or sets the time when the Nonce expires.</summary>
        int Authentication_NonceExpirationTime { get; set; }
        
        /// <summary>
        /// Gets or sets the realm that is used for authentication challenges at the SIP server.
        /// Must be the same for the extensions and the SIP extension provider.
        /// </summary>
        string Authentication_Realm { get; set; }

        /// <summary>
        /// Gets or sets the warning message that is used for unauthorized SIP messages.
        /// If it is not set (string.empty) then no warning header is used. 
        /// </summary>
        string Authentication_UnauthWarningMessage { get; set; }

        /// <summary>
        /// Getter for the endpoints which handle all generation of SIP messages. 
        /// </summary>
        IEnumerable<Endpoint> ListenedEndpoints { get; }

        /// <summary>
        /// Gets or sets the NAT configuration.
        /// </summary>
        NatConfiguration NatConfiguration { get; set; }

        /// <summary>
        /// Gets or sets the interval of the nat query.
        /// </summary>
        int NatQueryInterval { get; set; }                     

        /// <summary>
        /// Gets or sets the certificate information.
        /// </summary>
        List<CertificateInfo> Certificates { get; set; }

        /// <summary>
        /// A collection of the listed <see cref="CodecInfo"/> objects which are are used
        /// by the related calls. 
        /// </summary>
        IEnumerable<CodecInfo> Codecs { get; }

        /// <summary>
        /// Defines the quality of the sent video.
        /// </summary>
        /// <value>A VideoQuality enum value: Poor, Normal, Good, VeryGood, Excellent or Best.</value>
        VideoQuality VideoEncoderQuality { get; set; }

        /// <summary>
        /// The choosen option for the use of SRTP.
        /// </summary>
        SRTPMode SRTPMode { get; set; }

        /// <summary>
        /// Inactivity detection parameters in the call config.
        /// Administrative properties.
        /// 
        /// Administratot can set the behaviour of the inactivity timeout mechanism.
        /// 
        /// UA automatically listens calls and detect if any RTP or RTCP packet is arrived in the defined period.
        /// Interval and the related action can be defined with this properties.
        /// 
        /// Inactivity detection means that in both directions all rtp and rtcp packets are arrived 
        /// from the connecting media pair.
        /// </summary>
        MediaInactivityTimeoutConfig? MediaInactivityTimeoutConfig { get; set; }

        /// <summary>
        /// Enables a codec and gives it higher priority for outgoing calls.
        /// </summary>
        void EnableCodec(int payloadType);

        /// <summary>
        /// Disables a codec. A disabled codec cannot be used, in either direction.
        /// </summary>
        void DisableCodec(int payloadType);
    }
}
