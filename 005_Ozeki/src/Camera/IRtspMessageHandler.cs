/*
 * Receives parsed RTSP messages; requests carry their transport, but responses do not.
 */
using Ozeki.Network;

namespace Ozeki.Camera;

internal interface IRtspMessageHandler
{
	void OnRequestReceived(TransportInfo transportInfo, RtspMessage rtspMessage);
	void OnResponseReceived(RtspMessage rtspMessage);
}
