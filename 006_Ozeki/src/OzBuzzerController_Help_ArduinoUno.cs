/*
 * Lists the Arduino Uno help resources for the buzzer: one sketch file, one wiring image, two
 * header libraries and three parts including a 100 Ω resistor.
 */
namespace Ozeki
{
    public class OzBuzzerController_Help_ArduinoUno : OzGPC_DeviceSerial_HelpOf_ArduinoUno
    {
        public override string[] Ino() => new string[1] { "ArduinoMega2560.OzBuzzerControllerTest.ino" };
        public override string[] Wiring() => new string[1] { "Buzzer_Uno.png" };
        public override string[] Libs() => new string[2] { "OzIDManager.h", "OzBuzzerController.h" };
        public override string[] Parts() => new string[3] { "Arduino Uno", "Buzzer", "Resistor 100Ω" };
    }
}
