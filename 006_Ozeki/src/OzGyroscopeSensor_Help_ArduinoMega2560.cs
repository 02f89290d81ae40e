using Ozeki;

namespace Ozeki
{
    /// <summary>
    /// Object for creating the help page of the gyroscope on an arduino mega 2560 board
    /// </summary>
    public class OzGyroscopeSensor_Help_ArduinoMega2560 : OzGPC_DeviceSerial_HelpOf_ArduinoMega
    {
        /// <returns>
        /// Returns the .ino file path
        /// </returns>
        override public string[] Ino()
        {
            // Each method returns an array so a board can list several entries; this board has one
            // per method.
            return new string[] { "ArduinoMega2560.OzGyroscopeSensorTest.ino" };
        }
        
        /// <returns>
        /// Returns the wiring image path
        /// </returns>
        override public string[] Wiring()
        {
            return new string[] { "Gyroscope_MPU6050_Mega.png" };
        }
        
        /// <returns>
        /// Returns the neccesary libraries
        /// </returns>
        override public string[] Libs()
        {
            // The same two libraries are listed for the Mega, Nano, Uno and Ozeki module pages.
            return new string[] { "OzIDManager.h", "OzGyroscopeSensor.h" };
        }
        
        /// <returns>
        /// Returns the required parts
        /// </returns>
        override public string[] Parts()
        {
            // The board is listed together with the MPU6050 sensor module.
            return new string[] { "Arduino Mega 2560", "MPU6050" };
        }
    }
}
