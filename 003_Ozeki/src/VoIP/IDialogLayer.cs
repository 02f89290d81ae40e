using Ozeki.Network;

namespace Ozeki.VoIP
{
    /// <summary>
    /// The dialog protocol layer; it also accepts extension factories.
    /// </summary>
    public interface IDialogLayer : ISIPProtocolLayer, IDialogMessageHelper
    {
        void RegisterExtension(AbstractExtensionFactory abstractExtensionFactory);

        /// <summary>Sends a request or answer of the user agent down the stack.</summary>
        void TransmitMessage(SIPMessage msg);
    }
}
