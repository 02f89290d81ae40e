/*
 * Extension setters for RegistrationStateChangedArgs, whose properties have internal setters; each
 * method assigns one property and does nothing else, so code in this assembly can fill an args
 * object step by step after creating it with the empty constructor.
 */
namespace Ozeki.VoIP
{
    public static class ExRegistrationStateChangedArgs
    {
        public static void SetStatusCode(this RegistrationStateChangedArgs args, int statusCode)
        {
            args.StatusCode = statusCode;
        }
        public static void SetReasonPhrase(this RegistrationStateChangedArgs args, string value)
        {
            args.ReasonPhrase = value;
        }

        public static void SetPrevState(this RegistrationStateChangedArgs args, RegState value)
        {
            args.PrevState = value;
        }

        public static void SetState(this RegistrationStateChangedArgs args, RegState value)
        {
            args.State = value;
        }

        public static void SetError(this RegistrationStateChangedArgs args, RegError value)
        {
            args.Error = value;
        }
    }
}
