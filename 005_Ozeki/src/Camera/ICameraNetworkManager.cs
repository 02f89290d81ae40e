using Ozeki.Common;
using System.Collections.ObjectModel;
using Ozeki.Network;
using System.Net.Sockets;
using Ozeki.VoIP;
using Ozeki.Media;

namespace Ozeki.Camera
{
    /// <summary>
    /// Interface that contains information about and Internet connection of the camera and 
    /// enables DNS, default gateway, Hostname and (NTP) Network Time setups.
    /// </summary>
    public interface ICameraNetworkManager
    {
        /// <summary>
        /// HTTP port of the camera.
        /// </summary>
        CameraPort HttpPort { get; set; }
        /// <summary>
        /// HTTPS port of the camera.
        /// </summary>
        CameraPort HttpsPort { get; set; }
        /// <summary>
        /// RTSP port of the camera.
        /// </summary>
        CameraPort RtspPort { get; set; }
        /// <summary>
        /// MAC address of the camera.
        /// </summary>
        string DeviceMacAddress { get; }
        /// <summary>
        /// A collection of available IP configurations of the camera.
        /// </summary>
        ObservableCollection<CameraNetworkConfig> NetworkConfigurations { get; }
        /// <summary>
        /// The configuration chosen by default.
        /// </summary>
        CameraNetworkConfig DefaultConfig { get; }
        /// <summary>
        /// A method to gets the camera's preset ports.
        /// </summary>
        void GetPorts();
        /// <summary>
        /// A method to gets the network information.
        /// </summary>
        void GetNetworkInfo();
        /// <summary>
        /// A method to gets the camera's current host name.
        /// </summary>
        void GetHostName();
        /// <summary>
        /// A method to gets the camera's DNS.
        /// </summary>
        void GetDNS();
        /// <summary>
        /// A method to gets the NTP Network Time.
        /// </summary>
        void GetNTP();
        /// <summary>
        /// A method to apply the modified configurations.
        /// </summary>
        void ApplyConfig();
    }
}
