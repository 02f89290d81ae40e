/*
 * Represents a SIP request method as an enum Type plus the Token text written into messages. The
 * string constructor maps the six standard names to their types and keeps any other text as an
 * Extension. CreateMethod goes the other way, from type to canonical token. Equality and hashing
 * use Type for standard methods and Token for extensions.
 */
using System;

namespace Ozeki.VoIP
{
    public class Method : ISIPMessagePart, ISIPCloneable<Method>
    {
        public MethodType Type { get; private set; }
        public string Token { get; private set; }
        public Method(MethodType v, string t)
        {
            this.Type = v;
            this.Token = t;
        }
        /// <summary>
        /// Matching is exact and case-sensitive: "INVITE" gives Invite, but "invite" becomes an
        /// Extension with token "invite". A null m throws on the first Equals call.
        /// </summary>
        public Method(string m)
        {
            if (m.Equals("INVITE"))
            {
                this.Type = MethodType.Invite;
                this.Token = "INVITE";
                return;
            }
            if (m.Equals("ACK"))
            {
                this.Type = MethodType.Ack;
                this.Token = "ACK";
                return;
            }
            if (m.Equals("BYE"))
            {
                this.Type = MethodType.Bye;
                this.Token = "BYE";
                return;
            }
            if (m.Equals("CANCEL"))
            {
                this.Type = MethodType.Cancel;
                this.Token = "CANCEL";
                return;
            }
            if (m.Equals("OPTIONS"))
            {
                this.Type = MethodType.Options;
                this.Token = "OPTIONS";
                return;
            }
            if (m.Equals("REGISTER"))
            {
                this.Type = MethodType.Register;
                this.Token = "REGISTER";
                return;
            }

            
            // Unrecognized text is kept verbatim, so SIPStringPart writes it back unchanged.
            this.Type = MethodType.Extension;
            this.Token = m;
        }
        public string SIPStringPart()
        {
            return Token;
        }
        /// <summary>
        /// Only the six standard types are accepted; Extension or any other value throws
        /// ArgumentException because it has no fixed token.
        /// </summary>
        public static Method CreateMethod(MethodType m)
        {
            switch (m)
            {
                case MethodType.Ack:
                    return new Method(m, "ACK");
                case MethodType.Bye:
                    return new Method(m, "BYE");
                case MethodType.Cancel:
                    return new Method(m, "CANCEL");
                case MethodType.Invite:
                    return new Method(m, "INVITE");
                case MethodType.Options:
                    return new Method(m, "OPTIONS");
                case MethodType.Register:
                    return new Method(m, "REGISTER");
                default:
                    throw new ArgumentException("CreateCSeq:" + m.ToString());
            }
        }
        public Method SIPClone()
        {
            return new Method(this.Type, this.Token);
        }
        public override bool Equals(object obj)
        {
            if (obj == this)
            {
                return true;
            }
            Method tmp = obj as Method;
            if (tmp == null)
            {
                return false;
            }

            // Extensions are told apart by their text and standard methods by type alone, so the
            // token of a standard method plays no part in equality.
            if (this.Type == MethodType.Extension)
            {
                return this.Token.Equals(tmp.Token);
            }
            else
            {
                return this.Type == tmp.Type;
            }
        }
        /// <summary>
        /// Follows the same split as Equals: standard methods hash by Type only, so methods that
        /// compare equal by type also get equal hashes.
        /// </summary>
        public override int GetHashCode()
        {
            if (this.Type == MethodType.Extension)
            {
                return 23 * Type.GetHashCode() + Token.GetHashCode();
            }
            else
            {
                return Type.GetHashCode();
            }
            
        }
    }
}
