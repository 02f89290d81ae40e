using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.Cryptography.X509Certificates;
using Ozeki.Common;
using Ozeki.Media;
using Ozeki.Network;

namespace Ozeki.VoIP
{
    /// <summary>
    /// The quality of the video sent.
    /// </summary>
    public enum VideoQuality
    {
        /// <summary>Poor.</summary>
        Poor,
        /// <summary>Normal.</summary>
        Normal,
        /// <summary>Good.</summary>
        Good,
        /// <summary>Very good.</summary>
        VeryGood,
        /// <summary>Excellent.</summary>
        Excellent,
        /// <summary>Best.</summary>
        Best,
    }

    /// <summary>
    /// A codec the calls may use, by its RTP payload type.
    /// </summary>
    public class CodecInfo
    {
        /// <summary>Creates the codec's entry.</summary>
        public CodecInfo(int payloadType, string name, MediaType mediaType)
        {
            PayloadType = payloadType;
            Name = name;
            MediaType = mediaType;
            Enabled = true;
        }

        /// <summary>The RTP payload type.</summary>
        public int PayloadType { get; private set; }

        /// <summary>The codec's name.</summary>
        public string Name { get; private set; }

        /// <summary>Audio or video.</summary>
        public MediaType MediaType { get; private set; }

        /// <summary>True when calls may use it.</summary>
        public bool Enabled { get; set; }
    }

    /// <summary>
    /// A certificate the PBX's TLS listeners present.
    /// </summary>
    public class CertificateInfo
    {
        /// <summary>Creates the entry of the certificate.</summary>
        public CertificateInfo(X509Certificate2 certificate)
        {
            Certificate = certificate;
        }

        /// <summary>The certificate.</summary>
        public X509Certificate2 Certificate { get; private set; }
    }

    /// <summary>
    /// The SIP ports the PBX was told to listen on: on every address, or on one address.
    /// </summary>
    public class ListenPortConfigContainer
    {
        /// <summary>Ports listened on every local address (a new address is listened on too).</summary>
        public List<OzTuple<int, TransportType>> AnyAddressPorts { get; } = new List<OzTuple<int, TransportType>>();

        /// <summary>Ports listened on one address.</summary>
        public List<Endpoint> FixedAddressPorts { get; } = new List<Endpoint>();
    }

    /// <summary>
    /// The PBX's settings, with the call-limit settings; every change is told through
    /// <see cref="PropertyChanged"/>.
    /// </summary>
    public class Configurator : IConfigurator, ICallLimitConfigurator
    {
        private string _userAgentName = "PBX";
        private int _registrationExpireTime = 3600;
        private string _sdpSessionName = "PBX";
        private int _sessionTimerInterval = 100;
        private int _nonceExpirationTime = 300;
        private string _realm = "pbx";
        private string _unauthWarningMessage = string.Empty;
        private IEnumerable<Endpoint> _listenedEndpoints = new List<Endpoint>();
        private NatConfiguration _natConfiguration;
        private int _natQueryInterval = 300;
        private List<CertificateInfo> _certificates = new List<CertificateInfo>();
        private readonly List<CodecInfo> _codecs = new List<CodecInfo>
        {
            new CodecInfo((int)CodecPayloadType.G711U, "PCMU", MediaType.Audio),
            new CodecInfo((int)CodecPayloadType.G711A, "PCMA", MediaType.Audio),
        };
        private VideoQuality _videoEncoderQuality = VideoQuality.Normal;
        private SRTPMode _srtpMode = SRTPMode.None;
        private MediaInactivityTimeoutConfig _mediaInactivityTimeoutConfig;
        private CallLimitMode _maxCallLimitMode = CallLimitMode.OzekiDemoSpeech;
        private string _customSpeechText = string.Empty;
        private string _customWavFilePath = string.Empty;

        /// <inheritdoc />
        public event PropertyChangedEventHandler PropertyChanged;

        private void Set<T>(ref T field, T value, [CallerMemberName] string name = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
                return;
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        /// <inheritdoc />
        public string Server_UserAgentName { get => _userAgentName; set => Set(ref _userAgentName, value); }

        /// <inheritdoc />
        public int Registration_DefaultExpireTime { get => _registrationExpireTime; set => Set(ref _registrationExpireTime, value); }

        /// <inheritdoc />
        public string SDP_SessionName { get => _sdpSessionName; set => Set(ref _sdpSessionName, value); }

        /// <inheritdoc />
        public int SessionTimerInterval { get => _sessionTimerInterval; set => Set(ref _sessionTimerInterval, value); }

        /// <inheritdoc />
        public int Authentication_NonceExpirationTime { get => _nonceExpirationTime; set => Set(ref _nonceExpirationTime, value); }

        /// <inheritdoc />
        public string Authentication_Realm { get => _realm; set => Set(ref _realm, value); }

        /// <inheritdoc />
        public string Authentication_UnauthWarningMessage { get => _unauthWarningMessage; set => Set(ref _unauthWarningMessage, value); }

        /// <summary>The endpoints the PBX listens on (set by the PBX when its listeners change).</summary>
        public IEnumerable<Endpoint> ListenedEndpoints { get => _listenedEndpoints; set => Set(ref _listenedEndpoints, value); }

        /// <inheritdoc />
        public NatConfiguration NatConfiguration { get => _natConfiguration; set => Set(ref _natConfiguration, value); }

        /// <inheritdoc />
        public int NatQueryInterval { get => _natQueryInterval; set => Set(ref _natQueryInterval, value); }

        /// <inheritdoc />
        public List<CertificateInfo> Certificates { get => _certificates; set => Set(ref _certificates, value); }

        /// <summary>The codecs, the most preferred first.</summary>
        public IEnumerable<CodecInfo> Codecs
        {
            get
            {
                lock (_codecs)
                    return _codecs.ToList();
            }
        }

        /// <inheritdoc />
        public VideoQuality VideoEncoderQuality { get => _videoEncoderQuality; set => Set(ref _videoEncoderQuality, value); }

        /// <inheritdoc />
        public SRTPMode SRTPMode { get => _srtpMode; set => Set(ref _srtpMode, value); }

        /// <inheritdoc />
        public MediaInactivityTimeoutConfig MediaInactivityTimeoutConfig { get => _mediaInactivityTimeoutConfig; set => Set(ref _mediaInactivityTimeoutConfig, value); }

        /// <inheritdoc />
        public CallLimitMode MaxCallLimitMode { get => _maxCallLimitMode; set => Set(ref _maxCallLimitMode, value); }

        /// <inheritdoc />
        public string CustomSpeechText { get => _customSpeechText; set => Set(ref _customSpeechText, value); }

        /// <inheritdoc />
        public string CustomWavFilePath { get => _customWavFilePath; set => Set(ref _customWavFilePath, value); }

        /// <summary>Enables the codec and puts it first.</summary>
        public void EnableCodec(int payloadType)
        {
            SetCodec(payloadType, true);
        }

        /// <summary>Disables the codec.</summary>
        public void DisableCodec(int payloadType)
        {
            SetCodec(payloadType, false);
        }

        private void SetCodec(int payloadType, bool enabled)
        {
            lock (_codecs)
            {
                var codec = _codecs.FirstOrDefault(c => c.PayloadType == payloadType);
                if (codec == null)
                    return;
                codec.Enabled = enabled;
                if (enabled)
                {
                    _codecs.Remove(codec);
                    _codecs.Insert(0, codec);
                }
            }
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Codecs)));
        }
    }
}
