/*
 * Gives the help panel the Arduino Mega 2560 resources for a switch: the SwitchController.ino
 * sketch, LED and relay wiring images, the two header libraries and the parts list.
 */
namespace Ozeki
{
    public class OzSwitch_Help_ArduinoMega2560 : OzGPC_DeviceSerial_HelpOf_ArduinoMega
    {
        public override string[] Ino()
        {
            return new string[] { "SwitchController.ino" };
        }

        public override string[] Wiring()
        {
            return new string[] { "Switch_LED_Mega.png", "Switch_Relay_Mega.png" };
        }

        public override string[] Libs()
        {
            return new string[] { "OzIDManager.h", "OzSwitchController.h" };
        }
        public override string[] Parts()
        {
            return new string[] { "Arduino Mega 2560", "A device connected to a digital (or pwm) output" };
        }

    }
}
