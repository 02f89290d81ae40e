/*
 * Extension method that turns a CameraProtocolType into its upper-case name, such as RTSP to
 * "RTSP".
 */
using System;

namespace Ozeki.Camera
{
    public static class CameraProtocolTypeEx
    {
        public static string AsString(this CameraProtocolType protocol)
        {
            switch (protocol)
            {
                case CameraProtocolType.HTTP:
                    return "HTTP";
                case CameraProtocolType.HTTPS:
                    return "HTTPS";
                case CameraProtocolType.RTSP:
                    return "RTSP";
                // Any value outside the three listed cases yields an empty string rather than
                // throwing.
                default:
                    return String.Empty;
            }
        }
    }
}
