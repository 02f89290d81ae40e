/*
 * Converts an Account into a SIPAddress from its display name, user name and host name.
 */
namespace Ozeki.VoIP
{
    public static class AccountEx
    {
        public static SIPAddress ToSIPAddress(this Account account)
        {
            return new SIPAddress(account.DisplayName, account.UserName, account.HostName);
        }
    }
}
