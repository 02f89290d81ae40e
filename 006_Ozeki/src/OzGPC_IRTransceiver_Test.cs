/*
 * Test panel for an IR transceiver device. A text box and a Send button let the user enter an
 * optional protocol and a hex keycode, which the click handler splits and passes to the device's
 * SendKeyCode. Received keycodes and send confirmations arrive through two device events and are
 * written to the panel's event log. The subscriptions made in the constructor last until Dispose,
 * which removes them before it releases the controls.
 */
using System;
namespace Ozeki
{
    public class OzGPC_IRTransceiver_Test : OzGPC_Device
    {
        private OzIRTransceiver _device;
        private OzGPC_TextBox _textbox;
        private OzGPC_Button _buttonSend;
        public OzGPC_IRTransceiver_Test(OzIRTransceiver device) : base(device)
        {
            _device = device;
            _device.OnKeycodeReceived += _device_OnKeycodeReceived;
            _device.OnSendResponse += _device_OnSendResponse;
        }

        public override OzGPC GetTestGPC()
        {
            OzGPC_List list = new OzGPC_List() { Orientation = OzListItemType.Vertical };

            _buttonSend = new OzGPC_Button("Send");
            _buttonSend.JS.OnClick += Send_OnClick;

            _textbox = new OzGPC_TextBox();
            _textbox.Placeholder = "samsung_0xe0e0a05f";

            list.AddItems(_textbox, _buttonSend);

            return list;
        }

        private void Send_OnClick(object sender, OzAjaxUpdateArgs e)
        {
            if (_device != null && !string.IsNullOrEmpty(_textbox.Value))
            {
                // The value is split at every underscore. "samsung_0xe0e0a05f" gives ["samsung",
                // "0xe0e0a05f"] and is sent with protocol samsung. "0xf53b340c" gives a single
                // part and is sent with an empty protocol. With three or more parts, such as
                // "a_b_c", only the first two are used.
                string[] separatedMessage = _textbox.Value.Split('_');

                if (separatedMessage.Length == 1)
                {
                    _device.SendKeyCode("", separatedMessage[0].Trim());
                }
                else if (separatedMessage.Length > 1)
                {
                    _device.SendKeyCode(separatedMessage[0].Trim(), separatedMessage[1].Trim());
                }
            }
        }

        private void _device_OnKeycodeReceived(object sender, OzIRTransceiverArgs e)
        {
            AppendEvent($"Received - Type: {e.Type}, Keycode Hex: {e.KeyCodeHex}");
        }

        private void _device_OnSendResponse(object sender, OzIRTransceiverArgs e)
        {
            AppendEvent($"Sent - Type: {e.Type}, Keycode Hex: {e.KeyCodeHex}");
        }

        public override void Dispose()
        {
            // IsDisposed is checked again inside the lock so that two concurrent Dispose calls
            // release the controls only once.
            if (IsDisposed) return;
            lock (SYNC)
            {
                if (IsDisposed) return;

                if (_device != null)
                {
                    _device.OnKeycodeReceived -= _device_OnKeycodeReceived;
                    _device.OnSendResponse -= _device_OnSendResponse;
                }

                if (_buttonSend != null)
                {
                    _buttonSend.JS.OnClick -= Send_OnClick;
                    _buttonSend.Dispose();
                    _buttonSend = null;
                }

                if (_textbox != null)
                {
                    _textbox.Dispose();
                    _textbox = null;
                }

                base.Dispose();
            }
        }

    }
}
