/*
 * Holds a digest authentication challenge as a scheme name plus its parameter elements, which can
 * be looked up by type, printed as a header value, deep-cloned or compared.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ozeki.VoIP
{
    public class Challenge : ISIPMessagePart, ISIPCloneable<Challenge>
    {
        public string AuthScheme { get; private set; }
        public IEnumerable<DigestElement> AuthParam { get; private set; }

        public Challenge(string auth, IEnumerable<DigestElement> ap)
        {
            AuthScheme = auth;
            AuthParam = ap;
        }

        public DigestElement GetElement(DigElementType type)
        {
            // Returns the first element of the given type, or null when none matches.
            return AuthParam.FirstOrDefault(param =>
            {
                return param.Type == type;
            });
        }

        public string SIPStringPart()
        {
            return AuthScheme + " " + Util.InnerSepPrintList(AuthParam.Cast<ISIPMessagePart>(), ", ");
        }

        public Challenge SIPClone()
        {
            return new Challenge(AuthScheme, SIPClonableUtils.SIPCloneEnum<DigestElement>(AuthParam));
        }


        public override bool Equals(object obj)
        {
            Challenge c = obj as Challenge;
            if (c == null)
                return false;
            if (!AuthScheme.Equals(c.AuthScheme))
                return false;

            // Equality is one-way: every element here must appear in the other challenge, so extra
            // elements in the other one still compare equal.
            foreach (DigestElement de in AuthParam)
            {
                if (!c.AuthParam.Contains(de))
                    return false;
            }

            return true;
        }
    } // public class Challenge : ISIPMessagePart, ISIPCloneable<Challenge> (ends)
} // namespace Ozeki.VoIP (ends)
