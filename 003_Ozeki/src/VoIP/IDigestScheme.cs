/*
 * Computes digest credentials for a challenge, with an optional body and client nonce. It also
 * creates challenges from a realm, a nonce and a stale flag.
 */
namespace Ozeki.VoIP
{
    public interface IDigestScheme
    {      
        Credentials ComputeCredentials(Challenge challange, string method, string uri,
            string user, string password, string? entityBody, string? clientNonce = null);
        Challenge CreateChallenge(string realm, string nonce, bool isStaleNonce);
    }
}
