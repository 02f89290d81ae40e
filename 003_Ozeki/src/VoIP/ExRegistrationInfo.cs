/*
 * Extension helpers that write a RegInfo's state and expiry; UpdateExpires ignores zero or
 * negative values and otherwise stamps LastRegisterDate with the current local time.
 */
using System;
namespace Ozeki.VoIP
{
    public static class ExRegistrationInfo
    {
        public static void UpdateRegState(this RegInfo regInfo, RegState state)
        {
            regInfo.State = state;
        }

        public static void UpdateExpires(this RegInfo regInfo, int value)
        {
            if (value > 0)
            {
                regInfo.Expires = value;
                regInfo.LastRegisterDate = DateTime.Now;
            }
        }
    }
}
