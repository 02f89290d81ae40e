/*
 * Lists help resources for the buzzer on an Ozeki Nano Module: one sketch file, two header
 * libraries and two parts, with no separate resistor.
 */
namespace Ozeki
{
    public class OzBuzzerController_Help_OzekiMatrix : OzGPC_DeviceSerial_HelpOf_OzekiMatrix
    {
        public override string[] Ino() => new string[1] { "ArduinoMega2560.OzBuzzerControllerTest.ino" };
        public override string[] Wiring() => new string[1] { "" };
        public override string[] Libs() => new string[2] { "OzIDManager.h", "OzBuzzerController.h" };
        public override string[] Parts() => new string[2] { "Ozeki Nano Module", "Buzzer" };
    }
}
