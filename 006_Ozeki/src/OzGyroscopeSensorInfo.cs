namespace Ozeki
{
    /// <summary>
    /// This class collects the response information from the Gyroscope in a payload.
    /// </summary>
    public class OzGyroscopeSensorInfo
    {
        /// <summary>
        /// The current acceleration in X direction of the MPU chip in m/s2 (includes gravity).
        /// </summary>
        public double AccX { get; private set; }

        /// <summary>
        /// The current acceleration in Y direction of the MPU chip in m/s2 (includes gravity).
        /// </summary>
        public double AccY { get; private set; }

        /// <summary>
        /// The current acceleration in Z direction of the MPU chip in m/s2 (includes gravity).
        /// </summary>
        public double AccZ { get; private set; }

        /// <summary>
        /// The current rotation speed in X direction of the MPU chip in degrees/s.
        /// </summary>
        public double RotX { get; private set; }

        /// <summary>
        /// The current rotation speed in Y direction of the MPU chip in degrees/s.
        /// </summary>
        public double RotY { get; private set; }

        /// <summary>
        /// The current rotation speed in Z direction of the MPU chip in degrees/s.
        /// </summary>
        public double RotZ { get; private set; }

        /// <summary>
        /// Degrees. The current angle in X direction of the MPU chip. It is relative to the bootup angle which is 0.
        /// </summary>
        public double AngX { get; private set; }

        /// <summary>
        /// Degrees. The current angle in Y direction of the MPU chip. It is relative to the bootup angle which is 0.
        /// </summary>
        public double AngY { get; private set; }

        /// <summary>
        /// Degrees. The current angle in Z direction of the MPU chip. It is relative to the bootup angle which is 0.
        /// </summary>
        public double AngZ { get; private set; }

        /// <summary>
        /// This parameter is optional (use the 'set' command). The current temperature in celsius of the MPU chip. It can mistake +/- 1%.
        /// </summary>
        public double Temp { get; private set; }

        /// <summary>
        /// This is the constructor of the class to set all it's values
        /// </summary>
        /// <param name="accx"> The current acceleration in X direction of the MPU chip in m/s2 (includes gravity).</param>
        /// <param name="accy"> The current acceleration in Y direction of the MPU chip in m/s2 (includes gravity).</param>
        /// <param name="accz"> The current acceleration in Z direction of the MPU chip in m/s2 (includes gravity).</param>
        /// <param name="rotx"> The current rotation speed in X direction of the MPU chip in degrees/s.</param>
        /// <param name="roty"> The current rotation speed in Y direction of the MPU chip in degrees/s.</param>
        /// <param name="rotz"> The current rotation speed in Z direction of the MPU chip in degrees/s.</param>
        /// <param name="angx"> The current angle in X direction of the MPU chip. It is relative to the bootup angle which is 0.</param>
        /// <param name="angy"> The current angle in Y direction of the MPU chip. It is relative to the bootup angle which is 0.</param>
        /// <param name="angz"> The current angle in Z direction of the MPU chip. It is relative to the bootup angle which is 0.</param>
        /// <param name="temp"> This parameter is optional (use the 'set' command). The current temperature in celsius of the MPU chip. It can mistake +/- 1%.</param>
        public OzGyroscopeSensorInfo(double accx,
            double accy,
            double accz,
            double rotx,
            double roty,
            double rotz,
            double angx,
            double angy,
            double angz,
            double temp)
        {
            // The setters are private, so these assignments are the only place an instance's
            // values are set, and it does not change afterwards.
            AccX = accx;
            AccY = accy;
            AccZ = accz;

            RotX = rotx;
            RotY = roty;
            RotZ = rotz;

            AngX = angx;
            AngY = angy;
            AngZ = angz;

            Temp = temp;
        }

        /// <summary>
        /// This is a payload message containgn all the supplemented values.
        /// </summary>
        /// <returns>All the (Acceleration, Rotation, Angle, Temperature) valuesin a string.</returns>
        public override string ToString()
        {
            // Keys match the getvalue_resp parameter names. Doubles are printed with the current
            // culture and default formatting, so -16.00 from the device becomes "-16", and on a
            // comma-decimal culture 9.81 becomes "9,81".
            return string.Format("accx={0}&accy={1}&accz={2}&rotx={3}&roty={4}&rotz={5}&"
                +
                "angx={6}&angy={7}&angz={8}&temp={9}", this.AccX, this.AccY, this.AccZ,
                this.RotX, this.RotY, this.RotZ, this.AngX, this.AngY, this.AngZ, this.Temp);
        }
    }
}
