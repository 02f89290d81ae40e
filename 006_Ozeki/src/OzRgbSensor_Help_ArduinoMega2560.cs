namespace Ozeki
{
    /// <summary>
    /// Class OzRgbSensor_Help_ArduinoMega2560.
    /// </summary>
    public class OzRgbSensor_Help_ArduinoMega2560 : OzGPC_DeviceSerial_HelpOf_ArduinoMega
    {
        /// <summary>
        /// Ino files.
        /// </summary>
        /// <returns>System.String[].</returns>
        public override string[] Ino()
        {
            // All three boards use the same sketch; only the wiring diagram differs.
            return new[] { "OzRgbSensor.ino" };
        }

        /// <summary>
        /// Wiring description vectors.
        /// </summary>
        /// <returns> Filenames of .svg files.</returns>
        public override string[] Wiring()
        {
            return new[] { "RGB_Sensor_Mega.svg" };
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
            return new[] { "Arduino Mega 2560", "RGB Sensor" };
        }
    }
}
