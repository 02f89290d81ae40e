/*
 * Supplies MD5 hashing and the "MD5" algorithm name to the qop auth-int digest scheme base.
 */
namespace Ozeki.VoIP
{
    public class DigestMD5QopAuthIntScheme : DigestQopAuthIntScheme
    {
        protected override string Algorithm => "MD5";

        protected override System.Security.Cryptography.HashAlgorithm CreateHashAlgorithm()
        {
            return System.Security.Cryptography.MD5.Create();
        }
    }
}
