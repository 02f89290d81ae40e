using Ozeki.Common;
using Ozeki.Network;
using System.Net.Sockets;


namespace Ozeki.Camera
{
    /// <summary>
    /// Interface that contains information about the type of the used communication protocol, the ports opened, and the port numbers used by that protocol 
    /// </summary>
    public interface ICameraPort
    {
        /// <summary>
        /// Indicates if the communication port is operational or not.
        /// </summary>
        bool Enabled { get; }
        /// <summary>
        /// The protocol conected to the port.
        /// </summary>
        CameraProtocolType Name { get; }
        /// <summary>
        /// The listening camera ports. Some devices has alternative ports.
        /// </summary>
        int[] Port { get; }
        /// <summary>
        /// Port and protocol type information in string format.
        /// </summary>
        /// <returns>Returns a string type information of the port and protocol type.</returns>
        string ToString();
    }
}
