/*
 * Gives the help panel the Arduino Nano resources for a switch: the Config.OzSwitchController.ino
 * sketch, LED and relay wiring images, the two header libraries and the parts list.
 */
namespace Ozeki
{
    public class OzSwitch_Help_ArduinoNano : OzGPC_DeviceSerial_HelpOf_ArduinoNano
    {
        public override string[] Ino()
        {
            return new string[] { "Config.OzSwitchController.ino" };
        }

        public override string[] Wiring()
        {
            return new string[] { "Switch_LED_Nano.png", "Switch_Relay_Nano.png" };
        }

        public override string[] Libs()
        {
            return new string[] { "OzIDManager.h", "OzSwitchController.h" };
        }
        public override string[] Parts()
        {
            return new string[] { "Arduino Nano", "A device connected to a digital (or pwm) output" };
        }

    }
}
