/*
 * Holds the GUI side of the keypad device plus its help pages. OzGPC_OzKeyboardController
 * subscribes to the device's OnKeyboardInfo event when built and writes 'Key: x' to its event log
 * for each key, unsubscribing in Dispose. The help classes give, per board, the sketch or script,
 * wiring picture, libraries and parts list. OzKeyboardController_Help returns these board pages
 * and example messages.
 */
using System;
using System.Collections.Generic;

namespace Ozeki
{
    /// <summary>
    /// Carries a key as an int in a public field, unlike the char-based OzAjaxUpdateArgs_Key used
    /// by OnKeyboardInfo.
    /// </summary>
    public class OzKeyboardEventArgs : EventArgs
    {
      public int Key;

      public OzKeyboardEventArgs(int key)
      {
        this.Key = key;
      }
    }

    public class OzGPC_OzKeyboardController : OzGPC_Device
    {
        /// <summary>
        /// Kept so Dispose can remove the handler from the same instance the constructor subscribed
        /// to.
        /// </summary>
        private OzKeyboardController _keyboardController = null;

        public OzGPC_OzKeyboardController(OzKeyboardController keyboardControllerInstance)
            : base(keyboardControllerInstance)
        {
            _keyboardController = keyboardControllerInstance;

            _keyboardController.OnKeyboardInfo += _keyboardController_OnKeyboardInfo;
        }

        /// <summary>
        /// Called for every key event raised by the device while the panel is subscribed.
        /// </summary>
        private void _keyboardController_OnKeyboardInfo(object sender, OzAjaxUpdateArgs_Key e)
        {
            AppendEvent("Key: " + e.KeyChar);
        }

        /// <summary>
        /// Checked before and inside the lock so concurrent calls unsubscribe and dispose the base
        /// only once.
        /// </summary>
        public override void Dispose()
        {
            if (IsDisposed)
                return;

            lock (SYNC)
            {
                if (IsDisposed)
                    return;

                if (_keyboardController != null)
                {
                    _keyboardController.OnKeyboardInfo -= _keyboardController_OnKeyboardInfo;
                }

                base.Dispose();
            }
        }
    }

    /// <summary>
    /// Board pages share the sketch and library names; they differ in wiring picture and board name
    /// in Parts.
    /// </summary>
    class OzKeyboardController_Help_ArduinoMega2560 : OzGPC_DeviceSerial_HelpOf_ArduinoMega
    {
        public override string[] Ino()
        {
            return new string[] { "OzKeyboardControllerTest.ino" };
        }

        public override string[] Wiring()
        {
            return new[] { "Keyboard_Mega.png" };
        }

        public override string[] Libs()
        {
            return new string[] { "OzIDManager.h", "OzKeyboardController.h" };
        }

        public override string[] Parts()
        {
            return new string[] { "Arduino Mega 2560", "MPR121 capacitive touch keypad" };
        }
    }

    class OzKeyboardController_Help_ArduinoNano : OzGPC_DeviceSerial_HelpOf_ArduinoNano
    {
        public override string[] Ino()
        {
            return new string[] { "OzKeyboardControllerTest.ino" };
        }

        public override string[] Wiring()
        {
            return new[] { "Keyboard_Nano.png" };
        }

        public override string[] Libs()
        {
            return new string[] { "OzIDManager.h", "OzKeyboardController.h" };
        }

        public override string[] Parts()
        {
            return new string[] { "Arduino Nano", "MPR121 capacitive touch keypad" };
        }
    }

    class OzKeyboardController_Help_ArduinoUno : OzGPC_DeviceSerial_HelpOf_ArduinoUno
    {
        public override string[] Ino()
        {
            return new string[] { "OzKeyboardControllerTest.ino" };
        }

        public override string[] Wiring()
        {
            return new[] { "Keyboard_Uno.png" };
        }

        public override string[] Libs()
        {
            return new string[] { "OzIDManager.h", "OzKeyboardController.h" };
        }

        public override string[] Parts()
        {
            return new string[] { "Arduino Uno", "MPR121 capacitive touch keypad" };
        }
    }

    class OzKeyboardController_Help_OzekiMatrix : OzGPC_DeviceSerial_HelpOf_OzekiMatrix
    {
        public override string[] Ino()
        {
            return new string[] { "OzKeyboardControllerTest.ino" };
        }

        public override string[] Wiring()
        {
            return new[] { "LCD_Matrix.png" };
        }

        public override string[] Libs()
        {
            return new string[] { "OzIDManager.h", "OzKeyboardController.h" };
        }

        public override string[] Parts()
        {
            return new string[] { "Ozeki Display Module", "MPR121 capacitive touch keypad" };
        }
    }

    public class OzKeyboardController_Help : OzGPC_DeviceSerial_Help
    {
        /// <summary>
        /// Lists Mega 2560, Nano, Uno, Ozeki Matrix and Raspberry Pi 3 pages, in that order.
        /// </summary>
        protected override List<OzGPC_DeviceSerial_HelpOfBoard> getBoards()
        {
            return new List<OzGPC_DeviceSerial_HelpOfBoard>()
            {
                new OzKeyboardController_Help_ArduinoMega2560(),
                new OzKeyboardController_Help_ArduinoNano(),
                new OzKeyboardController_Help_ArduinoUno(),
                new OzKeyboardController_Help_OzekiMatrix(),
                new OzKeyboardController_Help_RaspberryPI3()

            };
        }

        protected override Dictionary<string, string> exampleMessagesFromDevice()
        {
            // Keys are the texts the device sends for a pressed key.
            return new Dictionary<string, string>()
            {
                {"9","An example of a pressed key. The keys can be 0-9, * or #." },
                {"#","An example of a pressed key." }
            };
        }
    }

    /// <summary>
    /// On this board Ino names a Python script and Libs lists Python modules rather than C headers.
    /// </summary>
    class OzKeyboardController_Help_RaspberryPI3 : OzGPC_DeviceSerial_HelpOf_RaspberryPI3
    {
        public override string[] Ino()
        {
            return new string[] { "MPR121.py" };
        }

        public override string[] Wiring()
        {
            return new[] { "Keyboard_RPI.png" };
        }

        public override string[] Libs()
        {
            return new string[] { "Adafruit_MPR121.MPR121", "sys", "time" };
        }

        public override string[] Parts()
        {
            return new string[] { "Raspberry PI", "MPR121 capacitive touch keypad" };
        }
    }
}
