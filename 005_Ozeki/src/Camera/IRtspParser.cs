/*
 * Turns raw RTSP text into a parsed message object.
 */
namespace Ozeki.Camera;

internal interface IRtspParser
{
	AbstractRtspMessage Parse(string data);
}
