/*
 * Lists the Arduino Nano help resources for the button: one sketch file, one wiring image, two
 * header libraries and three parts including a 1 kΩ resistor.
 */
namespace Ozeki
{
    public class OzButtonController_Help_ArduinoNano : OzGPC_DeviceSerial_HelpOf_ArduinoNano
    {
        public override string[] Ino() => new string[1] { "ArduinoMega2560.OzButtonControllerTest.ino" };
        public override string[] Wiring() => new string[1] { "Button_Nano.png" };
        public override string[] Libs() => new string[2] { "OzIDManager.h", "OzButtonController.h" };
        public override string[] Parts() => new string[3] { "Arduino Nano", "Button", "Resistor 1kΩ" };
    }
}
