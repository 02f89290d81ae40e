/*
 * Models one name=value parameter of a digest challenge or credentials header. Elements built from
 * a known type take their wire name from RespString, while elements built from a raw name are
 * typed AuthParam. The type then decides whether the value is quoted when printed, and cloning
 * picks the matching constructor so a custom name survives the copy.
 */
using System;

namespace Ozeki.VoIP
{
    public class DigestElement : ISIPMessagePart, ISIPCloneable<DigestElement>
    {
        public DigElementType Type { get; private set; }
        public string Name { get; private set; }
        public string Value { get; private set; }

        public DigestElement(DigElementType type, string value)
        {
            // RespString throws for AuthParam and any unmapped type, so this constructor accepts
            // only the named types; other parameters need the name-based constructor.
            Name = RespString(type);
            Type = type;
            Value = value;
        }

        public DigestElement(string name, string value)
        {
            Name = name;
            Type = DigElementType.AuthParam;
            Value = value;
        }

        /// <summary>
        /// Maps a known element type to its lowercase header name; AuthParam has no fixed name and
        /// reaches the throwing default.
        /// </summary>
        public static string RespString(DigElementType t)
        {
            switch (t)
            {
                case DigElementType.Algorithm:
                    return "algorithm";
                case DigElementType.CNonce:
                    return "cnonce";
                case DigElementType.DigestUri:
                    return "uri";
                case DigElementType.DResponse:
                    return "response";
                case DigElementType.Nc:
                    return "nc";
                case DigElementType.Nonce:
                    return "nonce";
                case DigElementType.Opaque:
                    return "opaque";
                case DigElementType.Qop:
                    return "qop";
                case DigElementType.Realm:
                    return "realm";
                case DigElementType.Username:
                    return "username";
                case DigElementType.Stale:
                    return "stale";
                case DigElementType.Domain:
                    return "domain";
                case DigElementType.NextNonce:
                    return "nextnonce";
                case DigElementType.RspAuth:
                    return "rspauth";
                default:
                    throw new ArgumentException("Auth-param in digresp");
            }
        }

        public string SIPStringPart()
        {
            // Algorithm, nc, qop, stale and free auth-params print bare, e.g. qop=auth, while all
            // others are quoted, e.g. nonce="abc".
            if (Type == DigElementType.Algorithm
                || Type == DigElementType.Nc
                || Type == DigElementType.Qop
                || Type == DigElementType.AuthParam
                || Type == DigElementType.Stale)
                return Name + "=" + Value;
            else
                return Name + "=\"" + Value + "\"";
        }

        public DigestElement SIPClone()
        {
            // AuthParam must go through the name-based constructor, because the type-based one
            // would throw in RespString.
            if (Type == DigElementType.AuthParam)
                return new DigestElement(Name, Value);
            return new DigestElement(Type, Value);
        }

        public override bool Equals(object obj)
        {
            DigestElement d = obj as DigestElement;
            if (d == null)
                return false;

            // Name and value comparisons are ordinal and case-sensitive, so "MD5" and "md5"
            // differ.
            if (!Name.Equals(d.Name))
                return false;

            if (!Value.Equals(d.Value))
                return false;

            if (!Type.Equals(d.Type))
                return false;

            return true;
        }

    } // public class DigestElement : ISIPMessagePart, ISIPCloneable<DigestElement> (ends)
} // namespace Ozeki.VoIP (ends)
