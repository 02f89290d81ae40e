/*
 * Event data describing one registration state transition, from PrevState to State, with the SIP
 * status code, reason phrase and error that came with it. The setters are internal, so the values
 * are read-only outside the assembly.
 */
using System;

namespace Ozeki.VoIP
{
    public class RegistrationStateChangedArgs : EventArgs
    {
        public int StatusCode
        {
            get;
            internal set;
        }
        public string ReasonPhrase
        {
            get;
            internal set;
        }

        public RegState PrevState
        {
            get;
            internal set;
        }

        public RegState State
        {
            get;
            internal set;
        }

        public RegError Error
        {
            get;
            internal set;
        }

        public RegistrationStateChangedArgs()
        {
        }

        /// <summary>
        /// Only the two states are required; omitted values default to status 0, a null reason and
        /// RegError.NoError.
        /// </summary>
        public RegistrationStateChangedArgs(RegState prevState, RegState state, int statusCode = 0, string reason = null, RegError error = RegError.NoError)
        {
            this.PrevState = prevState;
            this.State = state;
            this.StatusCode = statusCode;
            this.ReasonPhrase = reason;
            this.Error = error;
        }
    }
}
