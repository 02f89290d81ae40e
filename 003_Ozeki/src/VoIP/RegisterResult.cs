/*
 * Result of a registration attempt, used as event data. The parameterless and status-only
 * constructors chain to the two-argument one, so a default result has Status OK and a null
 * ReasonPhrase; Expires and MinExpires start at 0.
 */
using System;
namespace Ozeki.VoIP
{
    public class RegisterResult : EventArgs
    {
        public RegisterStatus Status
        {
            get;
            set;
        }

        public string ReasonPhrase
        {
            get;
            set;
        }

        public int Expires 
        {
            get;
            set;
        }

        public int MinExpires 
        {
            get;
            set;
        }

        public RegisterResult() : this(RegisterStatus.OK, null)
		{
		}

        public RegisterResult(RegisterStatus status) : this(status, null)
        {
        }

        public RegisterResult(RegisterStatus status, string reasonPhrase)
        {
            this.Status = status;
            this.ReasonPhrase = reasonPhrase;
        }
    }
}
