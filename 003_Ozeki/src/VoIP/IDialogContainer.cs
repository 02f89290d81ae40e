/*
 * Holds SIP dialogs. TryAdd and TryRemoveDialog report success as a bool, and lookups work by
 * dialog ID, by pending dialog ID or by a SIP message. Events announce dialogs that were added and
 * dialogs that were terminated.
 */
using System;
using Ozeki.Common;
using Ozeki.VoIP;

namespace Ozeki.VoIP
{
    public interface IDialogContainer
    {
        int Count { get; }
        bool TryAdd(ISIPDialog dialog);
        bool TryRemoveDialog(DialogID dialogID);
        bool Contains(DialogID dialogID);
        ISIPDialog TryGetDialog(DialogID dialogID);
        ISIPDialog TryGetDialog(PendingDialogID pDialogID);
        ISIPDialog TryGetDialog(SIPMessage msg);
        void Clear();

        event EventHandler<GenericEventArgs<ISIPDialog>> DialogAdded;
        event EventHandler<DialogTerminatedArgs> DialogTerminated;
    }
}
