/*
 * Implemented by types that can render themselves as RTSP text.
 */
namespace Ozeki.Camera;

internal interface IRtspString
{
    string ToRtspString();
}
