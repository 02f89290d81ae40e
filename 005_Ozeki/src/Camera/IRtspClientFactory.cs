/*
 * Hands out an RTSP camera client for a given configuration.
 */
namespace Ozeki.Camera;

internal interface IRtspClientFactory
{
	RtspCameraClient GetClient(RtspConfig config);
}
