/*
 * Exposes a register manager for an object that can register.
 */
namespace Ozeki.VoIP
{
    public interface ICanRegister
    {
        IRegisterManager Register { get; }
    }
}
