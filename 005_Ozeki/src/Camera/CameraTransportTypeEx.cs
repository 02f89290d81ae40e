/*
 * Maps the camera-level transport choice onto the network layer's transport type.
 */
namespace Ozeki.Camera
{
    internal static class CameraTransportTypeEx
    {
        internal static Network.TransportType AsTransportType(this CameraTransportType type)
        {
            switch (type)
            {
                case CameraTransportType.UDP:
                    return Network.TransportType.Udp;
                case CameraTransportType.TCP:
                    return Network.TransportType.Tcp;
                // Any value other than UDP or TCP, such as an undefined integer cast to the enum,
                // falls back to UDP.
                default:
                    return Network.TransportType.Udp;
            }
        }
    }
}
