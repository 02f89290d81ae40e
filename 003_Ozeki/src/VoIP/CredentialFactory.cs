/*
 * Picks a digest scheme implementation for a received challenge by reading its algorithm and qop
 * parameters. The trimmed, lowercased algorithm selects SHA-256 when it equals "sha-256" and MD5
 * otherwise. The first non-blank qop element selects the auth or auth-int variant, and a challenge
 * with no non-blank qop gets the variant without qop.
 */
using System;

namespace Ozeki.VoIP
{
    public class CredentialFactory : ICredentialFactory
    {
        public IDigestScheme CreateDigestScheme(Challenge challenge)
        {
            string algorithm = getAlgorithm(challenge);
            foreach (var param in challenge.AuthParam)
            {
                // Only the first qop element with a non-blank value decides. A value such as
                // "auth,auth-int" is not split, so it matches neither literal and falls through to
                // the auth variant.
                if (param.Type == DigElementType.Qop && !String.IsNullOrEmpty(param.Value.Trim()))
                {
                    if(param.Value == "auth")
                    {
                        return createDigestSchemeQopAuth(algorithm);
                    }
                    else if(param.Value == "auth-int")
                    {
                        return createDigestSchemeQopAuthInt(algorithm);
                    }
                    else
                    {
                        return createDigestSchemeQopAuth(algorithm);
                    }
                }
            }
            return createDigestSchemeWithoutQop(algorithm);
        }

        /// <summary>
        /// Returns the first algorithm element's value trimmed and lowercased, so "SHA-256 "
        /// becomes "sha-256". An empty value or a missing algorithm element defaults to "md5".
        /// </summary>
        private string getAlgorithm(Challenge challenge)
        {
            foreach (var param in challenge.AuthParam)
            {
                if(param.Type == DigElementType.Algorithm)
                {
                    if (String.IsNullOrEmpty(param.Value))
                    {
                        return "md5";
                    }
                    else
                    {
                        return param.Value.Trim().ToLower();
                    }
                }
            }
            return "md5";
        }

        private IDigestScheme createDigestSchemeQopAuth(string algorithm)
        {
            // Any name other than "sha-256", including "md5-sess", lands in the default MD5
            // branch.
            switch(algorithm)
            {
                case "sha-256":
                    return new DigestSHA256QopAuthScheme();
                default:
                    return new DigestMD5QopAuthScheme();
            }
        }

        private IDigestScheme createDigestSchemeQopAuthInt(string algorithm)
        {
            switch (algorithm)
            {
                case "sha-256":
                    return new DigestSHA256QopAuthIntScheme();
                default:
                    return new DigestMD5QopAuthIntScheme();
            }
        }

        private IDigestScheme createDigestSchemeWithoutQop(string algorithm)
        {
            switch (algorithm)
            {
                case "sha-256":
                    return new DigestSHA256WithoutQopScheme();
                default:
                    return new DigestMD5WithoutQopScheme();
            }
        }


    } // public class CredentialFactory : ICredentialFactory (ends)
} // namespace Ozeki.VoIP (ends)
