/*
 * Builds the IDigestScheme used to answer a given Challenge.
 */
namespace Ozeki.VoIP
{
    public interface ICredentialFactory
    {
        IDigestScheme CreateDigestScheme(Challenge challenge);
    }
}
