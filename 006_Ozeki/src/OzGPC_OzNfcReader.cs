/*
 * Shows an NFC reader's card events in a device panel. The constructor subscribes to OnNfcChanged,
 * each change appends the card ID in hex as an event line, and Dispose detaches that handler
 * before base disposal.
 */
namespace Ozeki
{
    public class OzGPC_OzNfcReader : OzGPC_Device
    {
        private OzNfcReader _nfcController;
        public OzGPC_OzNfcReader(OzNfcReader nfcControllerInstance) : base(nfcControllerInstance)
        {
            _nfcController = nfcControllerInstance;
            _nfcController.OnNfcChanged += _nfcController_NfcChanged;
        }

        public override OzGPC GetTestGPC()
        {
            return new OzGPC_Label("Received card ID: ");
        }

        private void _nfcController_NfcChanged(object sender, NfcChangedEventArgs e)
        {
            AppendEvent("NFC Hex: " + e.IDHex);
        }

        public override void Dispose()
        {
            if (IsDisposed)
            {
                return;
            }
            // IsDisposed is checked again under SYNC so that a call which waited for the lock sees
            // a disposal completed in the meantime.
            lock (SYNC)
            {
                if (IsDisposed)
                {
                    return;
                }

                if (_nfcController != null)
                {
                    _nfcController.OnNfcChanged -= _nfcController_NfcChanged;
                }
                base.Dispose();
            }
        }
    }
}
