/*
 * Supplies help content for an RGB color sensor used over a serial connection: the boards it
 * supports, and example messages to and from the device. Each override builds and returns a new
 * collection on every call. In both message dictionaries the key is the message text and the value
 * is an HTML-formatted description.
 */
using System.Collections.Generic;

namespace Ozeki
{
    public class OzRgbSensorHelp : OzGPC_DeviceSerial_Help
    {
        /// <summary>
        /// Holds one help object per supported board, in the order Mega 2560, Nano, Uno.
        /// </summary>
        protected override List<OzGPC_DeviceSerial_HelpOfBoard> getBoards()
        {
            return new List<OzGPC_DeviceSerial_HelpOfBoard>{new OzRgbSensor_Help_ArduinoMega2560(), 
                new OzRgbSensor_Help_ArduinoNano(),
                new OzRgbSensor_Help_ArduinoUno()};
        }

        protected override Dictionary<string, string> exampleMessagesToDevice()
        {
            // The configure description embeds an HTML unordered list, with one item for each tag
            // the message accepts.
            return new Dictionary<string, string> { { "read", "Reads the sensor. The RGB color rates will be sent back as a response message."},
            { "configure", @"This is a configuration message. The RGB configuration parameters should be provided between tags.<UL>
            <LI><b>reportabove</b> - Request a message if the value goes above the limit set. The RGB limit can be 3 numbers between 0 and 255.</LI>
            <LI><b>reportbelow</b> - Request a message if the value goes below the limit set. The RGB limit can be 3 numbers between 0 and 255.</LI>
            <LI><b>reportChange</b> - Request a message if the value changes more then the threshold set. The RGB threshold can be 3 numbers between 0 and 255.</LI>
            <LI><b>reportPeriodic</b> - It sets the delay in seconds between receiving RGB values.</LI>
            </UL>"} };
        }

        protected override Dictionary<string, string> exampleMessagesFromDevice()
        {
            // The key shows the reply format, three comma-separated numbers each ranging from 0 to
            // 255.
            return new Dictionary<string, string> { { "115,20,221", @"Currently detected RGB color rates. They are ranged between 0 and 255.<br/>
                    You can request these values or they can be triggered as an event. Find commands above to see how to configure RGB events." } };
        }
    }
}
