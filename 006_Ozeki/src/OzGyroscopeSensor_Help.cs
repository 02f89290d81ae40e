/*
 * Supplies the help page content for the gyroscope device: the boards that have setup guides, the
 * commands that can be sent to the device, and an example reply. Each override builds and returns
 * a new collection on every call.
 */
using Ozeki;
using System.Collections.Generic;


namespace Ozeki
{
    /// <summary>
    /// An instance of this object is the help page of the OzGyroscopeSensor device.
    /// </summary>
    public class OzGyroscopeSensor_Help : OzGPC_DeviceSerial_Help
    {
        /// <summary>
        /// Lists four boards, in this order.
        /// </summary>
        protected override List<OzGPC_DeviceSerial_HelpOfBoard> getBoards()
        {
            return new List<OzGPC_DeviceSerial_HelpOfBoard>()
            {
                new OzGyroscopeSensor_Help_ArduinoMega2560(),
                new OzGyroscopeSensor_Help_ArduinoNano(),
                new OzGyroscopeSensor_Help_ArduinoUno(),
                new OzGyroscopeSensor_Help_RaspberryPI3()
            };

        }

        /// <summary>
        /// Maps each command text to its description.
        /// </summary>
        protected override Dictionary<string, string> exampleMessagesToDevice()
        {
            Dictionary<string, string> rv = new Dictionary<string, string>();

            rv.Add("reset", "Resets gyroscope data. Before using it please lay the gyroscope on a horizontal surface.");
            rv.Add("info", "Asks acceleration, gyroscope, angle and temperature values.");

            return rv;
        }

        /// <summary>
        /// The key is a sample reply made of &amp; separated name=value pairs, with &lt;br/&gt;
        /// tags inserted to wrap it on the page; the value is its HTML description.
        /// </summary>
        protected override Dictionary<string, string> exampleMessagesFromDevice()
        {
            Dictionary<string, string> rv = new Dictionary<string, string>();

            rv.Add("accx=0.03&accy=0.02&accz=9.84&<br/>rotx=0.19&roty=0.02&rotz=756.00&<br/>angx=-0.18&angy=0.19&angz=-1240.00&temp=24.91",
                "Gyroscope information message example:<br/>\r\n" +
                "                   The gyroscope is layed on a flat surface and turned 1240 degrees clockwise with 756 degrees/s.\r\n" +
                "                   Clockwise and counterclockwise depends on which side of the MPU6050 is faced upwards.");

            return rv;
        }
    }
}
