/*
 * Lists the Arduino Nano help resources for the buzzer: one sketch file, one wiring image, two
 * header libraries and three parts including a 100 Ω resistor.
 */
namespace Ozeki
{
    public class OzBuzzerController_Help_ArduinoNano : OzGPC_DeviceSerial_HelpOf_ArduinoNano
    {
        public override string[] Ino() => new string[1] { "ArduinoMega2560.OzBuzzerControllerTest.ino" };
        public override string[] Wiring() => new string[1] { "Buzzer_Nano.png" };
        public override string[] Libs() => new string[2] { "OzIDManager.h", "OzBuzzerController.h" };
        public override string[] Parts() => new string[3] { "Arduino Nano", "Buzzer", "Resistor 100Ω" };

    }
}
