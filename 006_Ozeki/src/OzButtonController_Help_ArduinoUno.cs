/*
 * Lists the Arduino Uno help resources for the button: one sketch file, one wiring image, two
 * header libraries and three parts including a 1 kΩ resistor.
 */
namespace Ozeki
{
    public class OzButtonController_Help_ArduinoUno : OzGPC_DeviceSerial_HelpOf_ArduinoUno
    {
        public override string[] Ino() => new string[1] { "ArduinoMega2560.OzButtonControllerTest.ino" };
        public override string[] Wiring() => new string[1] { "Button_Uno.png" };
        public override string[] Libs() => new string[2] { "OzIDManager.h", "OzButtonController.h" };
        public override string[] Parts() => new string[3] { "Arduino Uno", "Button", "Resistor 1kΩ" };
    }
}
