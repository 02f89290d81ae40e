using Ozeki;

namespace Ozeki
{
    /// <summary>
    /// Object for creating the help page of the gyroscope on a raspberry pi 3 board
    /// </summary>
    public class OzGyroscopeSensor_Help_RaspberryPI3 : OzGPC_DeviceSerial_HelpOf_RaspberryPI3
    {
        /// <returns>
        /// Returns the .ino file path
        /// </returns>
        override public string[] Ino()
        {
            // The Raspberry Pi uses a Python script in place of a sketch, although the method is
            // still named Ino.
            return new string[] { "OzGyroscopeTest.py" };
        }

        /// <returns>
        /// Returns the wiring image path
        /// </returns>
        override public string[] Wiring()
        {
            return new string[] { "Gyroscope_MPU6050_RPI.png" };
        }

        /// <returns>
        /// Returns the neccesary libraries
        /// </returns>
        override public string[] Libs()
        {
            // Given in the form of a Python import line, not a header file name.
            return new string[] { "RPi.GPIO as GPIO" };
        }

        /// <returns>
        /// Returns the required parts
        /// </returns>
        override public string[] Parts()
        {
            // The board is listed together with the MPU6050 sensor module.
            return new string[] { "Raspberry PI", "MPU6050" };
        }
    }
}
