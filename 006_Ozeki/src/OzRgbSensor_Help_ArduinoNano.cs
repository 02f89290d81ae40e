namespace Ozeki
{
    /// <summary>
    /// Class OzRgbSensor_Help_ArduinoNano.
    /// </summary>
    public class OzRgbSensor_Help_ArduinoNano : OzGPC_DeviceSerial_HelpOf_ArduinoNano
    {
        /// <summary>
        /// Ino files.
        /// </summary>
        /// <returns>System.String[].</returns>
        public override string[] Ino()
        {
            // The same sketch as the Mega and Uno guides; only the wiring diagram is
            // board-specific.
            return new[] { "OzRgbSensor.ino" };
        }

        /// <summary>
        /// Wiring description vectors.
        /// </summary>
        /// <returns> Filenames of .svg files.</returns>
        public override string[] Wiring()
        {
            return new[] { "RGB_Sensor_Nano.svg" };
        }

        /// <summary>
        /// Required library files.
        /// </summary>
        /// <returns> Filenames of .h, .cpp or .zip files, which has to be included into the project.</returns>
        public override string[] Libs()
        {
            // Both headers must be added to the sketch project alongside the .ino file.
            return new[] { "OzIDManager.h", "OzRGB_Sensor.h" };
        }

        /// <summary>
        /// Parts.
        /// </summary>
        /// <returns>System.String[].</returns>
        public override string[] Parts()
        {
            // Parts list shown in the guide. The sensor entry is the same for every board.
            return new[] { "Arduino Nano", "RGB Sensor" };
        }
    }
}
