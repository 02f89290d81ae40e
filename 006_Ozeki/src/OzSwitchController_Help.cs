/*
 * Fills the switch controller help panel with four boards and with example texts a user can send
 * to the device.
 */
using System.Collections.Generic;

namespace Ozeki
{
    public class OzSwitchController_Help : OzGPC_DeviceSerial_Help
    {
        protected override List<OzGPC_DeviceSerial_HelpOfBoard> getBoards()
        {
            return new List<OzGPC_DeviceSerial_HelpOfBoard>
            {
                new OzSwitch_Help_ArduinoMega2560(),
                new OzSwitch_Help_ArduinoNano(),
                new OzSwitch_Help_ArduinoUno(),
                new OzSwitch_Help_RaspberryiPI3()
            };
        }
        /// <summary>
        /// Keys are message texts and values their descriptions; on and true both switch on, off
        /// and false both switch off, and 100 sets the PWM value.
        /// </summary>
        protected override Dictionary<string, string> exampleMessagesToDevice()
        {
            return new Dictionary<string, string>
            {
                { "on", "Turns switch on." },
                { "true", "Turns switch on."},
                { "off", "Turns switch off."},
                { "false", "Turns switch off."},
                { "100", "Sets switch PWM to this value."}
            };
        }
    }
}
