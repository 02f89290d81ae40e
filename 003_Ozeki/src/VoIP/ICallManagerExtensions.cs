/*
 * Holds three settable hooks: a call filter, an extension status checker and a transfer filter.
 */
using Ozeki.Network;

namespace Ozeki.VoIP
{
    public interface ICallManagerExtensions
    {
        ICallFilter CallFilter { get; set; }

        IExtensionStatusChecker ExtensionStatusChecker { get; set; }

        ITransferFilter TransferFilter { get; set; }
    }
}
