/*
 * Exposes camera creation through a static facade whose static constructor builds one
 * IPCameraFactoryImpl that every call and ConnectionCount then share. Both GetCamera overloads end
 * in that instance; the account overload only unpacks the account's fields. A private helper turns
 * a host or partial URL into an ONVIF device-service address.
 */
using Ozeki.Common;
using Ozeki.Network;
using System;

namespace Ozeki.Camera
{
    public static class IPCameraFactory
    {
        internal static IPCameraFactoryImpl Manager { get; private set; }

        public static int ConnectionCount => Manager.ConnectionCount;

        static IPCameraFactory()
        {
            Manager = new IPCameraFactoryImpl();
        }

        public static IIPCamera GetCamera(string domainHost, string userName, string password, CameraTransportType preferredTransportType = CameraTransportType.UDP, bool getCameraInfos = false)
        {
            return Manager.GetCamera(domainHost, userName, password, preferredTransportType, getCameraInfos);
        }

        public static IIPCamera GetCamera(IPCameraAccount account)
        {
            return GetCamera(account.Host, account.Username, account.Password, account.PreferredTransportType, account.GetCameraInfo);
        }

        private static string CreateOnvifDomain(string onvifDomain)
        {
            string result = onvifDomain;
            bool startsWithhttp = false;
            bool startsWithRtsp = false;

            if (onvifDomain.ToUpper().Trim().StartsWith("HTTP://"))
            {
                startsWithhttp = true;
            }
            else if (onvifDomain.ToUpper().Trim().StartsWith("RTSP://"))
            {
                startsWithRtsp = true;
            }

            if (!startsWithhttp && !startsWithRtsp)
            {
                result = string.Format("http://{0}/onvif/device_service", onvifDomain);
            }

            if (startsWithhttp && !onvifDomain.ToUpper().Contains("/ONVIF/DEVICE"))
            {
                result = string.Format("{0}/onvif/device_service", onvifDomain);
            }

            return result;
        }
    }
}
