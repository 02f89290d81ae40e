using Ozeki;

namespace Ozeki
{
    /// <summary>
    /// Object for creating the help page of the gyroscope on an ozeki serial module
    /// </summary>
    public class OzGyroscopeSensor_Help_OzekiMatrix : OzGPC_DeviceSerial_HelpOf_OzekiMatrix
    {
        /// <returns>
        /// Returns the .ino file path
        /// </returns>
        override public string[] Ino()
        {
            // The Mega, Nano, Uno and Ozeki module pages all return this same sketch name.
            return new string[] { "ArduinoMega2560.OzGyroscopeSensorTest.ino" };
        }
        
        /// <returns>
        /// Returns the wiring image path
        /// </returns>
        override public string[] Wiring()
        {
            return new string[] { "" };
        }
        
        /// <returns>
        /// Returns the neccesary libraries
        /// </returns>
        override public string[] Libs()
        {
            // The same libraries are listed as on the Arduino board pages.
            return new string[] { "OzIDManager.h", "OzGyroscopeSensor.h" };
        }
        
        /// <returns>
        /// Returns the required parts
        /// </returns>
        override public string[] Parts()
        {
            // Names the module together with the MPU6050 sensor.
            return new string[] { "Ozeki Nano Module", "MPU6050" };
        }
    }
}
