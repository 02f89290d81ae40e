using System;
using System.Collections.Generic;
using System.Security.Cryptography;

namespace Ozeki.VoIP
{
    /// <summary>
    /// The digest algorithms a <see cref="DigestScheme"/> can be made for.
    /// </summary>
    public enum AuthenticationScheme
    {
        /// <summary>Digest with MD5 (RFC 2617).</summary>
        DigestMD5,
        /// <summary>Digest with SHA-256 (RFC 7616).</summary>
        DigestSHA256
    }

    /// <summary>
    /// The digest computation shared by the schemes: HA1 = H(user:realm:password),
    /// HA2 = H(method:uri) (or H(method:uri:H(body)) for auth-int), and the response with or
    /// without qop (RFC 2617 section 3.2.2, RFC 7616 section 3.4.1).
    /// </summary>
    public abstract class DigestSchemeBase : AbstractDigestScheme
    {
        /// <summary>The nonce count sent with a qop response (each computation is the first use).</summary>
        protected const string NonceCount = "00000001";

        /// <summary>The qop value the scheme answers with; null for none.</summary>
        protected abstract string Qop { get; }

        /// <summary>
        /// Computes the Authorization credentials answering the challenge.
        /// </summary>
        public override Credentials ComputeCredentials(Challenge challange, string method, string uri, string user, string password, string entityBody, string clientNonce = null)
        {
            string realm = challange.GetElement(DigElementType.Realm)?.Value ?? string.Empty;
            string nonce = challange.GetElement(DigElementType.Nonce)?.Value ?? string.Empty;
            DigestElement opaque = challange.GetElement(DigElementType.Opaque);

            using (HashAlgorithm hash = CreateHashAlgorithm())
            {
                string ha1 = ComputeHashString(hash, user + ":" + realm + ":" + password);
                string ha2 = Qop == "auth-int"
                    ? ComputeHashString(hash, method + ":" + uri + ":" + ComputeHashString(hash, entityBody ?? string.Empty))
                    : ComputeHashString(hash, method + ":" + uri);

                var elements = new List<DigestElement>
                {
                    new DigestElement(DigElementType.Username, user),
                    new DigestElement(DigElementType.Realm, realm),
                    new DigestElement(DigElementType.Nonce, nonce),
                    new DigestElement(DigElementType.DigestUri, uri),
                };
                string response;
                if (Qop == null)
                {
                    response = ComputeHashString(hash, ha1 + ":" + nonce + ":" + ha2);
                    elements.Add(new DigestElement(DigElementType.DResponse, response));
                }
                else
                {
                    string cnonce = clientNonce ?? Convert.ToHexString(RandomNumberGenerator.GetBytes(8)).ToLowerInvariant();
                    response = ComputeHashString(hash, ha1 + ":" + nonce + ":" + NonceCount + ":" + cnonce + ":" + Qop + ":" + ha2);
                    elements.Add(new DigestElement(DigElementType.DResponse, response));
                    elements.Add(new DigestElement(DigElementType.CNonce, cnonce));
                    elements.Add(new DigestElement(DigElementType.Nc, NonceCount));
                    elements.Add(new DigestElement(DigElementType.Qop, Qop));
                }
                elements.Add(new DigestElement(DigElementType.Algorithm, Algorithm));
                if (opaque != null)
                {
                    elements.Add(new DigestElement(DigElementType.Opaque, opaque.Value));
                }
                return new Credentials("Digest", elements);
            }
        }

        /// <summary>
        /// The algorithm, and the qop the scheme offers.
        /// </summary>
        protected override List<DigestElement> CreateChallengeDigestElements()
        {
            var elements = new List<DigestElement> { new DigestElement(DigElementType.Algorithm, Algorithm) };
            if (Qop != null)
            {
                elements.Add(new DigestElement(DigElementType.Qop, Qop));
            }
            return elements;
        }
    }

    /// <summary>Digest without qop (RFC 2069 compatible response).</summary>
    public abstract class DigestWithoutQopScheme : DigestSchemeBase
    {
        /// <summary>None.</summary>
        protected override string Qop => null;
    }

    /// <summary>Digest with qop=auth.</summary>
    public abstract class DigestQopAuthScheme : DigestSchemeBase
    {
        /// <summary>auth.</summary>
        protected override string Qop => "auth";
    }

    /// <summary>Digest with qop=auth-int (the body is hashed into HA2).</summary>
    public abstract class DigestQopAuthIntScheme : DigestSchemeBase
    {
        /// <summary>auth-int.</summary>
        protected override string Qop => "auth-int";
    }

    /// <summary>MD5 digest without qop.</summary>
    public class DigestMD5WithoutQopScheme : DigestWithoutQopScheme
    {
        /// <summary>MD5.</summary>
        protected override string Algorithm => "MD5";

        /// <summary>An MD5 hash.</summary>
        protected override HashAlgorithm CreateHashAlgorithm() => MD5.Create();
    }

    /// <summary>SHA-256 digest without qop.</summary>
    public class DigestSHA256WithoutQopScheme : DigestWithoutQopScheme
    {
        /// <summary>SHA-256.</summary>
        protected override string Algorithm => "SHA-256";

        /// <summary>A SHA-256 hash.</summary>
        protected override HashAlgorithm CreateHashAlgorithm() => SHA256.Create();
    }

    /// <summary>MD5 digest with qop=auth.</summary>
    public class DigestMD5QopAuthScheme : DigestQopAuthScheme
    {
        /// <summary>MD5.</summary>
        protected override string Algorithm => "MD5";

        /// <summary>An MD5 hash.</summary>
        protected override HashAlgorithm CreateHashAlgorithm() => MD5.Create();
    }

    /// <summary>SHA-256 digest with qop=auth.</summary>
    public class DigestSHA256QopAuthScheme : DigestQopAuthScheme
    {
        /// <summary>SHA-256.</summary>
        protected override string Algorithm => "SHA-256";

        /// <summary>A SHA-256 hash.</summary>
        protected override HashAlgorithm CreateHashAlgorithm() => SHA256.Create();
    }

    /// <summary>SHA-256 digest with qop=auth-int.</summary>
    public class DigestSHA256QopAuthIntScheme : DigestQopAuthIntScheme
    {
        /// <summary>SHA-256.</summary>
        protected override string Algorithm => "SHA-256";

        /// <summary>A SHA-256 hash.</summary>
        protected override HashAlgorithm CreateHashAlgorithm() => SHA256.Create();
    }
}
