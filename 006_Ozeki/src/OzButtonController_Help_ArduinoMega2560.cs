/*
 * Lists the Arduino Mega 2560 help resources for the button: one sketch file, one wiring image,
 * two header libraries and three parts including a 1 kΩ resistor.
 */
namespace Ozeki
{
    public class OzButtonController_Help_ArduinoMega2560 : OzGPC_DeviceSerial_HelpOf_ArduinoMega
    {
        public override string[] Ino() => new string[1] { "ArduinoMega2560.OzButtonControllerTest.ino" };
        public override string[] Wiring() => new string[1] { "Button_Mega.png" };
        public override string[] Libs() => new string[2] { "OzIDManager.h", "OzButtonController.h" };
        public override string[] Parts() => new string[3] { "Arduino Mega 2560", "Button", "Resistor 1kΩ" };
    }
}
