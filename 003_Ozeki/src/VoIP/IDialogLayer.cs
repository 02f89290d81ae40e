using Ozeki.Network;

namespace Ozeki.VoIP
{
    /// <summary>
    /// The dialog protocol layer; it also accepts extension factories.
    /// </summary>
    public interface IDialogLayer : ISIPProtocolLayer, IDialogMessageHelper
    {
        void RegisterExtension(AbstractExtensionFactory abstractExtensionFactory);
    }
}
