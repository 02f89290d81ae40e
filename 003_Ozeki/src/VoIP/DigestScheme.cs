/*
 * Defines how digest authentication builds challenges and computes credentials. DigestScheme wraps
 * one MD5 or SHA-256 implementation without qop, chosen from an AuthenticationScheme value, and
 * forwards both calls to it. AbstractDigestScheme gives subclasses a shared challenge builder that
 * adds the nonce, the realm and an optional stale flag before the subclass's own elements. It also
 * provides a helper that hashes a string and returns the result as lowercase hex.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Ozeki.VoIP
{
    /// <summary>
    /// (WWW-)Authentication challenge parts used: par. 17.3 of RFC3261
    /// algorithm
    /// nonce
    /// qop
    /// realm
    /// stale
    /// </summary>
    public interface IDigestScheme
    {
        Challenge CreateChallenge(string realm, string nonce, Boolean isStaleNonce);
        Credentials ComputeCredentials(Challenge challange, string method, string uri, string user, string password, string entityBody, string clientNonce = null);
    }

    internal class DigestScheme : IDigestScheme
    {
        private IDigestScheme _scheme;

        public DigestScheme(AuthenticationScheme authScheme)
        {
            // Only DigestMD5 and DigestSHA256 are handled; any other value throws during
            // construction, so a constructed wrapper always has a delegate.
            switch (authScheme) 
            {
                case AuthenticationScheme.DigestMD5:
                    _scheme = new DigestMD5WithoutQopScheme();
                    break;
                case AuthenticationScheme.DigestSHA256:
                    _scheme = new DigestSHA256WithoutQopScheme();
                    break;
                default:
                    throw new NotImplementedException("Authentication scheme not supported: " + authScheme.ToString());
            }
        }

        public Credentials ComputeCredentials(Challenge challange, string method, string uri, string user, string password, string entityBody, string clientNonce = null)
        {
            return _scheme.ComputeCredentials(challange, method, uri, user, password, entityBody, clientNonce);
        }

        public Challenge CreateChallenge(string realm, string nonce, bool isStaleNonce)
        {
            return _scheme.CreateChallenge(realm, nonce, isStaleNonce);
        }
    }

    public abstract class AbstractDigestScheme : IDigestScheme
    {
        protected abstract string Algorithm { get; }
        protected abstract System.Security.Cryptography.HashAlgorithm CreateHashAlgorithm();

        public abstract Credentials ComputeCredentials(Challenge challange, string method, string uri, string user, string password, string entityBody, string clientNonce = null);
        protected abstract List<DigestElement> CreateChallengeDigestElements();

        public Challenge CreateChallenge(string realm, string nonce, bool isStaleNonce)
        {
            // The nonce comes first and the realm second; the stale flag and the subclass elements
            // are appended after these.
            var digestElements = new List<DigestElement>
            {
                new DigestElement(DigElementType.Nonce, nonce),
                new DigestElement(DigElementType.Realm, realm),
            };
            // Stale is added only for a stale nonce, and it prints bare as stale=true.
            if (isStaleNonce) 
            {
                digestElements.Add(new DigestElement(DigElementType.Stale, "true"));    
            }
            // The subclass supplies its remaining elements, which are appended after the common
            // ones.
            var additionalDigestElements = CreateChallengeDigestElements();
            digestElements.AddRange(additionalDigestElements);
            return new Challenge("Digest", digestElements);
        }

        protected string ComputeHashString(System.Security.Cryptography.HashAlgorithm algorithm, string key)
        {
            byte[] hashBytes = algorithm.ComputeHash(Encoding.Default.GetBytes(key));
            StringBuilder hash = new StringBuilder();
            // Each byte becomes two lowercase hex digits, so an MD5 digest yields 32 characters
            // and a SHA-256 digest yields 64.
            for (int i = 0; i < hashBytes.Length; i++)
            {
                hash.Append(hashBytes[i].ToString("x2")); // lowercase E.G. 1e3c85 instead of uppercase E.G 1E3C85
            }

            return hash.ToString();
        }
    } // public abstract class  AbstractDigestScheme : IDigestScheme (ends)
} // namespace Ozeki.VoIP (ends)
