/*
 * Stages of an RTSP session, each named for the request it follows.
 */
using Ozeki.Camera;

namespace Ozeki.Camera;

public enum RtspState
{
    Initial = 0,
    AfterOptions = 5,
    AfterDescribe = 10,
    AfterSetup = 15,
    AfterPlay = 20,
    AfterTeardown = 50
}
