/*
 * Supplies the help content for the LCD display device: the boards it can be built on and sample
 * messages to send to it. getBoards lists five board descriptions, and each one names its sketch
 * or script files, wiring images, libraries and parts. The Mega 2560 and Nano descriptions are
 * defined with the other Arduino help classes.
 */
using System.Collections.Generic;

namespace Ozeki
{
    public class OzLcdController_Help : OzGPC_DeviceSerial_Help
    {
        protected override List<OzGPC_DeviceSerial_HelpOfBoard> getBoards() {return new List<OzGPC_DeviceSerial_HelpOfBoard> { new OzLcdController_Help_ArduinoMega2560(), new OzLcdController_Help_ArduinoNano(), new OzLcdController_Help_ArduinoUno(), new OzLcdController_Help_OzekiMatrix(), new OzLcdController_Help_RaspberryPI3() }; }
        /// <summary>
        /// Keys are sample messages and values are their descriptions. Entries starting with "!"
        /// are commands, while the plain text entries are written out on the display. The last key
        /// uses HTML character references for its backslashes, so the help shows \r\n as typed.
        /// </summary>
        protected override Dictionary<string, string> exampleMessagesToDevice() {return new Dictionary<string, string> 
        {
            { "!backlighton", "Turns on the backlight of the display." },
            { "!backlightoff", "Turns off the backlight of the display." },
            { "!blinkon", "Turns on the cursor blink feature." },
            { "!blinkoff", "Turns off the cursor blink feature." },
            { "!clear", "Clears the display." },
            { "Hello World", "Example. Writes out a given text." },
            { "Hello &#92;r&#92;nWorld", "Example. Writes out a given text with line breaks." }
        }; }
    }

    /// <summary>
    /// Same sketches and libraries as the other Arduino boards, with wiring images for the Uno.
    /// </summary>
    public class OzLcdController_Help_ArduinoUno : OzGPC_DeviceSerial_HelpOf_ArduinoUno
    {
        public override string[] Ino() { return new string[] { "OzLcdDisplayControllerTest_4pin.ino", "OzLcdDisplayControllerTest_8pin.ino" }; }
        public override string[] Wiring() { return new string[] { "LCD_Uno_4pin.png", "LCD_Uno_8pin.png" }; }
        public override string[] Libs() { return new string[] { "OzIDManager.h", "OzLcdDisplayController.h", "LiquidCrystal.h" }; }
        public override string[] Parts() { return new string[] { "Arduino Uno", "LCD Display", "Resistors: 1kΩ, 7.2kΩ" }; }
    }

    /// <summary>
    /// Lists only the 4-pin sketch and a single wiring image, and a touchpad in place of resistors.
    /// </summary>
    public class OzLcdController_Help_OzekiMatrix : OzGPC_DeviceSerial_HelpOf_OzekiMatrix
    {
        public override string[] Ino() { return new string[] { "OzLcdDisplayControllerTest_4pin.ino" }; }
        public override string[] Wiring() { return new string[] { "LCD_Matrix.png" }; }
        public override string[] Libs() { return new string[] { "OzIDManager.h", "OzLcdDisplayController.h", "LiquidCrystal.h" }; }
        public override string[] Parts() { return new string[] { "Ozeki Display Module", "LCD Display", "Touchpad MPR121" }; }
    }

    /// <summary>
    /// Uses a Python script in place of a sketch; the library entry is the Python import line for
    /// RPi.GPIO.
    /// </summary>
    public class OzLcdController_Help_RaspberryPI3 : OzGPC_DeviceSerial_HelpOf_RaspberryPI3
    {
        public override string[] Ino() { return new string[] { "OzLCDTest.py" }; }
        public override string[] Wiring() { return new string[] { "LCD_RPI.png" }; }
        public override string[] Libs() { return new string[] { "RPi.GPIO as GPIO" }; }
        public override string[] Parts() { return new string[] { "Raspberry PI", "LCD Display", "Resistors: 1kΩ, 7.2kΩ" }; }
    }
}
