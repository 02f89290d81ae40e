/*
 * Lists the Arduino Mega 2560 help resources for the buzzer: one sketch file, one wiring image,
 * two header libraries and three parts including a 100 Ω resistor.
 */
namespace Ozeki
{
    public class OzBuzzerController_Help_ArduinoMega2560 : OzGPC_DeviceSerial_HelpOf_ArduinoMega
    {
        public override string[] Ino() => new string[1] { "ArduinoMega2560.OzBuzzerControllerTest.ino" };
        public override string[] Wiring() => new string[1] { "Buzzer_Mega.png" };
        public override string[] Libs() => new string[2] { "OzIDManager.h", "OzBuzzerController.h" };
        public override string[] Parts() => new string[3] { "Arduino Mega 2560", "Buzzer", "Resistor 100Ω" };
    }
}
