/*
 * Merges newer network info into an existing one: a non-empty LocalAddress or non-null
 * PublicEndPoint replaces the old value, and TransportType is never copied.
 */
namespace Ozeki.VoIP
{
    public  static class  SIPClientNetworkInfoEx
    {
        public static void Update(this SIPClientNetworkInfo info, SIPClientNetworkInfo networkInfo)
        {
            if (!string.IsNullOrEmpty(networkInfo.LocalAddress))
                info.LocalAddress = networkInfo.LocalAddress;
            if (networkInfo.PublicEndPoint !=null)
                info.PublicEndPoint = networkInfo.PublicEndPoint;
        }
    }
}
