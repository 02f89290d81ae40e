/*
 * Supplies button help content: four supported boards, each listing sketch, wiring, library and
 * part resources, and two sample messages the device sends, "on" when pressed and "off" when
 * released.
 */
using System.Collections.Generic;


namespace Ozeki
{
    public class OzButtonController_Help : OzGPC_DeviceSerial_Help
    {
        protected override List<OzGPC_DeviceSerial_HelpOfBoard> getBoards() => new List<OzGPC_DeviceSerial_HelpOfBoard>
        {
            new OzButtonController_Help_ArduinoMega2560(),
            new OzButtonController_Help_ArduinoNano(),
            new OzButtonController_Help_ArduinoUno(),
            new OzButtonController_Help_RaspberryPI3()
        };

        protected override Dictionary<string, string> exampleMessagesFromDevice() => new Dictionary<string, string>
        {
            { "on", "Button has been pressed." },
            { "off", "Button has been released." }
        };
    }
}
