using Ozeki;

namespace Ozeki
{
    /// <summary>
    /// Object for creating the help page of the gyroscope on an arduino uno board
    /// </summary>
    public class OzGyroscopeSensor_Help_ArduinoUno : OzGPC_DeviceSerial_HelpOf_ArduinoUno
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
            // Only the wiring image and the parts list differ from the Mega page.
            return new string[] { "Gyroscope_MPU6050_Uno.png" };
        }
        
        /// <returns>
        /// Returns the neccesary libraries
        /// </returns>
        override public string[] Libs()
        {
            return new string[] { "OzIDManager.h", "OzGyroscopeSensor.h" };
        }
        
        /// <returns>
        /// Returns the required parts
        /// </returns>
        override public string[] Parts()
        {
            // The board is listed together with the MPU6050 sensor module.
            return new string[] { "Arduino Uno", "MPU6050" };
        }
    }
}
