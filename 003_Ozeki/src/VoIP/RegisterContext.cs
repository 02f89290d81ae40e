/*
 * Carries one REGISTER exchange as event data: the request, its response, whether it unregisters,
 * the expiry values and the public RegInfo. Most setters are internal, but Error and ErrorReason
 * are public, so handlers outside the assembly can set them.
 */
using System;
namespace Ozeki.VoIP
{
    public class RegisterContext : EventArgs
    {
        public Request RegisterRequest
        {
            get;
            internal set;
        }

        public Response Response
        {
            get;
            internal set;
        }

        public bool IsUnregisterRequest
        {
            get;
            internal set;
        }

        public int Expires
        {
            get;
            internal set;
        }

        public int MinExpires
        {
            get;
            internal set;
        }

        
        public RegError Error
        {
            get;
            set;
        }

        
        public string ErrorReason
        {
            get;
            set;
        }

        public RegInfo PublicInfo
        {
            get;
            internal set;
        }
    }
}
