/*
 * Carries the hex card ID string delivered by an NFC change event.
 */
using System;

namespace Ozeki
{
    public class NfcChangedEventArgs : EventArgs
    {
        public string IDHex { get; private set; }

        public NfcChangedEventArgs(string idHex)
        {
            this.IDHex = idHex;
        }
    }
}
