/*
 * Supplies buzzer help content: four boards with their sketches, wiring and parts, plus sample
 * messages sent to the device. The samples cover a bare frequency in Hz that plays until the next
 * command, a frequency followed by a length in seconds, and on/off (or true/false) to switch a
 * default tone.
 */
using System.Collections.Generic;


namespace Ozeki
{
    public class OzBuzzerController_Help : OzGPC_DeviceSerial_Help
    {
        protected override List<OzGPC_DeviceSerial_HelpOfBoard> getBoards() => new List<OzGPC_DeviceSerial_HelpOfBoard>
        {
            new OzBuzzerController_Help_ArduinoMega2560(),
            new OzBuzzerController_Help_ArduinoNano(),
            new OzBuzzerController_Help_ArduinoUno(),
            new OzBuzzerController_Help_RaspberryPI3(),
        };
        protected override Dictionary<string, string> exampleMessagesToDevice() => new Dictionary<string, string>
        {
            { "1000", "Generates an 1000Hz tone which will not change until new command." },
            { "1000, 3", "Generates an 1000Hz tone for 3 seconds."},
            { "on", "Turns buzzer on with a default tone. If 'true' is sent, it will act in the same way." },
            { "off", "Turns buzzer off. If 'false' is sent, it will act in the same way." },
        };
    }
}
