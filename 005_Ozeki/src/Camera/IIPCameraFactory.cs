/*
 * Builds IP camera objects from a host name and credentials, and exposes a connection count.
 */
namespace Ozeki.Camera;

internal interface IIPCameraFactory
{
    int ConnectionCount { get; }

    AbstractIPCamera CreateCamera(string domainHost, string userName, string password, CameraTransportType preferredTransportType = CameraTransportType.UDP, bool getCameraInfos = false);
}
