/*
 * Describes one RTSP client as a data-contract object: address, credentials, transport, SDP and
 * supported methods, which RtspCameraClient reuses when it is given an existing instance. Each new
 * instance draws a random five-character ID.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Ozeki.Common;
using Ozeki.Network;

namespace Ozeki.Camera
{
    [DataContract(Name = "RtspClientInfo", Namespace = "Ozeki.Camera")]
    public class RtspClientInfo
    {
        [DataMember]
        public string ID { get; set; }
        [DataMember]
        public string OriginalRtspUri { get; set; }
        [DataMember]
        public string Username { get; set; }
        [DataMember]
        public string Password { get; set; }
        [DataMember]
        public TransportType Protocol { get; set; }
        [DataMember]
        public string SDP { get; set; }
        [DataMember]
        public List<RtspMethod> SupportedMethods { get; set; }

        public RtspClientInfo()
        {
            ID = OzCommonStrings.RandomString(5);
        }
    }
}
