using System;
using System.Collections.Generic;
using System.Linq;

namespace Ozeki.VoIP
{
    /*
     * WWW-Authenticate  =  "WWW-Authenticate" HCOLON challenge
     * Proxy-Authenticate  =  "Proxy-Authenticate" HCOLON challenge
     * Proxy-Authorization  =  "Proxy-Authorization" HCOLON credentials
     * Authorization  =  "Authorization" HCOLON credentials
     * challenge  =  ("Digest" LWS digest-cln *(COMMA digest-cln)) / other-challenge
     * other-challenge  =  auth-scheme LWS auth-param *(COMMA auth-param)
     * auth-scheme  =  token
     * auth-param  =  token EQUAL (token / quoted-string)
     * digest-cln  =  realm / domain / nonce / opaque / stale / algorithm / qop-options / auth-param
     * realm  =  "realm" EQUAL realm-value
     * realm-value  =  quoted-string
     * domain  =  "domain" EQUAL LDQUOT URI *( 1*SP URI ) RDQUOT
     * URI  =  absoluteURI / abs-path
     * nonce  =  "nonce" EQUAL nonce-value
     * nonce-value  =  quoted-string
     * opaque  =  "opaque" EQUAL quoted-string
     * stale  =  "stale" EQUAL ( "true" / "false" )
     * algorithm  =  "algorithm" EQUAL ( "MD5" / "MD5-sess" / token )
     * qop-options  =  "qop" EQUAL LDQUOT qop-value *("," qop-value) RDQUOT
     * qop-value  =  "auth" / "auth-int" / token
     * credentials  =  ("Digest" LWS digest-response) / other-response
     * digest-response  =  dig-resp *(COMMA dig-resp)
     * dig-resp  =  username / realm / nonce / digest-uri / dresponse / algorithm / cnonce / opaque / message-qop / nonce-count / auth-param
     * username  =  "username" EQUAL username-value
     * username-value  =  quoted-string
     * digest-uri  =  "uri" EQUAL LDQUOT digest-uri-value RDQUOT
     * digest-uri-value  =  rquest-uri
     * message-qop  =  "qop" EQUAL qop-value
     * cnonce  =  "cnonce" EQUAL cnonce-value
     * cnonce-value  =  nonce-value
     * nonce-count  =  "nc" EQUAL nc-value
     * nc-value  =  8LHEX
     * dresponse  =  "response" EQUAL request-digest
     * request-digest  =  LDQUOT 16LHEX RDQUOT
     * other-response  =  auth-scheme LWS auth-param *(COMMA auth-param)
     * LHEX  =  DIGIT / %x61-66 ;lowercase a-f
     */

    public class Credentials : ISIPMessagePart, ISIPCloneable<Credentials>
    {
        /// <summary>
        /// Response elements sent in Authorization or Proxy-Authorization.
        /// </summary>
        public IEnumerable<DigestElement> DigResp { get; private set; }
        public string CredentialType { get; private set; }

        /// <summary>
        /// Proxy-Authenticate, Proxy-Authorization, WWW-Authorization, Authorization
        /// </summary>
        public Credentials(string credentialType, IEnumerable<DigestElement> ds)
        {
            // The sequence is stored as given; a lazy sequence is enumerated again on each use.
            DigResp = ds;
            CredentialType =  credentialType;
        }

        public string SIPStringPart()
        {
            //digest-response  =  dig-resp *(COMMA dig-resp)
            return CredentialType + " " + Util.InnerSepPrintList(DigResp.Cast<ISIPMessagePart>(), ",");
        }

        /// <summary>
        /// First element of the given type, or null if there is none.
        /// </summary>
        public DigestElement GetResponseItem(DigElementType t)
        {
            foreach (var de in DigResp)
            {
                if (de.Type == t)
                    return de;
            }
            return null;
        }

        public Credentials SIPClone()
        {
            // Each element is cloned, so the copy shares no DigestElement instance with this one.
            DigestElement[] ndr = new DigestElement[DigResp.Count()];
            int i = 0;
            foreach (var dr in DigResp)
                ndr[i++] = dr.SIPClone();
            return new Credentials(CredentialType, ndr);
        }

        /// <summary>
        /// Same subset rule as Challenge: elements found only in c are not checked, and the
        /// credential type must match exactly, including case.
        /// </summary>
        public override bool Equals(object obj)
        {
            Credentials c = obj as Credentials;
            if (c == null)
                return false;

            if (!CredentialType.Equals(c.CredentialType))
                return false;

            foreach (var de in DigResp)
            {
                if (!c.DigResp.Contains(de))
                    return false;
            }

            return true;
        }
    } // public class Credentials : ISIPMessagePart, ISIPCloneable<Credentials> (ends)
} // namespace Ozeki.VoIP (ends)
