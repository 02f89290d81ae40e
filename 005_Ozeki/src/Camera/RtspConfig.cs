using System.Net;
using Ozeki.Network;

namespace Ozeki.Camera
{
    /// <summary>
    /// What an RTSP client connects with: the camera's URI, the credentials and the media
    /// transport. Two configurations with the same values are equal.
    /// </summary>
    public class RtspConfig
    {
        /// <summary>
        /// Creates the configuration.
        /// </summary>
        public RtspConfig(string originalRtspUri, NetworkCredential credential, TransportType protocol)
        {
            OriginalRtspUri = originalRtspUri;
            Credential = credential ?? new NetworkCredential();
            Protocol = protocol;
        }

        /// <summary>The URI given for the camera.</summary>
        public string OriginalRtspUri { get; private set; }

        /// <summary>The user name and password.</summary>
        public NetworkCredential Credential { get; private set; }

        /// <summary>The transport of the media (UDP or TCP interleaved).</summary>
        public TransportType Protocol { get; private set; }

        /// <summary>
        /// True when the other configuration has the same URI, user name, password and protocol.
        /// </summary>
        public bool Equals(RtspConfig other)
        {
            return other != null && OriginalRtspUri == other.OriginalRtspUri && Protocol == other.Protocol
                && Credential.UserName == other.Credential.UserName && Credential.Password == other.Credential.Password;
        }

        /// <inheritdoc/>
        public override bool Equals(object obj)
        {
            return Equals(obj as RtspConfig);
        }

        /// <inheritdoc/>
        public override int GetHashCode()
        {
            return (OriginalRtspUri ?? string.Empty).GetHashCode() ^ (int)Protocol;
        }
    }
}
