/*
 * Holds two event-argument types for gyroscope data whose properties can be set only inside the
 * class. One carries a single sample size. The other carries nine axis values, AccX through AngZ,
 * plus Temp, all assigned once in its constructor.
 */
using System;

namespace Ozeki
{
    public class GyroAutoConfEventArgs : EventArgs
    {
        public uint SampleSize { get; private set; }

        public GyroAutoConfEventArgs(uint sampleSize)
        {
            SampleSize = sampleSize;
        }
    }

    public class GyroInfoEventArgs : EventArgs
    {
        public double AccX { get; private set; }

        public double AccY { get; private set; }

        public double AccZ { get; private set; }

        public double RotX { get; private set; }

        public double RotY { get; private set; }

        public double RotZ { get; private set; }

        public double AngX { get; private set; }

        public double AngY { get; private set; }

        public double AngZ { get; private set; }

        public double Temp { get; private set; }

        /// <summary>
        /// Parameters map one-to-one, in order, to the properties, from accx to AccX through temp
        /// to Temp. Swapping two arguments of the same double type compiles without warning.
        /// </summary>
        public GyroInfoEventArgs(double accx, double accy, double accz,
                                 double rotx, double roty, double rotz,
                                 double angx, double angy, double angz, double temp)
        {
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
    }
}
