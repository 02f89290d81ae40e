/*
 * Chooses the Linux change source when OSHelper reports Linux, otherwise the Windows one.
 */
using Ozeki.Common;

namespace Ozeki.Network
{
	internal static class NetworkChangeFactory
    {
        public static INetworkChange Create()
        {
			if (OSHelper.IsLinux)
            {
				return new NetworkChangeLinux();
            }
            else
            {
				return new NetworkChangeWindows();
            }
        }
	}
}
