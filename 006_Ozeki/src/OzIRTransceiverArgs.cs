using System;

namespace Ozeki
{
    /// <summary>
    /// Argument for OnKeycodeReceived and OnSendResponse events
    /// </summary>
    public class OzIRTransceiverArgs : EventArgs
    {
        /// <summary>
        /// The key code as hex text from the message, e.g. "0xe0e0a05f".
        /// </summary>
        public string KeyCodeHex { get; private set; }

        /// <summary>
        /// IR protocol type
        /// </summary>
        public string Type { get; private set; }

        /// <summary>
        /// Keycode comes first, then the protocol type.
        /// </summary>
        public OzIRTransceiverArgs(string keycode, string type)
        {
            KeyCodeHex = keycode;
            Type = type;
        }
    }
}
