/*
 * Treats only RegState.RegistrationSucceeded as registered; every other state yields false.
 */
namespace Ozeki.VoIP
{
    public static class RegStateEx
    {
        public static bool IsRegistered(this RegState state)
        {
            return (state == RegState.RegistrationSucceeded);
        }
    }
}
